using System.Text;

namespace ApiFactory2net8.Services.Stores
{
    public class SecretsStore
    {
        public static string SecretKey = $"<JWT_SIGNING_SECRET_KEY_PLACEHOLDER_32+>";
        public static string SecretRefreshKey = $"<JWT_REFRESH_SECRET_KEY_PLACEHOLDER_32+>";
        public static byte[] SecretKeyBytes = Encoding.ASCII.GetBytes(SecretKey);
        public static byte[] SecretRefreshKeyBytes = Encoding.ASCII.GetBytes(SecretRefreshKey);
    }
}
