/*
 * Issues random refresh tokens and HMAC-SHA256-signed JWTs, whose claims come either from an API
 * key or from plain arguments. Both signing methods read the key from SecretsStore, so
 * SecretsStore.Load must have run before any token is made. Signed tokens expire 300 minutes (five
 * hours) after creation.
 */
using _5net8.ApiCalls.Models.Base;
using _5net8.Utils;
using ApiFactory2net8.Services.Stores;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace ApiFactory2net8.Services.Web
{

    public class FactTokenService
    {
        
        public FactTokenService()
        {            
        }

        public string GenerateRefreshToken()
        {
            // 32 random bytes encode to 44 Base64 characters, the last one "=" padding. The value
            // is only returned and is not recorded here.
            var randomNumber = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomNumber);
                return Convert.ToBase64String(randomNumber);
            }
        }

        public string GenerateTokenByApiKey(ApiKeyMem apiKey, string Name = "app")
        {
            var handler = new JwtSecurityTokenHandler();

            var symmetricKey = SecretsStore.SecretKeyBytes;
            
            Encrypt4net8 encrypt4Net8 = new Encrypt4net8(null, null);
            // The UserData claim carries the encryption of the fixed text "test data", or an empty
            // value if Encrypt returns null.
            string EncriptedData = encrypt4Net8.Encrypt("test data");


            // Uses ClaimTypes.Country, whereas GenerateToken writes a claim named "country", so
            // code reading one claim type will not find the other.
            var descriptor = new SecurityTokenDescriptor()
            {
                Subject = new ClaimsIdentity(new[] {
                new Claim(ClaimTypes.Name, Name),
                new Claim(ClaimTypes.Role, apiKey.Role??""),
                new Claim(ClaimTypes.Country, apiKey.Country),
                new Claim(ClaimTypes.UserData, EncriptedData??"")
                }),
                Expires = DateTime.UtcNow.AddMinutes(300),
                IssuedAt = DateTime.UtcNow,
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(symmetricKey),
                    SecurityAlgorithms.HmacSha256Signature
                )
            };

            // CreateToken builds the signed token, and WriteToken serializes it to the compact
            // dot-separated string that is returned.
            var token = handler.CreateToken(descriptor);
            var tokenString = handler.WriteToken(token);

            return tokenString;
        }

        /// <summary>
        /// Builds a token from its arguments alone, with no key or country check. Country defaults
        /// to "FR" and Role to "app".
        /// </summary>
        public string GenerateToken(string Name, string Country="FR", string Role="app")
        {
            var handler = new JwtSecurityTokenHandler();

            var symmetricKey = SecretsStore.SecretKeyBytes;

            var descriptor = new SecurityTokenDescriptor()
            {
                Subject = new ClaimsIdentity(new[] {
                new Claim(ClaimTypes.Name, Name),
                new Claim(ClaimTypes.Role, Role),
                new Claim("country", Country)
                }),
                Expires = DateTime.UtcNow.AddMinutes(300),                
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(symmetricKey),
                    SecurityAlgorithms.HmacSha256Signature
                )
            };
          
            
            var token = handler.CreateToken(descriptor);
            var tokenString = handler.WriteToken(token);

            return tokenString;
        }
    }
}
