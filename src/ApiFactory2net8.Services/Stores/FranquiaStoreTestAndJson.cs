/*
 * Provides two pre-filled country registries. FranquiaStoreTest fixes nine entries in code.
 * FranquiaStoreJSON starts from a nearly identical set and can write its registry to a JSON file
 * and read one back, either as a new instance or into an existing one. Passwords come from
 * environment variables read when the registry is filled, so changing a variable later does not
 * alter entries already built.
 */
using _5net8.ApiCalls.Models.Base.DbContextModels;
using _5net8.DB.Models.dbo;
using _5net8.Utils.Models;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Reflection;

namespace ApiFactory2net8.Services.Stores
{
    /// <summary>
    /// Keys ending in T and S sit beside plain keys, and each entry's IsoCountry holds the plain
    /// code, so "CHT", "CHS" and "CH" all carry "CH".
    /// </summary>
    public class FranquiaStoreTest : FranquiaStore
    {
        public override void SetupConnectionStrings()
        {
            // Environment.GetEnvironmentVariable returns null for an unset variable, and
            // interpolation writes null as nothing, so the entry is still built.
            AllCountriesCS[$"CHT"] = new FranquiaMem(28, "CH", 9911, 200695, 50474, $"Data Source=sqldev01.example;Initial Catalog=DB_IDE_AllegroCentral_0028;User ID=sa;Password={Environment.GetEnvironmentVariable("DEV_DB_PASSWORD")};");
            AllCountriesCS[$"LUT"] = new FranquiaMem(230, "LU", 9911, 200695, 50474, $"Data Source=sqldev01.example;Initial Catalog=DB_IDE_AllegroCentral_0230;User ID=sa;Password={Environment.GetEnvironmentVariable("DEV_DB_PASSWORD")};");
            AllCountriesCS[$"FRT"] = new FranquiaMem(141, "FR", 3160, 404286, 53812, $"Data Source=sqldev01.example;Initial Catalog=DB_IDE_AllegroCentral_0141;User ID=sa;Password={Environment.GetEnvironmentVariable("DEV_DB_PASSWORD")};");
            AllCountriesCS[$"CHS"] = new FranquiaMem(28, "CH", 9911, 200695, 50474, $"Data Source=sqlstage01.example;Initial Catalog=DB_IDE_AllegroCentral_0028;User ID=sa;Password={Environment.GetEnvironmentVariable("STAGE_DB_PASSWORD")};");
            AllCountriesCS[$"LUS"] = new FranquiaMem(230, "LU", 9911, 200695, 50474, $"Data Source=sqlstage01.example;Initial Catalog=DB_IDE_AllegroCentral_0230;User ID=sa;Password={Environment.GetEnvironmentVariable("STAGE_DB_PASSWORD")};");
            AllCountriesCS[$"FRS"] = new FranquiaMem(141, "FR", 3160, 404286, 53812, $"Data Source=sqlstage01.example;Initial Catalog=DB_IDE_AllegroCentral_0141;User ID=sa;Password={Environment.GetEnvironmentVariable("STAGE_DB_PASSWORD")};");

            // These three plain keys share one server reached on an explicit port and read
            // PROD_DB_PASSWORD.
            AllCountriesCS[$"CH"] = new FranquiaMem(28, "CH", 3160, 200695, 50474, $"Data Source=sqlprod01.example,1440;Initial Catalog=DB_IDE_AllegroCentral_0028;User ID=sa;Password={Environment.GetEnvironmentVariable("PROD_DB_PASSWORD")};");
            AllCountriesCS[$"LU"] = new FranquiaMem(230, "LU", 3160, 200695, 50474, $"Data Source=sqlprod01.example,1440;Initial Catalog=DB_IDE_AllegroCentral_0230;User ID=sa;Password={Environment.GetEnvironmentVariable("PROD_DB_PASSWORD")};");
            AllCountriesCS[$"FR"] = new FranquiaMem(141, "FR", 3160, 404286, 53812, $"Data Source=sqlprod01.example,1440;Initial Catalog=DB_IDE_AllegroCentral_0141;User ID=sa;Password={Environment.GetEnvironmentVariable("PROD_DB_PASSWORD")};");
        }
    }

    public class FranquiaStoreJSON : FranquiaStore
    {

        /// <summary>
        /// Called from the base constructor, so a constructed instance holds the demo set until
        /// LoadFromJSON replaces it.
        /// </summary>
        public override void SetupConnectionStrings()
        {
            SetupConnectionStringsDemo();
        }
        /// <summary>
        /// Matches FranquiaStoreTest except that the three plain-key entries name a server instance
        /// and read PROD_INSTANCE_DB_PASSWORD. The escaped "\\" yields a single backslash.
        /// </summary>
        public void SetupConnectionStringsDemo()
        {

            AllCountriesCS[$"CHT"] = new FranquiaMem(28, "CH", 9911, 200695, 50474, $"Data Source=sqldev01.example;Initial Catalog=DB_IDE_AllegroCentral_0028;User ID=sa;Password={Environment.GetEnvironmentVariable("DEV_DB_PASSWORD")};");
            AllCountriesCS[$"LUT"] = new FranquiaMem(230, "LU", 9911, 200695, 50474, $"Data Source=sqldev01.example;Initial Catalog=DB_IDE_AllegroCentral_0230;User ID=sa;Password={Environment.GetEnvironmentVariable("DEV_DB_PASSWORD")};");
            AllCountriesCS[$"FRT"] = new FranquiaMem(141, "FR", 3160, 404286, 53812, $"Data Source=sqldev01.example;Initial Catalog=DB_IDE_AllegroCentral_0141;User ID=sa;Password={Environment.GetEnvironmentVariable("DEV_DB_PASSWORD")};");
            AllCountriesCS[$"CHS"] = new FranquiaMem(28, "CH", 9911, 200695, 50474, $"Data Source=sqlstage01.example;Initial Catalog=DB_IDE_AllegroCentral_0028;User ID=sa;Password={Environment.GetEnvironmentVariable("STAGE_DB_PASSWORD")};");
            AllCountriesCS[$"LUS"] = new FranquiaMem(230, "LU", 9911, 200695, 50474, $"Data Source=sqlstage01.example;Initial Catalog=DB_IDE_AllegroCentral_0230;User ID=sa;Password={Environment.GetEnvironmentVariable("STAGE_DB_PASSWORD")};");
            AllCountriesCS[$"FRS"] = new FranquiaMem(141, "FR", 3160, 404286, 53812, $"Data Source=sqlstage01.example;Initial Catalog=DB_IDE_AllegroCentral_0141;User ID=sa;Password={Environment.GetEnvironmentVariable("STAGE_DB_PASSWORD")};");

            AllCountriesCS[$"CH"] = new FranquiaMem(28, "CH", 3160, 200695, 50474, $"Data Source=sqlprod01.example\\SQLMAIN;Initial Catalog=DB_IDE_AllegroCentral_0028;User ID=sa;Password={Environment.GetEnvironmentVariable("PROD_INSTANCE_DB_PASSWORD")};");
            AllCountriesCS[$"LU"] = new FranquiaMem(230, "LU", 3160, 200695, 50474, $"Data Source=sqlprod01.example\\SQLMAIN;Initial Catalog=DB_IDE_AllegroCentral_0230;User ID=sa;Password={Environment.GetEnvironmentVariable("PROD_INSTANCE_DB_PASSWORD")};");
            AllCountriesCS[$"FR"] = new FranquiaMem(141, "FR", 3160, 404286, 53812, $"Data Source=sqlprod01.example\\SQLMAIN;Initial Catalog=DB_IDE_AllegroCentral_0141;User ID=sa;Password={Environment.GetEnvironmentVariable("PROD_INSTANCE_DB_PASSWORD")};");
        }
        /// <summary>
        /// An empty or whitespace FullName defaults to Franquias.json in the executing assembly's
        /// directory, so SaveToJson and GetFromJson find the same file when given no path.
        /// </summary>
        public void SaveToJson(string FullName = "")
        {
            if (string.IsNullOrWhiteSpace(FullName))
            {
                string fileName = $"Franquias.json";
                var assembly = Assembly.GetExecutingAssembly();
                string path = Path.GetDirectoryName(assembly.Location);
                FullName = $"{path}/{fileName}";
            }

            // Writes whatever the base class's Serialize returns, overwriting any existing file at
            // that path.
            File.WriteAllText(FullName, Serialize());
        }
        /// <summary>
        /// Static, so it builds a fresh instance from the file without touching any existing store.
        /// A missing file makes File.ReadAllText throw.
        /// </summary>
        public static FranquiaStoreJSON GetFromJson(string FullName = "")
        {
            FranquiaStoreJSON FranqStore;
            if (string.IsNullOrWhiteSpace(FullName))
            {
                string fileName = $"Franquias.json";
                var assembly = Assembly.GetExecutingAssembly();
                string path = Path.GetDirectoryName(assembly.Location);
                FullName = $"{path}/{fileName}";
            }

            FranqStore = SerialCloneObj.Deserializes<FranquiaStoreJSON>(File.ReadAllText(FullName));
            return FranqStore;
        }

        /// <summary>
        /// Unlike the two methods above, has no default path, so FullName must name the file.
        /// </summary>
        public void LoadFromJSON(string FullName)
        {
            var fr = SerialCloneObj.Deserializes<FranquiaStoreJSON>(File.ReadAllText(FullName));
            // Takes the loaded dictionary itself, discarding every entry the constructor set up
            // rather than merging with it.
            this.AllCountriesCS = fr.AllCountriesCS;
        }
    }
}
