/*
 * Shared base for the database services: it keeps a logger and a franchise store for subclasses
 * and offers one factory method per database context. Each call creates a new context for the
 * given connection string, and the caller owns it and must dispose it, as AuthDbService does with
 * using blocks.
 */
using _5net.DB.Models.Cen.Providers;
using Microsoft.Extensions.Logging;
using ApiFactory2net8.Services.Stores;

namespace ApiFactory2net8.Services.SrvDb
{
    public class BaseDbService
    {
        protected readonly ILogger log;

        protected readonly IFranquiaStore franquias;

        public BaseDbService(ILogger logger, IFranquiaStore franquiaStore)
        {
            log = logger;

            franquias = franquiaStore;
        }

        /// <summary>
        /// No caching; every call opens a separate context.
        /// </summary>
        public DB_IDE_AllegroCentralContext GetDB_IDE_AllegroCentralContext(string cs)
        {
            var db = new DB_IDE_AllegroCentralContext(cs);
            return db;
        }
        public DB_IDE_MaestroContext GetDB_IDE_MaestroContext(string cs)
        {
            var db = new DB_IDE_MaestroContext(cs);
            return db;
        }
        public DCI_Update5netContext GetDCI_Update5netContext(string cs)
        {
            var db = new DCI_Update5netContext(cs);
            return db;
        }
        public DB_IDE_LogsContext GetDB_IDE_LogsContext(string cs)
        {
            var db = new DB_IDE_LogsContext(cs);
            return db;
        }
    }
}
