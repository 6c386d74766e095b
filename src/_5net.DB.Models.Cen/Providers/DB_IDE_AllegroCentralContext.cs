/*
 * EF Core context over one country's franchise database. Its DbSets choose the entity types, and
 * OnModelCreating adds the relationships that conventions would not find, because the foreign-key
 * columns don't follow their naming. Each composite foreign key lists its columns in the order of
 * the principal's [PrimaryKey]; another order would join the wrong columns.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net.DB.Models.Cen.DbPais;
using Microsoft.EntityFrameworkCore;

namespace _5net.DB.Models.Cen.Providers
{
    public class DB_IDE_AllegroCentralContext(string cs) : CenContext(cs)
    {
        public DbSet<Order> Orders { get; set; }
        public DbSet<OrdersDetail> OrdersDetails { get; set; }
        public DbSet<OrdersDetailsService> OrdersDetailsServices { get; set; }
        public DbSet<Orders_Cover> Orders_Covers { get; set; }
        public DbSet<Ticket> Tickets { get; set; }
        public DbSet<TicketPeca> TicketPecas { get; set; }
        public DbSet<TicketPecaServico> TicketPecaServicos { get; set; }
        public DbSet<B2BCliente> B2BClientes { get; set; }
        public DbSet<Loja> Lojas { get; set; }
        public DbSet<Customizacao> Customizacaos { get; set; }
        public DbSet<Release_Shop_Version> Release_Shop_Versions { get; set; }
        public DbSet<TagsArticle> TagsArticles { get; set; }
        public DbSet<Peca> Pecas { get; set; }
        public DbSet<Servico> Servicos { get; set; }
        public DbSet<PecaFamilia> PecaFamilia { get; set; }
        public DbSet<ServicoGrupo> ServicoGrupos { get; set; }
        public DbSet<ObservacaoDefeito> ObservacaoDefeitos { get; set; }
        public DbSet<CategoryMobile> CategoryMobiles { get; set; }
        public DbSet<Additionnal_Language> Additionnal_Languages { get; set; }
        public DbSet<TabelaPrecoServico> TabelaPrecoServicos { get; set; }
        public DbSet<TabelaPrecoServicoItem> TabelaPrecoServicoItems { get; set; }
        public DbSet<TabelaPrecoServicoOrdenacaoPeca> TabelaPrecoServicoOrdenacaoPecas { get; set; }
        public DbSet<LogAlteracaoTabelaServico> LogAlteracaoTabelaServicos { get; set; }
        public DbSet<PlDefWeb> PlDefWebs { get; set; }
        public DbSet<SincronizacaoLoja> SincronizacaoLojas { get; set; }
        public DbSet<TaskOnFleet> TasksOnFleet { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // PlDefWeb maps to no table, so schema creation skips it. Because it is keyless, the
            // base loop would not rename it anyway.
            modelBuilder.Entity<PlDefWeb>().ToTable((string?)null);
            // Order's (ord_ShopCodeProduction, ord_NumSerieTicket, ord_NumTicket) matches Ticket's
            // (tck_CodigoLoja, tck_Serie, tck_Numero). The nullable columns make the link
            // optional.
            modelBuilder.Entity<Order>().HasOne(o => o.Ticket).WithMany()
                .HasForeignKey(o => new { o.ord_ShopCodeProduction, o.ord_NumSerieTicket, o.ord_NumTicket });
            // ord_ShopCodeProduction serves both this link and the link to Ticket.
            modelBuilder.Entity<Order>().HasOne(o => o.Loja).WithMany().HasForeignKey(o => o.ord_ShopCodeProduction);
            // Each child reuses its parent's key columns as the prefix of its own key: three
            // columns for TicketPeca, four for each of the next two.
            modelBuilder.Entity<Ticket>().HasMany(t => t.TicketPecas).WithOne()
                .HasForeignKey(p => new { p.tkp_CodigoLoja, p.tkp_NumeroSerie, p.tkp_NumeroTicket });
            modelBuilder.Entity<TicketPeca>().HasMany(p => p.TicketPecaServicos).WithOne()
                .HasForeignKey(s => new { s.tps_CodigoLoja, s.tps_NumeroSerie, s.tps_NumeroTicket, s.tps_NumeroItem });
            modelBuilder.Entity<TicketPeca>().HasMany(p => p.TicketPecaObservacaoDefeitos).WithOne()
                .HasForeignKey(r => new { r.tpo_CodigoLoja, r.tpo_NumeroSerie, r.tpo_NumeroTicket, r.tpo_NumeroItem });
            // WithMany() has no navigation, so a Peca or Servico does not list the ticket rows
            // that use it.
            modelBuilder.Entity<TicketPeca>().HasOne(p => p.Peca).WithMany().HasForeignKey(p => p.tkp_CodigoPeca);
            modelBuilder.Entity<TicketPecaServico>().HasOne(s => s.Servico).WithMany().HasForeignKey(s => s.tps_CodigoServico);
            modelBuilder.Entity<TabelaPrecoServico>().HasMany(t => t.Items).WithOne()
                .HasForeignKey(i => new { i.tsi_CodigoEmpresaLoja, i.tsi_CodigoTabelaPrecoServico });
            // This runs last. For every keyed type, the base sets the table name to the class
            // name, so Order lands in table Order rather than Orders from the DbSet.
            base.OnModelCreating(modelBuilder);
        }
    }
}
