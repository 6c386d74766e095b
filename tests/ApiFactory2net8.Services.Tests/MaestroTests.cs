/*
 * Tests of the country connection-string store and of services that read the Maestro, franchise
 * and update databases. Before every test the constructor seeds Maestro with shop 3160 of
 * franchise 141. The franchise row holds the FRT connection string, encrypted with Encryption. The
 * constructor also seeds the franchise database with shop EXT1, which is flagged for Business
 * Central and carries a migration date. The tests reach these rows by the shop codes 3160 and
 * EXT1, and the update tests add customization and release rows to the same franchise database.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net.DB.Models.Cen.Maestro;
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.BusinessCentral;
using _5net8.ApiCalls.Models.Update;
using _5net8.Utils;
using ApiFactory2net8.Services.Extensions;
using ApiFactory2net8.Services.SrvDb;
using ApiFactory2net8.Services.Stores;
using ApiFactory2net8.Services.Web;
using Microsoft.Data.SqlClient;
using Xunit;
using static ApiFactory2net8.Services.Tests.TestDb;

namespace ApiFactory2net8.Services.Tests
{
    /// <summary>The Maestro database knows shop 3160 (universal code EXT1) of franchise 141, whose database is the FRT one.</summary>
    public class MaestroTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding runs again before every test.
        /// </summary>
        public MaestroTests()
        {
            using (var m = Open(new DB_IDE_MaestroContext(Maestro)))
            {
                m.Unidades.Add(new Unidade { uni_Codigo = 3160, uni_CodigoFranquia = 141, uni_CodigoUniversal = "EXT1" });
                // The connection string is stored encrypted with a random IV, as Encrypt4net8
                // does, so its cipher text differs on every run.
                m.Franquia.Add(new Franquia { fra_Codigo = 141, fra_CodigoEmpresa = 1, fra_BancoDados = "DB_IDE_AllegroCentral_0141",
                    fra_ConexaoAllegroNet = new Encryption().Encrypt(Store.GetConnectionStringByCountry("FRT")!) });
                m.SaveChanges();
            }
            using var f = Franchise(true);
            // loj_ManagesB2B_BC true is what makes IsShopAllowedInBC return true, and
            // GivesDateOfMigration reads loj_DateMigrGC back by shop code 3160.
            f.Lojas.Add(new Loja { loj_Codigo = 3160, loj_CodigoExterno = "EXT1", loj_ManagesB2B_BC = true, loj_DateMigrGC = new DateTime(2025, 3, 1) });
            f.SaveChanges();
        }

        [Fact]
        public void FranchiseSettingsRoundTripThroughJson()
        {
            // The FRT string names the same catalog as fra_BancoDados above.
            Assert.Contains("Initial Catalog=DB_IDE_AllegroCentral_0141", Store.GetConnectionStringByCountry("FRT"));
            // An unknown country gives an empty string rather than null, and CountyExists is false
            // for it.
            Assert.Equal(("", false, true), (Store.GetConnectionStringByCountry("XX"), Store.CountyExists("XX"), Store.CountyExists("LUT")));
            // Each country has one code and the catalog of that code; no password nor trusted certificate is built in.
            var all = Store.AllCountriesCS.Concat(new FranquiaStoreJSON().AllCountriesCS).ToList();
            // Worked example: an entry with code 141 must name the catalog
            // DB_IDE_AllegroCentral_0141, because the format pads the code to four digits. The
            // first two characters of its key must equal its ISO country, and its code must equal
            // the code of the first entry with that ISO.
            foreach (var (key, f) in all)
            {
                // SqlConnectionStringBuilder throws on a malformed string, so every entry must
                // also parse.
                var b = new SqlConnectionStringBuilder(f.CS);
                Assert.Equal((key[..2], all.First(e => e.Value.IsoCountry == f.IsoCountry).Value.CodigoCountry, $"DB_IDE_AllegroCentral_{f.CodigoCountry:0000}", "", false),
                    (f.IsoCountry, f.CodigoCountry, b.InitialCatalog, b.Password, b.TrustServerCertificate));
            }

            var saved = new FranquiaStoreJSON();
            // Removing CH and adding ZZ makes the saved set differ from the built-in one, so a
            // load that only kept the defaults would fail the comparisons below.
            saved.AllCountriesCS.Remove("CH");
            saved.AllCountriesCS["ZZ"] = new FranquiaMem(1, "ZZ", 2, 3, 4, "Data Source=localhost;Initial Catalog=ZZ");
            var path = Path.GetTempFileName();
            saved.SaveToJson(path);
            var loaded = new FranquiaStoreJSON();
            loaded.LoadFromJSON(path);

            // Both sides are ordered by key because the dictionaries give no fixed enumeration
            // order. The static GetFromJson and the instance LoadFromJSON must both reproduce the
            // saved set.
            Assert.Equal(saved.AllCountriesCS.OrderBy(e => e.Key), FranquiaStoreJSON.GetFromJson(path).AllCountriesCS.OrderBy(e => e.Key));
            Assert.Equal(saved.AllCountriesCS.OrderBy(e => e.Key), loaded.AllCountriesCS.OrderBy(e => e.Key));
        }

        [Fact]
        public void TellsWhetherShopIsAllowedInBusinessCentral()
        {
            var svc = new BusinessCenDbService(Log<BaseDbService>(), Store, Defs, Cfg);
            Assert.True(svc.IsShopAllowedInBC("EXT1"));
            Assert.False(svc.IsShopAllowedInBC("NONE"));
            // Both false and null in loj_ManagesB2B_BC must count as not allowed, not only false.
            foreach (var manages in new bool?[] { false, null })
            {
                using (var f = Franchise())
                {
                    f.Lojas.Single().loj_ManagesB2B_BC = manages;
                    f.SaveChanges();
                }
                Assert.False(svc.IsShopAllowedInBC("EXT1"));
            }
        }

        [Fact]
        public void ValidatesBusinessCentralTransaction()
        {
            using (var f = Franchise())
            {
                // Article 50 has both a universal and an internal code. Article 70 has internal
                // code IC2 but no universal code, and the results show that it is not matched by
                // IC2.
                f.Pecas.AddRange(new Peca { pea_Codigo = 50, pea_CodigoUniversal = "99999999999", pea_CodigoInterno = "IC1", pea_Nome = "Shirt" }, new Peca { pea_Codigo = 70, pea_CodigoInterno = "IC2" });
                f.Servicos.Add(new Servico { svr_Codigo = 60, svr_CodigoUniversal = "99999999999", svr_CodigoInterno = "SC1" });
                f.SaveChanges();
            }
            var svc = new BusinessCenDbService(Log<BaseDbService>(), Store, Defs, Cfg);
            // Lines builds three lines. The first names known internal code IC1 with a new service
            // SC2. The second names IC2 with a description. The third names an unknown IC9 but
            // already carries ids 5 and 6.
            BCTransactionValidated Lines() => new() { service = [
                new() { itemCode = "IC1", serviceCode = "SC2" },
                new() { itemCode = "IC2", itemDescription = "Jacket", serviceCode = "SC2" },
                new() { itemCode = "IC9", IdArticle = 5, serviceCode = "SC1", IdService = 6 }] };
            var shop = new BCTransactionValidatorParams { lojCodigoExterno = "EXT1" };

            var tv = Lines();
            // The check runs twice on fresh line sets to show that the second run reuses the rows
            // the first run created.
            svc.CheckTransArtSrv(shop, tv);
            var again = Lines();
            svc.CheckTransArtSrv(shop, again);

            // IC1 resolves to article 50. The new article and service get 71 and 61, one above the
            // seeded 70 and 60. Lines whose ids are already set keep 5 and 6.
            Assert.Equal([(50, 61), (71, 61), (5, 6)], tv.service.Select(l => (l.IdArticle, l.IdService)));
            Assert.Equal(tv.service.Select(l => (l.IdArticle, l.IdService)), again.service.Select(l => (l.IdArticle, l.IdService)));
            using (var f = Franchise())
            {
                // New rows are named from the line's item description or service code, with "¨"
                // appended.
                Assert.Equal(("Jacket¨", "SC2¨"), (f.Pecas.Single(p => p.pea_Codigo == 71).pea_Nome, f.Servicos.Single(s => s.svr_Codigo == 61).svr_Nome));
                // The second run added no rows: three articles and two services exist, one more of
                // each than the seed.
                Assert.Equal((3, 2), (f.Pecas.Count(), f.Servicos.Count()));
            }
            var unknown = Lines();
            // For an unknown shop the call throws a message starting with "Error on
            // CheckTransArtSrv", and it leaves the given line list empty.
            Assert.StartsWith("Error on CheckTransArtSrv", Assert.Throws<Exception>(() => svc.CheckTransArtSrv(new() { lojCodigoExterno = "NONE" }, unknown)).Message);
            Assert.Empty(unknown.service);
        }

        [Fact]
        public void GivesDateOfMigration()
        {
            var svc = new ShopDbService(Defs, Cfg, Log<BaseDbService>(), Store);

            Assert.Equal(new DateTime(2025, 3, 1), svc.GetDateMigrationTo5netNext(3160));
            // A shop code with no row gives null rather than an exception.
            Assert.Null(svc.GetDateMigrationTo5netNext(999));
        }

        static UpdateDbService NewUpdate()
        {
            // The context is disposed as soon as Open returns, so only Open's effect on the update
            // database is kept. The connection string comes from ConnectionStrings:Update.
            Open(new DCI_Update5netContext(Cfg.GetSection("ConnectionStrings")["Update"]!)).Dispose();
            return new UpdateDbService(Log<BaseDbService>(), Store, new AuthStore(), new FactTokenService(), Defs, Cfg);
        }

        static Actualization NewActualization(int project) => new() { Active = true, Mandatory = true, Date = new DateTime(2026, 12, 1), IdOperator = 3, IdProject = project, AppVersion = "5.1", MainApp = "Pos.exe" };

        [Fact]
        public async Task PublishesApplicationUpdate()
        {
            var svc = NewUpdate();

            var a = await svc.CreateAtualizacao(NewActualization(9));
            await svc.InsUpdActFile(a, "Pos.exe", new DateTime(2026, 12, 1), 100, "5.1");
            // A file name that differs only in case updates the existing row: a single row keeps
            // the first spelling "Pos.exe" and takes the later date, size 200 and version 5.2.
            await svc.InsUpdActFile(a, "POS.EXE", new DateTime(2026, 12, 2), 200, "5.2");
            await svc.InsUpdProjFile(9, "lib.dll", new DateTime(2026, 12, 3), 300, "1.0");
            // The same case-insensitive update applies to files added through the project, and
            // those files are listed with the project's update below.
            await svc.InsUpdProjFile(9, "Lib.DLL", new DateTime(2026, 12, 4), 400, "1.1");

            var got = (await svc.GetAtualizacao(a.atu_Codigo))!;
            Assert.True(a.atu_Codigo > 0);
            // The flags are stored as the strings "1", not as booleans.
            Assert.Equal(("1", "1", 3, 9, "5.1", "Pos.exe"), (got.atu_Ativo, got.atu_Obrigatoria, got.atu_CodigoOperador, got.atu_CodigoProjeto, got.atu_AppVersion, got.atu_MainApp));
            Assert.Equal([("Pos.exe", new DateTime(2026, 12, 2), 200, "5.2"), ("lib.dll", new DateTime(2026, 12, 4), 400, "1.1")],
                got.Arquivos.OrderBy(f => f.aar_Codigo).Select(f => (f.aar_arquivo, f.aar_DataModificacao, f.aar_TamanhoArquivo!.Value, f.aar_Versao)));
        }

        [Fact]
        public async Task ReadsLastApplicationUpdate()
        {
            var svc = NewUpdate();
            var old = await svc.CreateAtualizacao(NewActualization(9));
            var last = await svc.CreateAtualizacao(NewActualization(9));
            var inactive = NewActualization(9);
            inactive.Active = false;
            // The inactive update is created last, so GetLastAtualizacao must skip it and return
            // the second active one.
            await svc.CreateAtualizacao(inactive);
            await svc.InsUpdActFile(old, "old.dll", DateTime.Today, 1, null);
            await svc.InsUpdActFile(last, "a.dll", DateTime.Today, 1, null);
            await svc.InsUpdActFile(last, "b.dll", DateTime.Today, 2, "2.0");

            var got = (await svc.GetLastAtualizacao(9))!;

            Assert.Equal(last.atu_Codigo, got.atu_Codigo);
            Assert.Equal(["a.dll", "b.dll"], got.Arquivos.Select(f => f.aar_arquivo).Order());
            Assert.Null(await svc.GetLastAtualizacao(8));
            // Passing false leaves Arquivos empty even though the update has files.
            Assert.Empty((await svc.GetAtualizacao(last.atu_Codigo, false))!.Arquivos);
            var act = got.GetActualization();
            Assert.Equal((last.atu_Codigo, true, true, 9, "5.1"), (act.ID, act.Active, act.Mandatory, act.IdProject, act.AppVersion));
            // A null version becomes an empty string in the Actualization model.
            Assert.Equal([("a.dll", 1, ""), ("b.dll", 2, "2.0")], act.Files.OrderBy(f => f.FileName).Select(f => (f.FileName, f.FileSize, f.Version)));
        }

        [Fact]
        public async Task GivesUpdateSettingsOfShop()
        {
            using (var f = Franchise())
            {
                // The field name is stored in lowercase and still fills HoraAutalizacaoInicial01
                // in the result.
                f.Customizacaos.AddRange(new Customizacao { cst_Campo = "horaautalizacaoinicial01", cst_Conteudo = "06:00" }, new Customizacao { cst_Campo = "AtualizacaoAutomatica", cst_Conteudo = "1" });
                // Only the 3160 row counts: its release flag is false, while shop 3161's true row
                // does not change the result.
                f.Release_Shop_Versions.AddRange(new Release_Shop_Version { rsv_IDShop = 3160, rsv_Release = false }, new Release_Shop_Version { rsv_IDShop = 3161, rsv_Release = true });
                f.SaveChanges();
            }
            var svc = NewUpdate();

            var d = await svc.GetUpdateDetailsAsync(3160);

            // A customization field that was never written, here the end hour, comes back as null.
            Assert.Equal(("06:00", "1", null, false), (d.HoraAutalizacaoInicial01, d.AtualizacaoAutomatica, d.HoraAutalizacaoFinal01, d.IsShopReleased));
            using (var f = Franchise())
            {
                // With one false and one true row for shop 3160, the shop now counts as released.
                f.Release_Shop_Versions.Add(new Release_Shop_Version { rsv_IDShop = 3160, rsv_Release = true });
                f.SaveChanges();
            }
            Assert.True((await svc.GetUpdateDetailsAsync(3160)).IsShopReleased);
            Assert.Null(await svc.GetUpdateDetailsAsync(999));
        }
    }
}
