/*
 * Issues signed JWT access tokens and encrypted refresh tokens for API keys kept in the logs
 * database. GetTokenForApiKey checks the request's country with the franchise store, loads the key
 * through GetApiKey, checks its validity window and hands it to GenerateTokenByApiKey. That method
 * signs a JWT through GetToken and saves an ApiToken row whose GUID, once encrypted, becomes the
 * refresh token. GenerateTokenByRefreshToken works the other way: it decrypts the GUID, finds the
 * stored row and its key, and signs a new access token. All database work uses the connection
 * string read once in the constructor.
 */
using _5net.DB.Models.Cen.Maestro;
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.Base;
using ApiFactory2net8.Services.Abstractions;
using ApiFactory2net8.Services.Exceptions;
using ApiFactory2net8.Services.Models.Config;
using ApiFactory2net8.Services.Stores;
using ApiFactory2net8.Services.Web;
using _5net8.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Sockets;
using System.Security.Claims;

namespace ApiFactory2net8.Services.SrvDb
{
    public class AuthDbService : BaseDbService, IAuthService
    {
        /// <summary>
        /// Used only by ApiKeyExists, an in-memory lookup that is separate from the database lookup
        /// in GetApiKey.
        /// </summary>
        private readonly AuthStore authStore;

        private readonly FactTokenService factTokenService;

        private readonly IOptions<MyDefs> mydefs;
        private readonly IConfiguration cfg;
        private readonly IFranquiaStore franqStore;
        /// <summary>
        /// Connection string named by MyDefs.UsedCSLogs, passed to every DB_IDE_LogsContext opened
        /// in this class.
        /// </summary>
        private readonly string cs;

        public AuthDbService(ILogger<BaseDbService> logger, IFranquiaStore franqStore, AuthStore authStore, FactTokenService factTokenService, IOptions<MyDefs> mydefs, IConfiguration cfg) : base(logger, franqStore)
        {
            this.authStore = authStore;
            this.factTokenService = factTokenService;
            this.mydefs = mydefs;
            this.cfg = cfg;
            this.franqStore = franqStore;

            logger.LogInformation(mydefs.Value.UsedCSLogs);
            this.cs = cfg.GetConnectionString(mydefs.Value.UsedCSLogs);
        }

        /// <summary>
        /// Throws a plain Exception for a null request, an unknown country, or a key that is
        /// missing or outside its dates.
        /// </summary>
        public TokenResponse GetTokenForApiKey(NLoginRequest loginRequest)
        {
            if (loginRequest == null) throw new Exception("Invalid login request");
            // Verificar se o país é válido
            if (!franqStore.CountyExists(loginRequest.Country)) throw new Exception("Invalid country");
            //Verificar apiKey
            var apiKey = GetApiKey(loginRequest.ApiKey, loginRequest.Country);
            // Verificar se existe e está dentro das datas
            if (apiKey != null && apiKey.EndDate >= DateTime.Now && (apiKey.StartDate == null || apiKey.StartDate <= DateTime.Now))
            {
                //Se é uma api key válida --> gerar token e gravar
                var ret = GenerateTokenByApiKey(apiKey, loginRequest);
                return ret;
            }
            else
            {
                //Se a api key é inválida --> regjeitar
                throw new Exception("Invalid API key");
            }
        }

        /// <summary>
        /// Name defaults to "app" and ends up in the Name claim; the new access token lasts 12
        /// hours.
        /// </summary>
        public TokenResponse GenerateTokenByRefreshToken(string RefreshToken, string Name = "app")
        {
            var dnow = DateTime.Now;

            // Gerar novo token
            var DeltaExpToken = 12;
            string sUserData = "";
            var e4 = new Encrypt4net8();
            try
            {
                // A token that fails to decrypt or decrypts to blank text becomes
                // ExInvalidRefreshToken, while one that decrypts but matches no valid row raises
                // ExIncorrectRefreshToken.
                sUserData = e4.Decrypt(RefreshToken);
                if (string.IsNullOrWhiteSpace(sUserData)) throw new Exception("Invalid token source");
            }
            catch (Exception ex)
            {
                throw new ExInvalidRefreshToken("Invalid refresh token", ex);
            }
            ApiKeyMem? apk = null;
            using (DB_IDE_LogsContext db = GetDB_IDE_LogsContext(cs))
            {
                // The decrypted text must parse as the atk_ID GUID, and the refresh window of that
                // row must cover now; the key it points to must also be inside its NBF/EXP window.
                var apt = db.ApiTokens.FirstOrDefault(f => f.atk_ID == Guid.Parse(sUserData) && f.atk_RefreshTokenNBF <= dnow && f.atk_RefreshTokenEXP >= dnow);
                if (apt == null) throw new ExIncorrectRefreshToken("Incorrect refresh token");
                var apk1 = db.ApiKeys.FirstOrDefault(f => f.aky_ID == apt.atk_ID_ApiKey && f.aky_NBF <= dnow && f.aky_EXP >= dnow);
                if (apk1 == null) throw new ExIncorrectRefreshToken("Incorrect refresh token (no api key)");
                apk = new ApiKeyMemA(apk1);
            }
            // The same GUID goes back into the UserData claim and the same refresh token is
            // returned, with no new row written. A refresh token issued on day 0 therefore still
            // expires on day 7, even if it is used on day 6.
            var sToken = GetToken(apk, Name, dnow, DeltaExpToken, sUserData);
            var ret = new TokenResponse()
            {
                accessToken = sToken,
                refreshToken = RefreshToken
            };
            return ret;
        }

        /// <summary>
        /// Does no date check on apiKey; GetTokenForApiKey does that first. A null request gives an
        /// empty name.
        /// </summary>
        public TokenResponse GenerateTokenByApiKey(ApiKeyMem apiKey, NLoginRequest lr)
        {
            string an = lr?.Name ?? "";

            var dnow = DateTime.Now;
            var DeltaExpToken = 12;
            var DeltaRefreshToken = 7;
            // This one GUID links the JWT UserData claim, the atk_ID of the stored row and the
            // encrypted refresh token.
            var dataid = Guid.NewGuid();
            var e4 = new Encrypt4net8();
            var Data = e4.Encrypt(dataid.ToString());
            // The JWT is signed before the row is saved, so if SaveChanges throws, no response is
            // returned.
            string sToken = GetToken(apiKey, an, dnow, DeltaExpToken, dataid.ToString());
            var refToken = Data;
            using (DB_IDE_LogsContext db = GetDB_IDE_LogsContext(cs))
            {
                // With dnow at 10:00, the access token expires at 22:00 the same day and the
                // refresh token seven days later at 10:00.
                var tk = new ApiToken()
                {
                    atk_ID = dataid,
                    atk_IAT = dnow,
                    atk_EXP = dnow.AddHours(DeltaExpToken),
                    atk_NBF = dnow,
                    atk_ID_ApiKey = apiKey.ID,
                    atk_Name = an,
                    atk_CountryISO = apiKey.Country,
                    atk_RefreshTokenIAT = dnow,
                    atk_RefreshTokenNBF = dnow,
                    atk_RefreshTokenEXP = dnow.AddDays(DeltaRefreshToken)
                };
                db.ApiTokens.Add(tk);
                db.SaveChanges();
            }

            var ret = new TokenResponse()
            {
                accessToken = sToken,
                refreshToken = refToken
            };
            return ret;
        }

        /// <summary>
        /// Builds four claims and signs with HMAC-SHA256 using SecretsStore.SecretKeyBytes. A null
        /// Role or user data becomes an empty string; Country is passed as it is.
        /// </summary>
        private string GetToken(ApiKeyMem apiKey, string Name, DateTime dnow, int DeltaExpToken, string sUserData)
        {
            var handler = new JwtSecurityTokenHandler();
            var key = SecretsStore.SecretKeyBytes;

            SecurityTokenDescriptor tokenDescriptor = new SecurityTokenDescriptor()
            {
                Subject = new ClaimsIdentity(new Claim[]
                {
                            new Claim(ClaimTypes.Name,Name),
                            new Claim(ClaimTypes.Role, apiKey.Role??""),
                            new Claim(ClaimTypes.Country, apiKey.Country),
                            new Claim(ClaimTypes.UserData, sUserData??"")
                }),
                Expires = dnow.AddHours(DeltaExpToken),
                IssuedAt = dnow,
                NotBefore = dnow,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };
            var tokenD = handler.CreateToken(tokenDescriptor);
            var sToken = handler.WriteToken(tokenD);
            return sToken;
        }

        /// <summary>
        /// Delegates to factTokenService; no other method here calls it.
        /// </summary>
        public string GetRefreshToken()
        {
            string? refreshToken = factTokenService.GenerateRefreshToken();
            return refreshToken;
        }

        /// <summary>
        /// Exact KeyValue match against the in-memory store only, with no country or date check.
        /// </summary>
        public bool ApiKeyExists(string sApiKey)
        {
            bool ret = false;
            var ak = authStore.ApiKeys.FirstOrDefault(f => f.KeyValue == sApiKey);
            ret = ak != null;
            return ret;
        }

        /// <summary>
        /// With a blank CountryISO any matching key value is accepted and the first row wins. No
        /// date check is made here, and the result is null when nothing matches.
        /// </summary>
        public ApiKeyMem? GetApiKey(string sApiKey, string CountryISO)
        {
            ApiKeyMem? akm = null;
            log.LogInformation("AK lookup");
            using (DB_IDE_LogsContext db = GetDB_IDE_LogsContext(cs))
            {
                ApiKey? k = null;
                if (!string.IsNullOrWhiteSpace(CountryISO))
                    k = db.ApiKeys.FirstOrDefault(f => f.aky_KeyVaue == sApiKey && f.aky_CountryISO == CountryISO);
                else
                    k = db.ApiKeys.FirstOrDefault(f => f.aky_KeyVaue == sApiKey);
                if (k != null) akm = new ApiKeyMemA(k);
            }
            if (akm != null)
                log.LogDebug(akm.DbName ?? "");
            else
                log.LogDebug("akm null");
            return akm;
        }

        public string GetConnectionStringForCountry(string ISOCountry)
        {
            return franqStore.AllCountriesCS[ISOCountry].CS;
        }
    }

    /// <summary>
    /// Maps aky_NBF to StartDate and aky_EXP to EndDate, which GetTokenForApiKey checks; CodigoLoja
    /// and DbName get fixed defaults.
    /// </summary>
    public class ApiKeyMemA : ApiKeyMem
    {
        public ApiKeyMemA(ApiKey apiKey)
        {
            Country = apiKey.aky_CountryISO;
            EndDate = apiKey.aky_EXP;
            Description = apiKey.aky_Description;
            ID = apiKey.aky_ID;
            KeyValue = apiKey.aky_KeyVaue;
            Role = apiKey.aky_Role;
            StartDate = apiKey.aky_NBF;

            CodigoLoja = 0;
            DbName = "";
        }

        /// <summary>
        /// Same result as calling the constructor directly.
        /// </summary>
        public static ApiKeyMemA GetFromApiKey(ApiKey apiKey)
        {
            var ret = new ApiKeyMemA(apiKey);
            return ret;
        }
    }
}
