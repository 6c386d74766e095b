/*
 * Checks the price-list and B2B-client queries against a known set of franchise rows. xUnit makes
 * a new class instance for each test, so the constructor rebuilds the franchise database and
 * reseeds it before every test. The seed holds two price lists, their change logs, articles,
 * services, groups, translations and clients. Each test calls PriceListDbService or
 * ClientDbService with the shared token Td and projects the results to tuples. Where the order of
 * the returned rows is not part of what is being checked, the test sorts them by code first.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using ApiFactory2net8.Services.SrvDb;
using Xunit;
using static ApiFactory2net8.Services.Tests.TestDb;

namespace ApiFactory2net8.Services.Tests
{
    public class PriceListTests
    {
        /// <summary>
        /// Built for each test instance over the shared static Store, so it reads the same database
        /// the constructor has just seeded.
        /// </summary>
        readonly PriceListDbService svc = new(Log<BaseDbService>(), Store);
        /// <summary>
        /// A fixed moment, so the latest-change assertions can compare exactly; the older log entry
        /// lies five days before it.
        /// </summary>
        static readonly DateTime Changed = new(2026, 11, 2, 9, 30, 0);

        /// <summary>A home price list 10 (articles 100 and 101) changed twice, and a shop list 11 (article 102) never changed.</summary>
        public PriceListTests()
        {
            // Passing true deletes and recreates the database, so rows left by an earlier test
            // never reach this one.
            using var ctx = Franchise(true);
            ctx.TabelaPrecoServicos.AddRange(
                new TabelaPrecoServico { tps_CodigoEmpresaLoja = 1, tps_Codigo = 10, tps_Nome = "Home", tps_Home = true, Items = [
                    new() { tsi_CodigoPeca = 100, tsi_CodigoServico = 200, tsi_ServicoPadrao = "1", tsi_ConfirmaPrecoLoja = "1", tsi_Valor = 5, tsi_TipoMedida = "U", tsi_ID_MobileCategory = 3 },
                    new() { tsi_CodigoPeca = 101, tsi_CodigoServico = 200 }] },
                new TabelaPrecoServico { tps_CodigoEmpresaLoja = 1, tps_Codigo = 11, tps_Nome = "Shop", tps_Home = false, Items = [new() { tsi_CodigoPeca = 102, tsi_CodigoServico = 202 }] });
            // List 10 has two entries, ann at Changed minus five days and bob at Changed, and the
            // tests expect bob's later one; list 11 gets none.
            ctx.LogAlteracaoTabelaServicos.AddRange(
                new LogAlteracaoTabelaServico { lts_CodigoEmpresaLoja = 1, lts_CodigoTabelaPrecoServico = 10, lts_DataLog = Changed.AddDays(-5), lts_NomeOperadorOperouAcorde = "ann" },
                new LogAlteracaoTabelaServico { lts_CodigoEmpresaLoja = 1, lts_CodigoTabelaPrecoServico = 10, lts_DataLog = Changed, lts_NomeOperadorOperouAcorde = "bob" });
            // Only article 100 of list 10 gets an ordering row; the test expects Order 0 for
            // article 101, which has none.
            ctx.TabelaPrecoServicoOrdenacaoPecas.Add(new() { tpo_CodigoTabelaPrecoServico = 10, tpo_CodigoPeca = 100, tpo_Ordenacao = 4 });
            // Article 103 belongs to no price list, and neither GetArticles call returns it.
            ctx.Pecas.AddRange(new Peca { pea_Codigo = 100, pea_Nome = "Chemise", pea_CodigoFamilia = 1 }, new Peca { pea_Codigo = 101, pea_Nome = "Veste", pea_CodigoFamilia = 1 },
                new Peca { pea_Codigo = 102, pea_Nome = "Robe", pea_CodigoFamilia = 1 }, new Peca { pea_Codigo = 103, pea_Nome = "Unused" });
            // Service 202 appears only in shop list 11, so the home-only query leaves it out.
            ctx.Servicos.AddRange(new Servico { svr_Codigo = 200, svr_Nome = "Lavage", svr_CodigoGrupo = 2, svr_PctImposto = 20 }, new Servico { svr_Codigo = 202, svr_Nome = "Repassage", svr_CodigoGrupo = 2 });
            // Family 2 has no articles, yet GetArticleGroups still returns it.
            ctx.PecaFamilia.AddRange(new PecaFamilia { pfa_Codigo = 1, pfa_Nome = "Hauts" }, new PecaFamilia { pfa_Codigo = 2, pfa_Nome = "Bas" });
            ctx.ServicoGrupos.Add(new() { sgr_Codigo = 2, sgr_Nome = "Nettoyage" });
            ctx.CategoryMobiles.Add(new() { ID = 3, LibelleCat = "Linge" });
            // Reserve 6 has no translation, so an EN request returns its own name.
            ctx.ObservacaoDefeitos.AddRange(new ObservacaoDefeito { obd_Codigo = 5, obd_Nome = "Déchiré" }, new ObservacaoDefeito { obd_Codigo = 6, obd_Nome = "Taché" });
            // Each translation is matched on a different column: article, service, article group
            // or reserve. Article 101 has only a DE entry, so EN falls back to "Veste".
            ctx.Additionnal_Languages.AddRange(
                new Additionnal_Language { adl_Code = "EN", adl_CodePea = 100, Description = "Shirt" }, new Additionnal_Language { adl_Code = "DE", adl_CodePea = 101, Description = "Jacke" },
                new Additionnal_Language { adl_Code = "EN", adl_CodeSvr = 200, Description = "Wash" }, new Additionnal_Language { adl_Code = "EN", adl_codeGroupArticle = 1, Description = "Tops" },
                new Additionnal_Language { adl_Code = "EN", adl_CodeRes = 5, Description = "Torn" });
            // Client 2 has no barcode, price list or first name, and its name ends in a space. The
            // test expects "" and a trimmed "Hotel".
            ctx.B2BClientes.AddRange(new B2BCliente { bcl_Codigo = 1, bcl_Nome = "Dupont", bcl_PrimeiroNome = "Jean", bcl_CodigoBarras = "B1", bcl_CodigoTabelaPrecoServico = 10, bcl_Concierge = true },
                new B2BCliente { bcl_Codigo = 2, bcl_Nome = "Hotel " });
            ctx.SaveChanges();
        }

        [Fact]
        public void ListsB2BClients()
        {
            var svc = new ClientDbService(Log<BaseDbService>(), Store);

            // The name is the last name then the first name; client 2 shows an empty barcode and a
            // null price list.
            Assert.Equal([(1, 10, "B1", "Dupont Jean"), (2, null, "", "Hotel")], svc.GetB2BClients(Td, false).Select(c => (c.Codigo, c.CodigoPriceList, c.CardBarCode, c.Name)));
            // Passing true keeps only client 1, the one marked concierge.
            Assert.Equal(1, svc.GetB2BClients(Td, true).Single().Codigo);
        }

        [Fact]
        public void ListsPriceListsWithTheirLatestChange()
        {
            // List 11 has no log entries, so its change date and user come back null.
            Assert.Equal([(10, "Home", Changed, "bob"), (11, "Shop", null, null)],
                svc.GetPriceListsWeb(Td, false).OrderBy(p => p.Codigo).Select(p => (p.Codigo, p.Name, p.LastChangeDate, p.UserWhoChanged)));
            // Passing true keeps only home list 10; it keeps the change date, but the user comes
            // back null.
            Assert.Equal([(10, Changed, null)], svc.GetPriceListsWeb(Td, true).Select(p => (p.Codigo, p.LastChangeDate, p.UserWhoChanged)));
        }

        [Fact]
        public void GivesOnePriceListWithItsItems()
        {
            var pl = svc.GetPriceListsWebByCodigo(Td, 10);

            Assert.Equal("Home", pl.Name);
            // The "1" flags of article 100 map to true. Article 101 leaves them unset, so they
            // read false, with null values and Order 0.
            Assert.Equal([(100, 200, true, true, 5m, "U", 3, 4), (101, 200, false, false, null, null, null, 0)],
                pl.Items.OrderBy(i => i.CodigoPeca).Select(i => (i.CodigoPeca, i.CodigoServico, i.Default, i.PrixVariable, i.Value, i.UM, i.CodigoCategorieMobile, i.Order)));
            // An unknown code gives null, not an exception.
            Assert.Null(svc.GetPriceListsWebByCodigo(Td, 99));
        }

        [Fact]
        public void ListsArticlesOfThePriceListsTranslated()
        {
            // Passing true keeps the home-list articles 100 and 101; passing false adds 102 from
            // the shop list.
            Assert.Equal([(100, "Shirt", 1), (101, "Veste", 1)], svc.GetArticles(Td, true, "EN").OrderBy(a => a.Codigo).Select(a => (a.Codigo, a.Name, a.CodigoGroup)));
            Assert.Equal([100, 101, 102], svc.GetArticles(Td, false, "EN").Select(a => a.Codigo).Order());
        }

        [Fact]
        public void ListsServicesOfThePriceListsTranslated()
        {
            Assert.Equal([(200, "Wash", 2, 20m)], svc.GetServicos(Td, true, "EN").Select(s => (s.Codigo, s.Name, s.CodigoGroup, s.TauxTVA)));
            // FR matches no translation, so both services keep their stored names.
            Assert.Equal([(200, "Lavage"), (202, "Repassage")], svc.GetServicos(Td, false, "FR").OrderBy(s => s.Codigo).Select(s => (s.Codigo, s.Name)));
        }

        [Fact]
        public void ListsGroupsAndCategories()
        {
            Assert.Equal([(1, "Tops"), (2, "Bas")], svc.GetArticleGroups(Td, "EN").OrderBy(g => g.Codigo).Select(g => (g.Codigo, g.Name)));
            Assert.Equal([(2, "Nettoyage")], svc.GetServiceGroups(Td).Select(g => (g.Codigo, g.Name)));
            Assert.Equal([(3, "Linge")], svc.GetMobileCategories(Td).Select(g => (g.Codigo, g.Name)));
        }

        [Fact]
        public void ListsReservesTranslated()
        {
            // Only reserve 5 has an EN entry.
            Assert.Equal([(5, "Torn"), (6, "Taché")], svc.GetReserves(Td, true, "EN").OrderBy(r => r.Codigo).Select(r => (r.Codigo, r.Name)));
        }
    }
}
