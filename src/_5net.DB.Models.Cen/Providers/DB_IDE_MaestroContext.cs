/*
 * EF Core context over the Unidade and Franquia tables, which CenContext names after their
 * classes.
 */
using _5net.DB.Models.Cen.Maestro;
using Microsoft.EntityFrameworkCore;

namespace _5net.DB.Models.Cen.Providers
{
    public class DB_IDE_MaestroContext(string cs) : CenContext(cs)
    {
        public DbSet<Unidade> Unidades { get; set; }
        public DbSet<Franquia> Franquia { get; set; }
    }
}
