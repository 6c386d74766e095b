/*
 * Keeps the in-memory API keys and tokens that AuthKeyStaticService searches. The constructor
 * seeds five keys, so every new instance starts with the same set, each with an EndDate fixed at
 * construction time.
 */
using _5net8.ApiCalls.Models.Base;
using System;
using System.Collections.Generic;

namespace ApiFactory2net8.Services.Stores
{       
    public class AuthStore
    {
        private List<ApiKeyMem> _ApiKeys = new List<ApiKeyMem>();
        private List<TokenMem> _TokensMem = new List<TokenMem>();
        public AuthStore()
        {
            CreateApiKeys();
        }
        /// <summary>
        /// Every seeded EndDate is one day after the store is built. A store created at 08:00 stops
        /// accepting these keys just after 08:00 the next day.
        /// </summary>
        private void CreateApiKeys()
        {
            // Goes through the ApiKeys property to _ApiKeys, whose field initializer has already
            // run before the constructor body calls this method.
            ApiKeys.Add(new ApiKeyMem()
            {
                EndDate = DateTime.Now.AddDays(1),
                KeyValue = "<TEST_APP_API_KEY>",
                Description = "Description app test",
                Country = "LUT",
                CodigoLoja = 3668,
                Role = "app"
            });

            ApiKeys.Add(new ApiKeyMem()
            {
                EndDate = DateTime.Now.AddDays(1),
                KeyValue = "<TEST_ONFLEET_API_KEY>",
                Description = "OnFleet test key",
                Country = "LUT",
                CodigoLoja = 3668,
                Role = "OnFleet"
            });

            ApiKeys.Add(new ApiKeyMem()
            {
                EndDate = DateTime.Now.AddDays(1),
                KeyValue = "<TEST_STORE_API_KEY>",
                Description = "ALROLIX test key",
                Country = "FRT",
                CodigoLoja = 3160,
                Role = "ALROLIX"
            });

            // Same shape as the "FRT" entries, but registered under the "FR" country key, so it
            // only passes when the registry contains "FR".
            ApiKeys.Add(new ApiKeyMem()
            {
                EndDate = DateTime.Now.AddDays(1),
                KeyValue = "<PROD_STORE_API_KEY>",
                Description = "ALROLIX prod key",
                Country = "FR",
                CodigoLoja = 3160,
                Role = "ALROLIX"
            });

            ApiKeys.Add(new ApiKeyMem()
            {
                EndDate = DateTime.Now.AddDays(1),
                KeyValue = "<TEST_STORE_FACTORY_API_KEY>",
                Description = "ALROLIX test key",
                Country = "FRT",
                CodigoLoja = 3160,
                Role = "ALROLIX Factory"
            });
        }

        
        /// <summary>
        /// The setter swaps in a whole new list, dropping the seeded keys for every later lookup.
        /// </summary>
        public List<ApiKeyMem> ApiKeys { get => _ApiKeys; set => _ApiKeys = value; }

        public List<TokenMem> TokensMem { get => _TokensMem; set => _TokensMem = value; }
    }
}
