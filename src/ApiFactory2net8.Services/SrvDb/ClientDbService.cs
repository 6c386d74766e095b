/*
 * Reads the B2B clients from the AllegroCentral database of the token's country and maps each one
 * to a PFB2BClient.
 */
using _5net8.ApiCalls.Models.Base;
using _5net8.ApiCalls.Models.PressingFlow;
using ApiFactory2net8.Services.Stores;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace ApiFactory2net8.Services.SrvDb
{
    public class ClientDbService : BaseDbService
    {
        public ClientDbService(ILogger<BaseDbService> logger, IFranquiaStore franquiaStore) : base(logger, franquiaStore)
        {

        }

        /// <summary>
        /// When OnlyPressingFlow is false every client is returned. When it is true, only clients
        /// with bcl_Concierge set are returned.
        /// </summary>
        public List<PFB2BClient> GetB2BClients(TokenDetails td, bool OnlyPressingFlow)
        {
            List<PFB2BClient> resp = new List<PFB2BClient>();
            // The token's country selects which franchise connection string is used.
            var fra = franquias.AllCountriesCS[td.Country];
            string cs = fra.CS;
            using (var dbIde = GetDB_IDE_AllegroCentralContext(cs))
            {
                try
                {
                    var lstC = dbIde.B2BClientes.Where(c => !OnlyPressingFlow || c.bcl_Concierge).Select(c => new PFB2BClient()
                        {
                            Codigo = c.bcl_Codigo,
                            CodigoPriceList = c.bcl_CodigoTabelaPrecoServico,
                            CardBarCode = c.bcl_CodigoBarras ?? "",
                            Name = (c.bcl_Nome + " " + c.bcl_PrimeiroNome ?? "").Trim()
                        }).ToList();
                    resp.AddRange(lstC);
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
            return resp;
        }

    }
}
