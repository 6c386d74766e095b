/*
 * Stores and reads orders in a per-country database. It turns orders received from PressingFlow
 * and Osiris into Order rows, projects ticketed orders back into PFOrder and Osiris payloads, and
 * marks orders delivered. Each public entry point looks up the caller's country in the inherited
 * franquias store to get a FranquiaMem, then opens a new DB_IDE_AllegroCentralContext on that
 * entry's connection string and disposes it before returning. Export tracking works as a loop:
 * GetOrdersToSendToPFAsync picks orders whose state has moved past the last exported state, and
 * UpdateSendDateToAPIAsync records the newly exported state.
 */
using _5net.DB.Models.Cen;
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net.DB.Models.Cen.DbPais;
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.Base;
using _5net8.ApiCalls.Models.Osiris;
using _5net8.ApiCalls.Models.PressingFlow;
using ApiFactory2net8.Services.Models.Web;
using ApiFactory2net8.Services.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Z.EntityFramework.Extensions;

namespace ApiFactory2net8.Services.SrvDb
{
    public class OrderDbService : BaseDbService
    {
        /// <summary>
        /// Holds no state of its own; the logger and franchise store go to BaseDbService, which
        /// supplies the franquias and log members used below.
        /// </summary>
        public OrderDbService(Microsoft.Extensions.Logging.ILogger<BaseDbService> logger, IFranquiaStore franquiaStore) : base(logger, franquiaStore)
        { }

        /// <summary>
        /// Returns the work queue for production shop CL, oldest first. It includes only orders in
        /// state 1 whose source is not 0 and that have no ticket number yet, and it loads details,
        /// detail services and covers.
        /// </summary>
        public List<Order> GetOrdersProxy(string CountryISO, int CL)
        {
            FranquiaMem f = franquias.AllCountriesCS[CountryISO];
            string cs = f.CS;
            using DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs);
            // Orders with no production shop are included alongside those for CL, so an order
            // saved by SaveOrderFromPressFlow (which leaves the shop null) shows up for every shop
            // of the country.
            List<Order> ret = ctx.Orders.Include(o => o.OrdersDetails!).
                ThenInclude(f => f.OrdersDetailsServices).
                Include(f => f.Orders_Covers).
                Where(o => o.ord_StateOrderID == 1 && (o.ord_ShopCodeProduction == CL || o.ord_ShopCodeProduction == null) &&
                            o.ord_OrderSourceID != 0 && o.ord_NumTicket == null).OrderBy(o => o.ord_DateOrder).ToList();

            return ret;
        }

        /// <summary>
        /// Produces a plain-text report with one line per order: order date, external id, ticket
        /// series and ticket number, separated by spaces. It covers orders of the given source that
        /// already have a ticket and belong to the country's own shop (CodigoLoja). If no order
        /// matches, the result is an empty string.
        /// </summary>
        public string GetLastOrdersWithTickets(string sCountry, int ordSource, int nbrOfOrdToRetrieve)
        {
            StringBuilder sb = new StringBuilder();

            FranquiaMem franq = franquias.AllCountriesCS[sCountry];
            string cs = franq.CS;
            using DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs);
            // Sorting newest first before Take keeps the most recent nbrOfOrdToRetrieve orders;
            // for example, 10 returns the ten latest ticketed orders.
            List<Order> lOrderDate = ctx.Orders.Where(f => f.ord_ShopCodeProduction == franq.CodigoLoja &&
                                    f.ord_OrderSourceID == ordSource && f.ord_NumTicket != null).
                                    OrderByDescending(f => f.ord_DateOrder).Take(nbrOfOrdToRetrieve).ToList();

            foreach (Order ord in lOrderDate)
            {
                sb.AppendLine($"{ord.ord_DateOrder}    {ord.ord_IDExternal}      {ord.ord_NumSerieTicket}      {ord.ord_NumTicket}");
            }
            var ret = sb.ToString();
            return ret;
        }
        /// <summary>
        /// Looks up the order by external id and source, skipping rows whose state is null. It
        /// throws if no order matches and otherwise hands the order to GetPFOrderFromOrder, which
        /// throws TicketNotFoundException when the order has no ticket.
        /// </summary>
        public async Task<PFOrder> GetPfTicketOrder(TokenDetails td, int IdExternal, ESourceOrder OrderSource)
        {

            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            string cs = f.CS;

            log.LogInformation("[{name}] from [{Country}] with role [{role}] called Get PF order  ",
                                td.Name, td.Country, td.Role);

            PFOrder pfo;

            using (DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs))
            {
                // Ticket and TicketPecas appear twice because services and defect observations are
                // two separate branches under each item, and each branch needs its own Include
                // chain.
                Order? ord = await ctx.Orders.Include(f => f.Ticket).ThenInclude(f => f.TicketPecas).ThenInclude(f => f.TicketPecaServicos).
                    Include(f => f.Ticket).ThenInclude(f => f.TicketPecas).ThenInclude(f => f.TicketPecaObservacaoDefeitos).
                    FirstOrDefaultAsync(f => f.ord_IDExternal == IdExternal && f.ord_StateOrderID != null && f.ord_OrderSourceID == (int)OrderSource);
                if (ord == null) throw new Exception($"Invalid orderid [{IdExternal}]. The order does not exists");

                pfo = GetPFOrderFromOrder(ord);

            }
            return pfo;
        }

        /// <summary>
        /// Builds a PFOrder from an order whose Ticket graph is already loaded, taking items,
        /// services and defect codes from the ticket rather than from OrdersDetails. It uses .Value
        /// on external id, B2B customer, price list and source, so a null in any of these throws
        /// InvalidOperationException. The stored contact and customer name are split back into
        /// separate fields with SplitEmailName and GetSplitName.
        /// </summary>
        static PFOrder GetPFOrderFromOrder(Order ord)
        {
            PFOrder? ret = null;
            // The else branch throws, so this method never returns null even though ret is
            // declared nullable.
            if (ord.Ticket != null)
            {
                ret = new PFOrder
                {
                    ID_OrderPeressingFlow = ord.ord_IDExternal!.Value,
                    ID_Shop = ord.Ticket!.tck_CodigoLoja,
                    ID_Client5asec = ord.ord_IDCustomerB2B!.Value,
                    Email = SplitEmailName(ord.ord_DeliveryContact!, true),
                    Phone = SplitEmailName(ord.ord_DeliveryContact!, false),
                    FirstName = GetSplitName(ord.ord_customerName!, true),
                    LastName = GetSplitName(ord.ord_customerName!, false),
                    ID_PriceList = ord.ord_IDPriceListService!.Value,
                    ID_Status = ord.ord_StateOrderID,     //this is the last proc state
                    ID_Source = ord.ord_OrderSourceID!.Value,
                    OrderNotes = ord.ord_Comment,
                    FactoryClientCards = ord.ord_BareCode ?? "",
                    LogisticRoute = ord.ord_Route,
                    Details = new List<PFOrderDetail>()
                };
                // Each ticket item becomes one PFOrderDetail, in the order the loaded collection
                // yields them.
                foreach (TicketPeca tp in ord.Ticket.TicketPecas)
                {
                    PFOrderDetail det = new PFOrderDetail
                    {
                        ItemNr = tp.tkp_NumeroItem,
                        BlockingReserve = tp.tkp_ReserveBloquante,
                        FreeReserve = tp.tkp_Comment,
                        ID_Article = tp.tkp_CodigoPeca,
                        Status = tp.tkp_Status,
                        Qty = (int)tp.tkp_Quantidade!.GetValueOrDefault()
                    };
                    foreach (TicketPecaServico srv in tp.TicketPecaServicos)
                    {
                        PFOrderDetailService serv = new PFOrderDetailService
                        {
                            ID_Service = srv.tps_CodigoServico,
                            UM = srv.tps_TipoMedida,
                            Measure1 = (decimal)srv.tps_Medida1.GetValueOrDefault(),
                            Measure2 = (decimal)srv.tps_Medida2.GetValueOrDefault(),
                            Price = srv.tps_PrecoUnitario
                        };
                        // For measure type "K", a pricing volume, when present, replaces Measure1.
                        // For example, tps_Medida1 3 with a volume of 4.5 gives Measure1 4.5.
                        if (srv.tps_TipoMedida == "K" && srv.tps_VolumeQuiloPorPrecificacao.HasValue) serv.Measure1 = (decimal)srv.tps_VolumeQuiloPorPrecificacao.Value;
                        det.Services.Add(serv);
                    }
                    // Defect observation codes are sent as the item's Reserves list.
                    foreach (TicketPecaObservacaoDefeito r in tp.TicketPecaObservacaoDefeitos)
                    {
                        det.Reserves.Add(r.tpo_CodigoObservacaoDefeito);
                    }
                    ret.Details.Add(det);
                }
            }
            else
                throw new TicketNotFoundException($"Oder with id {ord.ord_ID}. IdExt:{ord.ord_IDExternal} source: {ord.ord_OrderSourceID} does not have a ticket");

            return ret;
        }
        public static string SplitEmailName(string emtel, bool getEmail)
        {
            string ret = "";
            string tmp = (emtel == null ? string.Empty : emtel.Trim());
            if (!string.IsNullOrWhiteSpace(tmp))
            {
                var patt = @"[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,6}";
                Regex reg = new Regex(patt);
                string email = "";
                string phone = "";
                if (reg.IsMatch(tmp))
                {
                    email = reg.Match(tmp).Value;
                    // Replace removes every occurrence of the matched email, not only the first
                    // one.
                    phone = tmp.Replace(email, "").Trim();
                    if (getEmail) ret = email; else ret = phone;
                }
                else
                {
                    if (getEmail) ret = ""; else ret = tmp;
                }
            }

            return ret;
        }
        /// <summary>
        /// Splits at the first space. "Ana Maria Silva" gives first name "Ana" and last name "Maria
        /// Silva". A single word is returned as the first name with an empty last name, and null or
        /// blank input gives "". Because SaveOrderFromPressFlow joins FirstName and LastName with a
        /// space, a first name that contains a space comes back split differently: "Ana Maria" plus
        /// "Silva" is returned as "Ana" and "Maria Silva".
        /// </summary>
        public static string GetSplitName(string Name, bool getFirstName)
        {
            string ret = "";
            if (!string.IsNullOrWhiteSpace(Name))
            {
                string tmp = Name.Trim();
                int pos = tmp.IndexOf(" ");

                if (pos > -1)
                {
                    if (getFirstName) ret = tmp.Substring(0, pos); else ret = tmp.Substring(pos + 1, tmp.Length - pos - 1).Trim();
                }
                else
                if (getFirstName) ret = tmp;
            }
            return ret;
        }
        /// <summary>
        /// Returns summary rows for Franchising-source orders that have an external id, a state and
        /// a date. When NrCommande is set, only that external id is matched and the date and count
        /// filters are ignored.
        /// </summary>
        public List<SearchOrderPfRet> SearchOrdersToSendToPFAsync(TokenDetails td, SearchOrdersFields sof, ESourceOrder esrco = ESourceOrder.Franchising)
        {
            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            log.LogInformation("[{name}] from [{Country}] with role [{role}] called SearchOrdersToSendToPFAsync  ",
                                td.Name, td.Country, td.Role);
            string cs = f.CS;

            List<SearchOrderPfRet> ret = new List<SearchOrderPfRet>();
            using (DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs))
            {
                var mt = ctx.Orders.Include(f => f.Loja).Where(f => f.ord_IDExternal != null);
                mt = mt.Where(f => f.ord_IDExternal != null && f.ord_StateOrderID != null && f.ord_DateOrder != null && f.ord_OrderSourceID == (int)ESourceOrder.Franchising);

                if (sof.NrCommande.HasValue)
                {
                    mt = mt.Where(f => f.ord_IDExternal == sof.NrCommande.Value);
                }
                else
                {
                    // Ordering by ord_ID descending before Take means Count keeps the highest ids
                    // inside the date range; for example, Count 50 returns the 50 newest matching
                    // rows. A Count of zero or less applies no limit.
                    mt = mt.OrderByDescending(f => f.ord_ID);
                    // Only the date part of ord_DateOrder is compared. If EndDate is at midnight,
                    // an order at any time on that day still passes.
                    if (sof.StartDate.HasValue) mt = mt.Where(f => f.ord_DateOrder!.Value.Date >= sof.StartDate.Value);
                    if (sof.EndDate.HasValue) mt = mt.Where(f => f.ord_DateOrder!.Value.Date <= sof.EndDate.Value);
                    if (sof.Count.HasValue && sof.Count.Value > 0) mt = mt.Take(sof.Count.Value);
                }

                // The casts to int and DateTime rely on the null checks applied to the query
                // earlier.
                var q = mt.Select(q => new SearchOrderPfRet
                {
                    Id5net = q.ord_ID,
                    IdExt = (int)q.ord_IDExternal,
                    DateCreation = (DateTime)q.ord_DateOrder!,
                    DateUpdate = q.ord_DateUpdate,
                    IdStatus = (int)q.ord_StateOrderID!,
                    IdStatusTicketExported = q.ord_IdStatTicketExportedToAPIServ,
                    DateExportTicketToAPIServ = q.ord_DateExportTicketToAPIServ,
                });

                // Logs a query failure and rethrows it with `throw;`, which keeps the original
                // exception and stack.
                try
                {
                    ret.AddRange(q.ToList());
                }
                catch (Exception ex)
                {
                    log.LogError(ex, ex.Message);
                    throw;
                }
            }
            return ret;
        }

        /// <summary>
        /// Resolves the caller's country to a connection string and delegates. It selects
        /// Confirmada-or-later Franchising orders unless other values are passed.
        /// </summary>
        public async Task<List<PFOrder>> GetOrdersToSendToPFAsync(TokenDetails td, DateTime StartDate, EStateOrder esto = EStateOrder.Confirmada, ESourceOrder esrco = ESourceOrder.Franchising)
        {
            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            log.LogInformation("[{name}] from [{Country}] with role [{role}] called Get PF order  ",
                                td.Name, td.Country, td.Role);
            string cs = f.CS;

            return await this.GetOrdersToSendToPFAsync(cs, StartDate, esto, esrco);
        }
        /// <summary>
        /// Selects orders whose state is at or above esto (compared as numbers), whose source
        /// matches, and whose date falls strictly after StartDate's day. The order must also have
        /// never been exported, or its current state must be greater than the last exported state.
        /// For example, an order exported at state 3 and now at state 5 is returned again, while
        /// one still at state 3 is skipped.
        /// </summary>
        public async Task<List<PFOrder>> GetOrdersToSendToPFAsync(string cs, DateTime StartDate,
            EStateOrder esto = EStateOrder.Confirmada, ESourceOrder esrco = ESourceOrder.Franchising)
        {
            List<PFOrder> ret = new List<PFOrder>();
            using (DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs))
            {

                var qlstOrd = ctx.Orders.Include(f => f.Ticket).ThenInclude(f => f.TicketPecas).ThenInclude(f => f.TicketPecaServicos).
                    Include(f => f.Ticket).ThenInclude(f => f.TicketPecas).ThenInclude(f => f.TicketPecaObservacaoDefeitos)
                    .Where(f => f.ord_StateOrderID >= (int)esto && f.ord_OrderSourceID == (int)esrco &&
                    f.ord_DateOrder!.HasValue && f.ord_DateOrder.Value.Date > StartDate.Date && (
                    f.ord_IdStatTicketExportedToAPIServ == null ||
                    f.ord_StateOrderID > f.ord_IdStatTicketExportedToAPIServ));

                List < Order > lstOrd = await qlstOrd.ToListAsync();
                
                // Every order must have a ticket. One without a ticket makes GetPFOrderFromOrder
                // throw, and the exception ends the call, so no partial list is returned.
                foreach (Order item in lstOrd)
                {
                    try
                    {
                        PFOrder pfo = GetPFOrderFromOrder(item);
                        ret.Add(pfo);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            return ret;
        }

        public PFOrder GroupOrdersDetails(PFOrder pfo)
        {
            PFOrder ret = new PFOrder();
            int i = 0;
            while (i < pfo.Details.Count)
            {
                i++;
            }


            return ret;
        }


        /// <summary>
        /// Resolves the caller's country to a connection string and delegates to the overload
        /// below.
        /// </summary>
        public async Task UpdateSendDateToAPIAsync(TokenDetails td, int idExternal, ESourceOrder eso, EStateOrder est)
        {

            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            string cs = f.CS;

            await UpdateSendDateToAPIAsync(cs, idExternal, eso, est);
        }
        /// <summary>
        /// Marks an order as exported. It stores the local current time and est as the exported
        /// state, and GetOrdersToSendToPFAsync compares against that state later. It throws if no
        /// order matches the external id and source.
        /// </summary>
        public async Task UpdateSendDateToAPIAsync(string cs, int idExternal, ESourceOrder eso, EStateOrder est)
        {
            using (DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs))
            {
                var ord = ctx.Orders.FirstOrDefault(f => f.ord_IDExternal == idExternal && f.ord_OrderSourceID == (int)eso);
                if (ord == null) throw new Exception($"Invalid orderid [{idExternal}]. The order does not exists");
                ord.ord_DateExportTicketToAPIServ = DateTime.Now;
                ord.ord_IdStatTicketExportedToAPIServ = (int)est;
                await ctx.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Reports whether any order with this external id and source exists in the caller's
        /// country database.
        /// </summary>
        public bool OrderExists(TokenDetails td, int idExternal, ESourceOrder eso)
        {

            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            string cs = f.CS;

            using (DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs))
            {
                var ord = ctx.Orders.FirstOrDefault(f => f.ord_IDExternal == idExternal && f.ord_OrderSourceID == (int)eso);
                return ord != null;
            }
        }

        /// <summary>
        /// Deletes an order together with its covers, detail services and details in a single
        /// SaveChanges call. The children are loaded through Include so they can be marked for
        /// removal along with the order. Any Ticket rows are left untouched. A missing order is
        /// ignored without error.
        /// </summary>
        public void DeleteOrder(TokenDetails td, int id, ESourceOrder eso)
        {

            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            string cs = f.CS;

            using (DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs))
            {
                var ord = ctx.Orders.Include(f => f.Orders_Covers).Include(f => f.OrdersDetails!).
                        ThenInclude(f => f.OrdersDetailsServices).FirstOrDefault(f => f.ord_IDExternal == id && f.ord_OrderSourceID == (int)eso);
                if (ord != null)
                {
                    ctx.Orders_Covers.RemoveRange(ord.Orders_Covers);
                    ctx.OrdersDetailsServices.RemoveRange(ord.OrdersDetails!.SelectMany(f => f.OrdersDetailsServices));
                    ctx.OrdersDetails.RemoveRange(ord.OrdersDetails!);
                    ctx.Orders.Remove(ord);
                    ctx.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Creates a Franchising order from a PressingFlow payload. Steps: validate token, country
        /// and id; reject duplicates; build the order with details, services and covers; insert the
        /// whole graph with one SaveChanges call. The full payload is logged before anything is
        /// written.
        /// </summary>
        public async Task SaveOrderFromPressFlow(TokenDetails td, PFOrder pfo)
        {

            // Runs before the country lookup, so a null token or an unknown country fails with a
            // logged message instead of failing at the indexer.
            CheckOrderForOsiris(td, pfo.ID_OrderPeressingFlow);
            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            string cs = f.CS;

            using DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs);

            log.LogInformation("[{name}] from [{Country}] with role [{role}] called SaveOrderFromPressFlow ",
                                td.Name, td.Country, td.Role);

            log.LogInformation(pfo.Serialize());

            // The duplicate check also requires order type 12, so an existing row with the same
            // external id and source but another type does not block the insert.
            var ordexists = await ctx.Orders.AnyAsync(f => f.ord_IDExternal == pfo.ID_OrderPeressingFlow && f.ord_OrderTypeID == 12 && f.ord_OrderSourceID == (int)ESourceOrder.Franchising);
            if (ordexists) throw new Exception($"Invalid orderid [{pfo.ID_OrderPeressingFlow}]. The order already exists");

            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(pfo.OrderNotes)) sb.AppendLine(pfo.OrderNotes);
            string Comment = sb.ToString();
            // The joined strings are stored as single fields and split again by GetSplitName and
            // SplitEmailName in GetPFOrderFromOrder. With FirstName "Ana" and an empty LastName,
            // the stored name is "Ana".
            string CustomerName = (pfo.FirstName + " " + pfo.LastName).Trim();
            string DeliveryContact = (pfo.Email + " " + pfo.Phone).Trim();
            string DeliveryAddress = pfo.Address ?? "";

            // The order starts in state 1 with no production shop and no ticket, which is the
            // shape GetOrdersProxy picks up.
            Order ord = new Order()
            {
                ord_IDExternal = pfo.ID_OrderPeressingFlow,
                ord_ShopCodeProduction = null,
                ord_DateOrder = DateTime.Now,
                ord_StateOrderID = 1,
                ord_Comment = Comment,
                ord_IDCountryShop = f.CodigoCountry,
                ord_IDCustomerB2B = pfo.ID_Client5asec,
                ord_customerName = CustomerName,
                ord_DeliveryContact = DeliveryContact,
                ord_DeliveryAddress = DeliveryAddress,
                ord_IDPriceListService = pfo.ID_PriceList,
                ord_Route = pfo.LogisticRoute,
                ord_customerType = 12,
                ord_OrderTypeID = 12,
                ord_OrderSourceID = (int)ESourceOrder.Franchising,
                Ticket = null
            };
            foreach (PFOrderDetail art in pfo.Details)
            {
                // Detail total price is stored as 0; only the services carry the payload prices.
                OrdersDetail od = new OrdersDetail
                {
                    ordt_CodigoPeca = art.ID_Article,
                    ordt_Quantity = art.Qty,
                    ordt_TotalPrice = 0
                };
                // Children are added through navigation collections, so EF inserts them with the
                // order and fills in their keys. Each service also sets OrderDetail explicitly.
                ord.OrdersDetails.Add(od);
                //Add Services
                foreach (PFOrderDetailService srv in art.Services)
                {
                    OrdersDetailsService ods = new OrdersDetailsService
                    {
                        OrderDetail = od,
                        ods_CodigoServico = srv.ID_Service,
                        ods_Price = srv.Price
                    };
                    od.OrdersDetailsServices.Add(ods);
                }
            }
            //Covers
            foreach (string c in pfo.Covers)
            {
                Orders_Cover oc = new Orders_Cover
                {
                    ocv_BarCode = c
                };
                ord.Orders_Covers.Add(oc);
            }

            // On failure the error is logged with its messages joined through GetAllMessage and
            // the separator passed to it, then rethrown.
            try
            {
                ctx.Orders.Add(ord);
                await ctx.SaveChangesAsync();
                log.LogInformation("Oder : " + ord.ord_ID.ToString() + " saved ");
            }
            catch (Exception ex)
            {
                log.LogError("SaveOrderFromPressFlow\r\n" + ex.GetAllMessage("\r\n====================\r\n"));
                throw;
            }
        }

        /// <summary>
        /// Creates an Osiris order (source 11, type 7) with no details. Production shop, B2B
        /// customer and price list come from the country's FranquiaMem rather than from the
        /// payload, and publicId is stored as the delivery address.
        /// </summary>
        public async Task SaveOrderFromOsiris(TokenDetails td, OsiCreateOrderCall ccl)
        {
            CheckOrderForOsiris(td, ccl.orderId);
            FranquiaMem f = franquias.AllCountriesCS[td.Country];
            string cs = f.CS;
            using DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs);

            log.LogInformation("[{name}] from [{Country}] with role [{role}] called CreateOrderOsiris ",
                                    td.Name, td.Country, td.Role);
            // This duplicate check matches external id and source only; it does not filter on
            // order type.
            var ordexists = await ctx.Orders.AnyAsync(f => f.ord_IDExternal == ccl.orderId && f.ord_OrderSourceID == 11);
            if (ordexists) throw new Exception($"Invalid orderid [{ccl.orderId}]. The order already exists");

            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(ccl.orderNotes)) sb.AppendLine(ccl.orderNotes);
            // Each service that has both a name and a comment adds an empty line followed by
            // "name: comment" to the order comment.
            foreach (var srv in ccl.services) if (!string.IsNullOrEmpty(srv.name) && !string.IsNullOrEmpty(srv.comment)) sb.AppendLine($"\r\n{srv.name}: {srv.comment}");
            string Comment = sb.ToString();
            string CustomerName = (ccl.firstName + " " + ccl.lastName).Trim();
            string DeliveryContact = (ccl.email + " " + ccl.phone).Trim();
            string DeliveryAddress = ccl.publicId;

            Order ord = new Order()
            {
                ord_IDExternal = ccl.orderId,
                ord_ShopCodeProduction = f.CodigoLoja,
                ord_DateOrder = DateTime.Now,
                ord_StateOrderID = 1,
                ord_OrderTypeID = 7,
                ord_OrderSourceID = 11,
                ord_Comment = Comment,
                ord_IDCountryShop = f.CodigoCountry,
                ord_IDCustomerB2B = f.CodigoCliB2B,
                ord_customerName = CustomerName,
                ord_DeliveryContact = DeliveryContact,
                ord_DeliveryAddress = DeliveryAddress,
                ord_IDPriceListService = f.CodigoPL,
                ord_Route = ccl.logisticRoute,
                ord_customerType = 11
            };
            try
            {
                ctx.Orders.Add(ord);
                await ctx.SaveChangesAsync();
                log.LogInformation("Oder : " + ord.ord_ID.ToString() + " saved ");
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Builds an Osiris update for an order of the country's own shop. The order's ticket is
        /// found by shop, series and number. It returns null when the order has no ticket and
        /// throws when the order itself is missing.
        /// </summary>
        public OsiOrderUpdateSend? GetOrderDetailsforOsiris(string sCountry, int ordSource, int ordIdExternal)
        {
            FranquiaMem franq = franquias.AllCountriesCS[sCountry];
            string cs = franq.CS;
            using DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs);

            var ord = ctx.Orders.FirstOrDefault(f => f.ord_ShopCodeProduction == franq.CodigoLoja && f.ord_IDExternal == ordIdExternal &&
                        f.ord_OrderSourceID == ordSource);
            if (ord == null) throw new Exception("Invalid order (null)");
            var tck = ctx.Tickets.Include(f => f.TicketPecas).ThenInclude(f => f.Peca).
                Include(f => f.TicketPecas).ThenInclude(f => f.TicketPecaServicos).ThenInclude(f => f.Servico).FirstOrDefault(f =>
                f.tck_CodigoLoja == ord.ord_ShopCodeProduction && f.tck_Serie == ord.ord_NumSerieTicket && f.tck_Numero == ord.ord_NumTicket);

            OsiOrderUpdateSend? ret = null;
            if (tck != null)
            {
                ret = new OsiOrderUpdateSend()
                {
                    orderId = ord.ord_IDExternal!.Value,
                    orderDetails = new List<OsiOrderDetail>()
                };
                foreach (TicketPeca tp in tck.TicketPecas)
                {
                    TagsArticle? tag = null;
                    // Each item with a tag barcode runs its own query for the matching tag in the
                    // item's shop; items without a barcode keep no tag data.
                    if (!string.IsNullOrWhiteSpace(tp.tkp_TagBarreCode)) tag = ctx.TagsArticles.FirstOrDefault(f => f.tag_BarreCode == tp.tkp_TagBarreCode && f.tag_IDShop == tp.tkp_CodigoLoja);
                    var orderDetail = new OsiOrderDetail()
                    {
                        idArticle5net = tp.tkp_CodigoPeca,
                        itemName = tp.Peca?.pea_Nome,
                        reservations = "reservations",
                        services = new List<Service>()
                    };
                    if (tag != null)
                    {
                        orderDetail.idBrand = tag.tag_IDBrand;
                        orderDetail.idColour = tag.tag_IDColor;
                        orderDetail.idSize = tag.tag_IDSize;
                        orderDetail.idTag = tag.tag_ID;
                        orderDetail.itemComment = tag.tag_Comment;
                    }
                    ret.orderDetails.Add(orderDetail);
                    //Add Services
                    foreach (TicketPecaServico srv in tp.TicketPecaServicos)
                    {
                        Service s = new Service()
                        {
                            idService5net = srv.tps_CodigoServico,
                            serviceName = srv.Servico.svr_Nome,
                            price = (int)((srv.tps_ValorOriginalTabela.GetValueOrDefault())*100)
                        };
                        orderDetail.services.Add(s);
                    }
                }
            }

            return ret;
        }


        #region Orders from Osiris
        /// <summary>
        /// Shared input check. It throws, with a logged message, when the token is null, the
        /// token's country is unknown to franquias, or orderId is 0.
        /// </summary>
        private void CheckOrderForOsiris(TokenDetails td, int orderId)
        {
            string? authError = "";
            if (td == null) { authError = "SaveOrderFromOsiris: Token details null"; log.LogError(authError); throw new Exception(authError); }
            if (!franquias.CountyExists(td.Country)) { authError = $"Invalid country [{td.Country}]"; log.LogError(authError); throw new Exception(authError); }

            StringBuilder sb = new StringBuilder();
            if (orderId == 0) sb.AppendLine($"Invalid orderid [{orderId}]");
            if (sb.ToString() != "") { log.LogError(sb.ToString()); throw new Exception(sb.ToString()); }
        }
        #endregion
        #region Deliver Order
        /// <summary>
        /// Delivers a completed order. It checks, in this order: the order exists for the country's
        /// shop under this external id (any source), its state is Concluida, its ticket exists,
        /// every item is produced, and the ticket has no delivery date yet. Only then does it set
        /// the order to Entregue, stamp deliveryDate on the ticket and on each item, and set status
        /// "E" on every item and service. All of these changes go out in one SaveChanges call.
        /// </summary>
        public async Task DeliverOrderByExternalId(TokenDetails td, Int32 ExternalOrderId, System.DateTime deliveryDate)
        {

            FranquiaMem franq = franquias.AllCountriesCS[td.Country];
            string cs = franq.CS;
            using DB_IDE_AllegroCentralContext ctx = GetDB_IDE_AllegroCentralContext(cs);

            Order? ord = ctx.Orders.FirstOrDefault(f => f.ord_ShopCodeProduction == franq.CodigoLoja && f.ord_IDExternal ==ExternalOrderId);
            if (ord == null) throw new Exception("Invalid order (null)");

            // A null state also fails here, and the message shows it as "null".
            if (ord.ord_StateOrderID != (int?)EStateOrder.Concluida)
                throw new Exception("Invalid order status : " + (ord.ord_StateOrderID == null ? "null" : ((EStateOrder)ord.ord_StateOrderID!.Value).ToString()));

            Ticket? tck = ctx.Tickets.Include(f => f.TicketPecas).ThenInclude(f => f.TicketPecaServicos).
                FirstOrDefault(f => f.tck_CodigoLoja == franq.CodigoLoja && f.tck_Numero == ord.ord_NumTicket && f.tck_Serie == ord.ord_NumSerieTicket);
            if (tck == null) throw new Exception($"The ticket defined in order [{ord.ord_NumSerieTicket} , {ord.ord_NumTicket}] does not exist");
            int NbrProd = tck.TicketPecas.Count(f => f.tkp_Status == "D");
            // Only items with status "D" are counted, and any mismatch throws. For example, a
            // ticket total of 5 with 4 "D" items is rejected.
            if (tck.tck_TotalPecas != NbrProd) throw new Exception($"The number of articles produced:[{NbrProd}] is less than the total number:[{tck.tck_TotalPecas}]");
            // An existing delivery date means the ticket was already delivered, so the earlier
            // date is never overwritten.
            if (tck.tck_DataEntregaUltimaPeca.HasValue) throw new Exception("Ticket already delivered");
            try
            {
                ord.ord_StateOrderID = (int)EStateOrder.Entregue;
                tck.tck_DataEntregaUltimaPeca = deliveryDate;

                foreach (TicketPeca tkp in tck.TicketPecas)
                {
                    tkp.tkp_Status = "E";
                    tkp.tkp_DataEntrega = deliveryDate;
                    foreach (TicketPecaServico tps in tkp.TicketPecaServicos)
                    {
                        tps.tps_Status = "E";
                    }
                }
                await ctx.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                log.LogError(ex, ex.Message);
                throw;
            }
        }

        #endregion
    }

}
