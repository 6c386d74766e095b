using System.Security.Cryptography;
using System.Text;

namespace _5net8.Utils
{
    /// <summary>AES encryption of strings to Base64, each one with its own random IV ahead of the cipher text,
    /// and the key of the host's settings (SecretsStore.Load) where none is given.</summary>
    public class Encrypt4net8
    {
        internal static string? DefaultKey;
        private readonly byte[] key;
        private readonly byte[]? iv;

        public Encrypt4net8() : this(null, null) { }

        public Encrypt4net8(string? key, string? iv)
        {
            // SHA-256 turns a key of any length into the 32 bytes that AES-256 needs.
            this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? DefaultKey!));
            // MD5 yields 16 bytes, one AES block. With a fixed IV, equal texts always encrypt to
            // equal output.
            this.iv = iv == null ? null : MD5.HashData(Encoding.UTF8.GetBytes(iv));
        }

        public string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var v = iv ?? RandomNumberGenerator.GetBytes(16);
            // The output is the 16 IV bytes followed by the cipher text. For example, a 5-byte
            // text pads to 16 bytes, giving 32 bytes in all, or 44 Base64 characters.
            return Convert.ToBase64String([.. v, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), v)]);
        }

        public string Decrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var data = Convert.FromBase64String(text);
            // The IV is always read from the first 16 bytes, so output from either constructor
            // decrypts. Input shorter than 16 bytes throws.
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }

    /// <summary>The same encryption under the name that the franchise connection strings are read with.</summary>
    public class Encryption : Encrypt4net8
    {
    }
}
