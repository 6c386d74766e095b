using Microsoft.EntityFrameworkCore;

namespace _5net.DB.Models.Cen.Providers
{
    /// <summary>
    /// What the four contexts share: a SQL Server connection string, and tables named after their entity class.
    /// </summary>
    public abstract class CenContext(string cs) : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlServer(cs);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var entity in modelBuilder.Model.GetEntityTypes().Where(e => e.FindPrimaryKey() != null))
                entity.SetTableName(entity.ClrType.Name);
        }
    }
}
