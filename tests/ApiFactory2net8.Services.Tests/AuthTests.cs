/*
 * Tests of API-key login, refresh-token renewal and plain token generation. Tokens are checked by
 * validating their HS256 signature with the configured secret key and then reading their claims.
 * The database tests first write ApiKeys rows through the logs context, then call AuthDbService,
 * then read the ApiTokens row it wrote back through a new context. SetWindows edits the saved
 * token's validity windows between calls, so the refresh tests depend on LogInWithDatabaseKey
 * having left exactly one token row.
 */
using _5net.DB.Models.Cen.Maestro;
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.Base;
using _5net8.Utils;
using ApiFactory2net8.Services.Exceptions;
using ApiFactory2net8.Services.SrvDb;
using ApiFactory2net8.Services.Stores;
using ApiFactory2net8.Services.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Xunit;
using static ApiFactory2net8.Services.Tests.TestDb;

namespace ApiFactory2net8.Services.Tests
{
    public class AuthTests
    {
        /// <summary>The token's Name, Role and country claims, once its HS256 signature is checked.</summary>
        static (string?, string?, string?) Validate(string jwt, string country = ClaimTypes.Country)
        {
            // Issuer and audience are not checked, so only the signature and the token's lifetime
            // decide validity. The key is the ASCII bytes of Secrets:SecretKey, so any token
            // signed with another key makes ValidateToken throw.
            var p = new JwtSecurityTokenHandler().ValidateToken(jwt, new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(Cfg["Secrets:SecretKey"]!)),
                ValidateIssuer = false,
                ValidateAudience = false,
            }, out _);
            // FindFirst gives null for a missing claim, so an absent claim shows up as null in the
            // tuple rather than as an exception. The third claim type can be changed, so
            // ClaimTypes.UserData reads the token id from the same call.
            return (p.FindFirst(ClaimTypes.Name)?.Value, p.FindFirst(ClaimTypes.Role)?.Value, p.FindFirst(country)?.Value);
        }

        static AuthDbService NewAuthDb() => new(Log<BaseDbService>(), Store, new AuthStore(), new FactTokenService(), Defs, Cfg);

        /// <summary>
        /// LogInWithDatabaseKey passes true before it seeds keys, and the other callers reopen what
        /// it saved.
        /// </summary>
        static DB_IDE_LogsContext Logs(bool fresh = false) => Open(new DB_IDE_LogsContext(Cfg.GetConnectionString("Logs")!), fresh);

        [Fact]
        public void BuiltInApiKeyLogsIn()
        {
            var svc = new AuthKeyStaticService(new AuthStore(), new FactTokenService(), Store);
            var tr = svc.GetResponseToken(new NLoginRequest { ApiKey = "<TEST_APP_API_KEY>", Country = "LUT", Name = "shop1" });

            Assert.Equal(("shop1", "app", "LUT"), Validate(tr.accessToken));
            // The built-in key still puts a non-empty UserData claim in the token, even though no
            // database row is involved.
            Assert.False(string.IsNullOrEmpty(Validate(tr.accessToken, ClaimTypes.UserData).Item3));
            // The refresh token is 32 random-looking bytes in Base64, not an encrypted id as in
            // the database flow.
            Assert.Equal(32, Convert.FromBase64String(tr.refreshToken).Length);

            Assert.Equal("Invalid country", Assert.Throws<Exception>(() => svc.GetResponseToken(new NLoginRequest { ApiKey = "<TEST_APP_API_KEY>", Country = "XX" })).Message);
            Assert.Equal("Invalid API key", Assert.Throws<Exception>(() => svc.GetResponseToken(new NLoginRequest { ApiKey = "wrong", Country = "LUT" })).Message);
            // The same built-in key is refused for FRT with the key message, not the country
            // message, while GetApiKey below does resolve the store key for FRT.
            Assert.Equal("Invalid API key", Assert.Throws<Exception>(() => svc.GetResponseToken(new NLoginRequest { ApiKey = "<TEST_APP_API_KEY>", Country = "FRT" })).Message);
            Assert.True(svc.ApiKeyExists("<TEST_STORE_API_KEY>"));
            Assert.False(svc.ApiKeyExists("wrong"));
            Assert.Equal("ALROLIX", svc.GetApiKey("<TEST_STORE_API_KEY>", "FRT")!.Role);
        }

        static TokenResponse LogInWithDatabaseKey()
        {
            using (var logs = Logs(true))
            {
                // The key's NBF is one day back and its EXP one day ahead, so DateTime.Now falls
                // inside its window.
                logs.ApiKeys.Add(new ApiKey { aky_ID = 7, aky_KeyVaue = "db-key", aky_CountryISO = "FRT", aky_Role = "ALROLIX", aky_NBF = DateTime.Now.AddDays(-1), aky_EXP = DateTime.Now.AddDays(1) });
                // This key expired yesterday, and the test below uses it to show that an expired
                // key is refused.
                logs.ApiKeys.Add(new ApiKey { aky_ID = 8, aky_KeyVaue = "old-key", aky_CountryISO = "FRT", aky_NBF = DateTime.Now.AddDays(-9), aky_EXP = DateTime.Now.AddDays(-1) });
                logs.SaveChanges();
            }
            return NewAuthDb().GetTokenForApiKey(new NLoginRequest { ApiKey = "db-key", Country = "FRT", Name = "till" });
        }

        [Fact]
        public void DatabaseApiKeyLogsInAndRecordsItsToken()
        {
            var tr = LogInWithDatabaseKey();

            Assert.Equal(("till", "ALROLIX", "FRT"), Validate(tr.accessToken));
            using (var logs = Logs())
            {
                var tk = Assert.Single(logs.ApiTokens);
                // The refresh token is the id of the token row, encrypted with Secrets:EncryptKey,
                // so decrypting it gives back atk_ID.
                Assert.Equal(Guid.Parse(new Encrypt4net8(Cfg["Secrets:EncryptKey"], null).Decrypt(tr.refreshToken)), tk.atk_ID);
                // Each encryption without a fixed IV draws a new random IV, so the same id
                // encrypts to different text every time, and the tests compare decrypted ids
                // rather than cipher texts.
                Assert.NotEqual(tr.refreshToken, new Encrypt4net8().Encrypt(tk.atk_ID.ToString()));
                Assert.Equal(tk.atk_ID.ToString(), Validate(tr.accessToken, ClaimTypes.UserData).Item3);
                // The row links back to key 7 and stores the name and country from the login
                // request.
                Assert.Equal((7, "till", "FRT"), (tk.atk_ID_ApiKey, tk.atk_Name, tk.atk_CountryISO));
            }
            var svc = NewAuthDb();
            Assert.Equal("Invalid API key", Assert.Throws<Exception>(() => svc.GetTokenForApiKey(new NLoginRequest { ApiKey = "old-key", Country = "FRT" })).Message);
            Assert.Equal("Invalid country", Assert.Throws<Exception>(() => svc.GetTokenForApiKey(new NLoginRequest { ApiKey = "db-key", Country = "XX" })).Message);
            Assert.Equal(7, svc.GetApiKey("db-key", "FRT")!.ID);
            Assert.Null(svc.GetApiKey("db-key", "LUT"));
        }

        /// <summary>
        /// Single throws unless exactly one token row exists. The caller's changes are saved by the
        /// same context that loaded the row.
        /// </summary>
        static void SetWindows(Action<ApiToken> set)
        {
            using var logs = Logs();
            set(logs.ApiTokens.Single());
            logs.SaveChanges();
        }

        [Fact]
        public void RefreshTokenRenewsTheAccessToken()
        {
            var first = LogInWithDatabaseKey();
            var svc = NewAuthDb();
            // The access token has expired; the refresh token is still good.
            SetWindows(tk => (tk.atk_NBF, tk.atk_EXP) = (DateTime.Now.AddHours(-13), DateTime.Now.AddHours(-1)));

            var renewed = svc.GenerateTokenByRefreshToken(first.refreshToken, "till");

            // Only the access token is renewed: the refresh token comes back unchanged.
            Assert.Equal(first.refreshToken, renewed.refreshToken);
            Assert.Equal(("till", "ALROLIX", "FRT"), Validate(renewed.accessToken));
            // Once the refresh window lies in the past, the same refresh token is refused even
            // though its row still exists.
            SetWindows(tk => (tk.atk_RefreshTokenNBF, tk.atk_RefreshTokenEXP) = (DateTime.Now.AddDays(-8), DateTime.Now.AddDays(-1)));
            Assert.Throws<ExIncorrectRefreshToken>(() => svc.GenerateTokenByRefreshToken(first.refreshToken));
            // Text that cannot be decoded and decrypted gives ExInvalidRefreshToken, while a
            // well-formed token whose id has no row gives ExIncorrectRefreshToken.
            Assert.Throws<ExInvalidRefreshToken>(() => svc.GenerateTokenByRefreshToken("not a token"));
            Assert.Throws<ExIncorrectRefreshToken>(() => svc.GenerateTokenByRefreshToken(new Encrypt4net8().Encrypt(Guid.NewGuid().ToString())));
        }

        [Fact]
        public void PlainTokenCarriesItsClaims()
        {
            // GenerateToken takes name, country and role in that order, and it writes the country
            // under the literal claim type "country", not ClaimTypes.Country.
            Assert.Equal(("name", "app", "FR"), Validate(new FactTokenService().GenerateToken("name", "FR", "app"), "country"));
        }
    }
}
