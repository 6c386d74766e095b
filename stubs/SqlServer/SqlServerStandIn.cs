// Stand-in for Microsoft.EntityFrameworkCore.SqlServer, compiled only with -p:SqlServerStandIn=true.
// SQL Server does not run here: UseSqlServer reads the SQL Server connection string and opens, through
// Microsoft.EntityFrameworkCore.Sqlite, a SQLite file named after its Initial Catalog in the current folder.
// The host named in the string is never contacted. Foreign keys are not enforced: the services join
// orders, tickets and shops by their codes, and rows may name a ticket or shop that is not there.
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerStandInExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            var sql = new SqlConnectionStringBuilder(connectionString);
            // Initial Catalog=DB_IDE_AllegroCentral_0028 opens DB_IDE_AllegroCentral_0028.db,
            // where the real provider would connect to that database on the named server.
            var sqlite = new SqliteConnectionStringBuilder { DataSource = sql.InitialCatalog + ".db", ForeignKeys = false };
            return optionsBuilder.UseSqlite(sqlite.ConnectionString);
        }
    }
}
