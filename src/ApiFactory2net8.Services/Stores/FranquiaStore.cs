/*
 * An abstract registry that maps country keys to FranquiaMem entries. The base constructor calls
 * the subclass's SetupConnectionStrings to fill it, and the lookup methods read from it.
 */
using _5net8.ApiCalls.Models.Base.DbContextModels;
using _5net8.DB.Models.dbo;
using _5net8.Utils.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace ApiFactory2net8.Services.Stores
{  
    public abstract class FranquiaStore : SerialCloneObj, IFranquiaStore
    {       

        public Dictionary<string, FranquiaMem> AllCountriesCS { get; set; } = new Dictionary<string, FranquiaMem>();
        /// <summary>
        /// The override runs here, before any derived constructor body, so it may rely only on
        /// field initializers such as AllCountriesCS.
        /// </summary>
        public FranquiaStore()
        {
            SetupConnectionStrings();
        }

        public abstract void SetupConnectionStrings();

        public string GetConnectionStringByCountry(string Country)
        {
            string CS = "";
            if (AllCountriesCS.ContainsKey(Country))
                CS = AllCountriesCS[Country].CS;
            return CS;
        }

        public bool CountyExists(string Country)
        {
            return AllCountriesCS.ContainsKey(Country);
        }       
    }

    public class FranquiaStoreProd : FranquiaStore
    {
        public override void SetupConnectionStrings()
        {
            // Registers only "LU", so with this store CountyExists fails for every other country
            // key. Leading zeros in the literals do not make them octal in C#.
            AllCountriesCS[$"LU"] = new FranquiaMem(230, "LU", 3668, 053812, 050474, $"");
        }
    }
}
