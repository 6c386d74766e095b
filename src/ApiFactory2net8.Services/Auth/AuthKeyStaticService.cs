/*
 * Turns a login request into signed tokens. It first checks the request's country against the
 * IFranquiaStore registry, then finds a matching, currently valid key in the shared AuthStore, and
 * finally has FactTokenService sign a token for that key. GetResponseToken pairs that access token
 * with a fresh refresh token, which nothing here records. Failures surface as plain Exception
 * messages. Called through IAuthService, GetTokenForApiKey and GenerateTokenByRefreshToken throw
 * NotSupportedException instead.
 */
using _5net8.ApiCalls.Models.Base;
using ApiFactory2net8.Services.Abstractions;
using System;
using System.Linq;
using System.Security.Claims;

namespace ApiFactory2net8.Services.Web
{ 
    public class AuthKeyStaticService : IAuthService
    {        
        private readonly ApiFactory2net8.Services.Stores.AuthStore authStore;
        private readonly FactTokenService factTokenService;
        private readonly ApiFactory2net8.Services.Stores.IFranquiaStore franqStore;
        public AuthKeyStaticService(ApiFactory2net8.Services.Stores.AuthStore authStore, 
            FactTokenService factTokenService,
            Stores.IFranquiaStore franqStore)
        {
            this.authStore = authStore;
            this.factTokenService = factTokenService;
            this.franqStore = franqStore;
        }
       
        public string GetTokenForApiKey(NLoginRequest loginRequest)
        {
            if (loginRequest == null)
                throw new Exception("Invalid login request");

            // Runs before the key lookup, so an unregistered country reports "Invalid country"
            // rather than "Invalid API key". Country keys match exactly, using the dictionary's
            // default case-sensitive comparison.
            if (!franqStore.CountyExists(loginRequest.Country))
                throw new Exception("Invalid country");
                        
            var apiKey = GetApiKey(loginRequest.ApiKey, loginRequest.Country);
            // A key passes while EndDate is not yet past and StartDate is unset or already
            // reached. For example, a key with EndDate at 10:00 tomorrow passes at 09:59 tomorrow
            // and fails at 10:01.
            if (apiKey != null &&
                apiKey.EndDate >= DateTime.Now &&
                (apiKey.StartDate == null || apiKey.StartDate <= DateTime.Now))
            {
                // A null Name becomes an empty string, which overrides the "app" default of
                // GenerateTokenByApiKey.
                string Token = factTokenService.GenerateTokenByApiKey(apiKey, loginRequest?.Name??"");
                return Token;
            }
            else
                throw new Exception("Invalid API key");
        }
        public string GetRefreshToken()
        {
            string RefreshToken = factTokenService.GenerateRefreshToken();
            return RefreshToken;
        }
        public TokenResponse GetResponseToken(NLoginRequest loginRequest)
        {
            // Initializers run in order, so if the access token throws, no refresh token is
            // generated.
            TokenResponse Token = new TokenResponse() {
             accessToken = GetTokenForApiKey(loginRequest),
             refreshToken = GetRefreshToken()
            };

            return Token;
        }

        public bool ApiKeyExists(string sApiKey)
        {
            bool Exists = false;
            // Unlike GetApiKey, matches the value in any country and ignores the key's dates.
            var apiKey = authStore.ApiKeys.FirstOrDefault(f => f.KeyValue == sApiKey);
            Exists = apiKey != null;
            return Exists;
        }
        public ApiKeyMem? GetApiKey(string sApiKey,string CountryISO)
        {
            // Both value and country must match. With duplicates the first listed entry wins, and
            // no match gives null.
            var apiKey = authStore.ApiKeys.FirstOrDefault(f => f.KeyValue == sApiKey && f.Country == CountryISO);
            return apiKey;
        }

        public string GetConnectionStringForCountry(string ISOCountry)
        {
            // Indexes the dictionary directly, so an unregistered country throws
            // KeyNotFoundException, whereas FranquiaStore.GetConnectionStringByCountry falls back
            // to its default.
            return franqStore.AllCountriesCS[ISOCountry].CS;
        }

        TokenResponse IAuthService.GetTokenForApiKey(NLoginRequest loginRequest)
        {
            throw new NotSupportedException("Token response by API key is not supported by this service");
        }

        public TokenResponse GenerateTokenByRefreshToken(string RefreshToken, string Name = "app")
        {
            throw new NotSupportedException("Refresh tokens are not supported by this service");
        }
    }
}
