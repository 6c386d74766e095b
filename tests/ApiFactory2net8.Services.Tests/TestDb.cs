/*
 * Shared fixtures for the service tests: one store, a token, an API key, in-memory host settings
 * and options that name the connection-string keys. A module initializer loads the secrets from
 * those settings before any test runs. Franchise opens the FRT franchise context through the
 * store, and Open can drop and recreate its schema. Seed adds rows without resetting anything, so
 * it goes after a fresh open.
 */
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.Base;
using ApiFactory2net8.Services.Models.Config;
using ApiFactory2net8.Services.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

// The tests share the stand-in's SQLite catalogs: one class after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ApiFactory2net8.Services.Tests
{
    /// <summary>The settings a host hands the services, and fresh stand-in databases.</summary>
    static class TestDb
    {
        /// <summary>
        /// One static instance is shared by every test class, so all of them reach the same
        /// databases.
        /// </summary>
        public static readonly FranquiaStoreTest Store = new();
        public static readonly TokenDetails Td = new() { Name = "shop1", Country = "FRT", Role = "app" };
        public static readonly ApiKeyMem Ak = new() { Country = "FRT", CodigoLoja = 3160 };
        public const string Maestro = "Data Source=localhost;Initial Catalog=DB_IDE_Maestro;User ID=sa;Password=x;TrustServerCertificate=True";
        /// <summary>
        /// The Update and Logs strings are the Maestro string with only the catalog name swapped.
        /// </summary>
        public static readonly IConfiguration Cfg = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Maestro"] = Maestro,
            ["ConnectionStrings:Update"] = Maestro.Replace("DB_IDE_Maestro", "DCI_Update5net"),
            ["ConnectionStrings:Logs"] = Maestro.Replace("DB_IDE_Maestro", "DB_IDE_Logs"),
            ["Secrets:SecretKey"] = "the signing key of the tests' host, 32 bytes or more",
            ["Secrets:EncryptKey"] = "the encryption key of the tests' host",
        }).Build();
        /// <summary>What a host does at its start: the keys of its settings.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void LoadSecrets() => SecretsStore.Load(Cfg);

        /// <summary>
        /// These names match the keys under ConnectionStrings in Cfg.
        /// </summary>
        public static readonly IOptions<MyDefs> Defs = Options.Create(new MyDefs { UsedCSMaestro = "Maestro", UsedCSUpdate = "Update", UsedCSLogs = "Logs" });

        /// <summary>
        /// Returns a logger that discards everything written to it.
        /// </summary>
        public static NullLogger<T> Log<T>() => NullLogger<T>.Instance;

        /// <summary>The franchise database of country FRT (shop 3160), emptied.</summary>
        public static DB_IDE_AllegroCentralContext Franchise(bool fresh = false) => Open(new DB_IDE_AllegroCentralContext(Store.GetConnectionStringByCountry("FRT")!), fresh);

        /// <summary>Adds the rows to the franchise database.</summary>
        public static void Seed(params object[] rows)
        {
            // Uses the default fresh = false, so it adds to whatever data the database already
            // holds.
            using var ctx = Franchise();
            ctx.AddRange(rows);
            ctx.SaveChanges();
        }

        /// <summary>
        /// Defaults to a fresh schema, but Franchise passes false unless a caller asks for true.
        /// </summary>
        public static T Open<T>(T ctx, bool fresh = true) where T : DbContext
        {
            if (fresh)
            {
                // The delete comes first so that the create rebuilds the schema from the model
                // with no old rows.
                ctx.Database.EnsureDeleted();
                ctx.Database.EnsureCreated();
            }
            return ctx;
        }
    }
}
