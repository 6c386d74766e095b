/*
 * EF Core context over the Atualizacao and AtualizacaoArquivo tables, which its model leaves
 * unlinked.
 */
using _5net.DB.Models.Cen.DCI_Update5net;
using Microsoft.EntityFrameworkCore;

namespace _5net.DB.Models.Cen.Providers
{
    public class DCI_Update5netContext(string cs) : CenContext(cs)
    {
        public DbSet<Atualizacao> Atualizacaos { get; set; }
        public DbSet<AtualizacaoArquivo> AtualizacaoArquivos { get; set; }
    }
}
