using System.Security.Cryptography;
using System.Text;

namespace _5net8.Utils
{
    /// <summary>AES encryption of strings to Base64, with the built-in key and IV where none is given.</summary>
    public class Encrypt4net8
    {
        private const string DefaultKey = "5net8.Utils.Encrypt4net8.Key";
        private const string DefaultIV = "5net8.Utils.Encrypt4net8.IV";
        private readonly byte[] key;
        private readonly byte[] iv;

        public Encrypt4net8() : this(null, null) { }

        public Encrypt4net8(string? key, string? iv)
        {
            this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? DefaultKey));
            this.iv = MD5.HashData(Encoding.UTF8.GetBytes(iv ?? DefaultIV));
        }

        public string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv));
        }

        public string Decrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), iv));
        }
    }

    /// <summary>The same encryption under the name that the franchise connection strings are read with.</summary>
    public class Encryption : Encrypt4net8
    {
    }
}
