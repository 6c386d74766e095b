/*
 * EF Core context over the ApiKey and ApiToken tables, which CenContext names after their classes.
 */
using _5net.DB.Models.Cen.Maestro;
using Microsoft.EntityFrameworkCore;

namespace _5net.DB.Models.Cen.Providers
{
    public class DB_IDE_LogsContext(string cs) : CenContext(cs)
    {
        public DbSet<ApiKey> ApiKeys { get; set; }
        public DbSet<ApiToken> ApiTokens { get; set; }
    }
}
