using _5net8.Utils;
using Microsoft.Extensions.Configuration;
using System.Text;

namespace ApiFactory2net8.Services.Stores
{
    public class SecretsStore
    {
        // Empty until the host calls Load with its settings.
        public static string SecretKey { get; private set; } = "";
        public static string SecretRefreshKey { get; private set; } = "";
        /// <summary>
        /// The bytes are recomputed from the current key on each read. ASCII encoding turns every
        /// non-ASCII character into '?'.
        /// </summary>
        public static byte[] SecretKeyBytes => Encoding.ASCII.GetBytes(SecretKey);
        public static byte[] SecretRefreshKeyBytes => Encoding.ASCII.GetBytes(SecretRefreshKey);

        /// <summary>Reads the token signing, refresh and encryption keys from the host's settings, section "Secrets".</summary>
        public static void Load(IConfiguration cfg)
        {
            SecretKey = cfg["Secrets:SecretKey"] ?? "";
            SecretRefreshKey = cfg["Secrets:SecretRefreshKey"] ?? "";
            // Must run with Secrets:EncryptKey set before an Encrypt4net8 is built without a key.
            // Otherwise DefaultKey stays null and the constructor throws.
            Encrypt4net8.DefaultKey = cfg["Secrets:EncryptKey"];
        }
    }
}
