/*
 * Checks shops and fills in missing catalogue data in each franchise's own database. Both public
 * methods find the shop's unit in the Maestro database by its universal code, then find the unit's
 * franchise. They decrypt that franchise's stored connection string and set TrustServerCertificate
 * on it before opening the AllegroCentral context. IsShopAllowedInBC reads the shop's B2B flag.
 * CheckTransArtSrv gives each transaction line an article id and a service id, creating any
 * missing rows and saving them all at once. csM is read once at construction and is shared by
 * every call.
 */
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.BusinessCentral;
using _5net8.Utils;
using ApiFactory2net8.Services.Models.Config;
using ApiFactory2net8.Services.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using System.Security.Cryptography;
using _5net.DB.Models.Cen.Maestro;
 

namespace ApiFactory2net8.Services.SrvDb
{
    public class BusinessCenDbService : BaseDbService
    {
        /// <summary>
        /// Maestro connection string, looked up by the name held in MyDefs.UsedCSMaestro.
        /// </summary>
        readonly string csM;
        readonly ILogger<BaseDbService> logger;
        readonly IFranquiaStore franquiaStore;
        readonly IOptions<MyDefs> mydefs;

        public BusinessCenDbService(ILogger<BaseDbService> logger, IFranquiaStore franquiaStore, IOptions<MyDefs> mydefs, IConfiguration cfg) : base(logger, franquiaStore)
        {
            this.logger = logger;
            this.franquiaStore = franquiaStore;
            this.mydefs = mydefs;
            csM = cfg.GetConnectionString(mydefs.Value.UsedCSMaestro);
        }
        
        /// <summary>
        /// Returns true only when the unit exists, a shop with the same external code exists in the
        /// franchise database, and that shop's loj_ManagesB2B_BC is true. Any other case returns
        /// false. Errors are logged and thrown again.
        /// </summary>
        public bool IsShopAllowedInBC(string ExternalID)
        {
            logger.LogInformation("IsShopAllowedInBC");
            try
            {
                using (var db = GetDB_IDE_MaestroContext(csM))
                {
                    var encryption = new Encryption();
                    // The same ExternalID is matched to uni_CodigoUniversal here and to
                    // loj_CodigoExterno in the franchise database.
                    var uni = db.Unidades.FirstOrDefault(f => f.uni_CodigoUniversal == ExternalID);
                    if(uni==null) return false;
                    var franq = db.Franquia.FirstOrDefault(f => f.fra_Codigo == uni.uni_CodigoFranquia);
                    string connectionString = encryption.Decrypt(franq.fra_ConexaoAllegroNet);
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                    builder.TrustServerCertificate = true;
                    string connectionStringTrust = builder.ConnectionString;                    
                    using (var db2 = GetDB_IDE_AllegroCentralContext(connectionStringTrust))
                    {
                        var loja = db2.Lojas.FirstOrDefault(f => f.loj_CodigoExterno == ExternalID);
                        if(loja != null)
                        {
                            // A null flag counts as not allowed.
                            return loja.loj_ManagesB2B_BC.HasValue && loja.loj_ManagesB2B_BC.Value;
                        }
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error on IsShopAllowedInBC");
                throw ex;
            }
        }

        /// <summary>
        /// Changes the lines of transVal.service in place, giving each line with a zero IdArticle
        /// or IdService an existing or newly created row. On any error the lines are cleared, the
        /// messages of the whole exception chain are logged with the serialized params, and a new
        /// exception with that text is thrown.
        /// </summary>
        public void CheckTransArtSrv(BCTransactionValidatorParams param, BCTransactionValidated transVal)
        {
            // Used as svr_PctImposto on every service this method creates.
            int defaultTax = 20;
            logger.LogInformation("CheckTransArtSrv\r\n" + param.Serialize());
            List<Peca> pecasAdd = [];
            List<Servico> servicoAdd = [];
            try
            {
                using (var db = GetDB_IDE_MaestroContext(csM))
                {
                    var encryption = new Encryption();
                    var uni = db.Unidades.FirstOrDefault(f => f.uni_CodigoUniversal == param.lojCodigoExterno);
                    if (uni == null) throw new Exception("Shop not found : " + param.lojCodigoExterno);
                    var franq = db.Franquia.FirstOrDefault(f => f.fra_Codigo == uni.uni_CodigoFranquia);
                    string connectionString = encryption.Decrypt(franq.fra_ConexaoAllegroNet);
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                    builder.TrustServerCertificate = true;
                    string connectionStringTrust = builder.ConnectionString;
                    using (var dbAll = GetDB_IDE_AllegroCentralContext(connectionStringTrust))
                    {
                        var itemInternal = transVal.service.Select(f=>f.itemCode).Distinct().ToList();
                        // Loads only rows with this universal code, the same code given to the
                        // rows created below, so earlier-created articles are found again by
                        // internal code.
                        var pecasTmp = dbAll.Pecas.Where(f=>f.pea_CodigoUniversal == "99999999999").ToList();
                        // New ids continue from the highest pea_Codigo. For example, a maximum of
                        // 41 gives 42, 43 and so on to the articles created in this call, and an
                        // empty table starts at 1.
                        var pecaMax = dbAll.Pecas.OrderByDescending(f => f.pea_Codigo).Take(1).FirstOrDefault();
                        int newId = 1;
                        if (pecaMax != null) newId = pecaMax.pea_Codigo + 1;
                        var serviceInternal = transVal.service.Select(f => f.serviceCode).Distinct().ToList();
                        var servicoTmp = dbAll.Servicos.Where(f => f.svr_CodigoUniversal == "99999999999").ToList();
                        var servicoMax = dbAll.Servicos.OrderByDescending(f => f.svr_Codigo).Take(1).FirstOrDefault();
                        int servicoNewId = 1;
                        if (servicoMax != null) servicoNewId = servicoMax.svr_Codigo + 1;
                        // Suffix added to every created name, and extended with a number when the
                        // name is already taken.
                        var adds = "¨";
                        int count = 0;
                        foreach (var f in transVal.service)
                        {
                            // Falls back to the code so that a created name is never blank.
                            if (string.IsNullOrWhiteSpace(f.itemDescription)) f.itemDescription = f.itemCode; //error descropton mandatory
                            if (string.IsNullOrWhiteSpace(f.serviceDescription)) f.serviceDescription = f.serviceCode; //error descropton mandatory
                            if (f.IdArticle == 0) {
                                //Search in BD
                                var peca = pecasTmp.FirstOrDefault(p => p.pea_CodigoInterno == f.itemCode);
                                // Checking pecasAdd as well makes several lines with the same
                                // itemCode in one call share one new article.
                                if (peca == null) peca = pecasAdd.FirstOrDefault(p => p.pea_CodigoInterno == f.itemCode);
                                adds = "¨";
                                if (peca == null)
                                {
                                    // Counts rows with the name description+"¨" that belong to
                                    // another internal code. If "Shirt¨" is used by two such rows,
                                    // the suffix becomes "¨3" and the new name is "Shirt¨3". Only
                                    // that exact name is counted, not names that already carry a
                                    // number.
                                    count = dbAll.Pecas.Count( w => w.pea_Nome == f.itemDescription+adds && w.pea_CodigoInterno != f.itemCode);
                                    if(count > 0) adds += (count+1).ToString();
                                    peca = pecasAdd.FirstOrDefault(p => p.pea_CodigoInterno == f.itemCode);
                                    if (peca == null)
                                    {
                                        peca = new Peca()
                                        {
                                            pea_CodigoEmpresaLoja = franq.fra_CodigoEmpresa,
                                            pea_Codigo = newId++,
                                            pea_Nome = f.itemDescription + adds,
                                            pea_CodigoInterno = f.itemCode,
                                            pea_CodigoFamilia = 100,
                                            pea_PctOcupacaoCabideiro = 33,
                                            pea_CodigoUniversal = "99999999999",
                                            pea_Imagem = "(SEM IMAGEM)",
                                            pea_TipoMedida = "U",
                                            pea_PermitePecaSemMedidaExata = "0",
                                            pea_CodigoProdutoVinculado = 0
                                        };
                                        pecasAdd.Add(peca);
                                    }
                                }
                                // The line takes the id and the stored name of the matched or new
                                // article, so its description may gain the suffix.
                                f.IdArticle = peca.pea_Codigo;
                                f.itemDescription = peca.pea_Nome;
                            }
                            if (f.IdService == 0)
                            {
                                adds = "¨";
                                // Services follow the same rules as articles: reuse by internal
                                // code, share within the call, and add a numbered suffix when the
                                // name is taken.
                                var servico = servicoTmp.FirstOrDefault(s => s.svr_CodigoInterno == f.serviceCode);
                                if (servico == null) servico = servicoAdd.FirstOrDefault(s => s.svr_CodigoInterno == f.serviceCode);
                                if (servico == null) {
                                    count = dbAll.Servicos.Count( w => w.svr_Nome == f.serviceDescription+adds && w.svr_CodigoInterno != f.serviceCode);
                                    if (count > 0) adds += (count+1).ToString();
                                    if (servico == null)
                                    {
                                        // New services get the default tax, group 1 and the
                                        // tax-included flag "1".
                                        servico = new Servico()
                                        {
                                            svr_CodigoEmpresaLoja = franq.fra_CodigoEmpresa,
                                            svr_Codigo = servicoNewId++,
                                            svr_Nome = f.serviceDescription+adds,
                                            svr_CodigoInterno = f.serviceCode,
                                            svr_CodigoUniversal = "99999999999",
                                            svr_CodigoGrupo = 1,
                                            svr_PctImposto = defaultTax,
                                            svr_ImpostoInclusoPreco = "1",

                                        };
                                        servicoAdd.Add(servico);
                                    }
                                }
                                f.IdService = servico.svr_Codigo;
                                f.serviceDescription = servico.svr_Nome;
                            }
                        }
                        // The new rows are written in one SaveChanges after every line is
                        // resolved, so an exception in the loop leaves nothing saved.
                        dbAll.Pecas.AddRange(pecasAdd);
                        dbAll.Servicos.AddRange(servicoAdd);
                        if(pecasAdd.Count > 0 || servicoAdd.Count > 0) dbAll.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers see an empty line list after a failure.
                transVal.service.Clear();
                Exception tempEx = ex;
                System.Text.StringBuilder sbEx = new System.Text.StringBuilder();
                // Collects the message of each inner exception, one per line.
                while (tempEx != null)
                {
                    sbEx.AppendLine(tempEx.Message);
                    tempEx = tempEx.InnerException;
                }
                string errLog = "Error on CheckTransArtSrv \r\n" + param.Serialize() + "\r\n" + sbEx.ToString();
                logger.LogError(ex, errLog);
                throw new Exception(errLog);
            }
        }
    }
}
