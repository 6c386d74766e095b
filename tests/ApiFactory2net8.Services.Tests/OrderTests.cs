/*
 * Tests of OrderDbService on the franchise database, covering orders from PressingFlow and Osiris.
 * They cover saving and deleting orders with their details, services and covers, and listing
 * orders pending, with tickets, to search or to export. They also cover building PressingFlow and
 * Osiris views of an order from its ticket and delivering an order by marking its ticket's pieces.
 * The helpers seed orders of shop 3160 that default to state 1 and source 12, and tickets of
 * series 1 whose pieces each carry one service. Each test seeds only the rows it varies from these
 * defaults.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net8.ApiCalls.Models.Base;
using _5net8.ApiCalls.Models.Osiris;
using _5net8.ApiCalls.Models.PressingFlow;
using ApiFactory2net8.Services.Models.Web;
using ApiFactory2net8.Services.SrvDb;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static ApiFactory2net8.Services.Tests.TestDb;

namespace ApiFactory2net8.Services.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// A new service exists for each test instance, alongside the database prepared by the
        /// constructor.
        /// </summary>
        readonly OrderDbService svc = new(Log<BaseDbService>(), Store);

        public OrderTests() => Franchise(true).Dispose();

        /// <summary>
        /// The order's ticket series is set to 1 only when a ticket number is given. The contact
        /// holds an email and a phone separated by a space, which the split helpers and
        /// GetPfTicketOrder take apart.
        /// </summary>
        static Order NewOrder(int idExt, int state = 1, int source = 12, int? shop = 3160, int? ticket = null, int daysAgo = 0) => new()
        {
            ord_IDExternal = idExt, ord_StateOrderID = state, ord_OrderSourceID = source, ord_ShopCodeProduction = shop,
            ord_NumSerieTicket = ticket == null ? null : 1, ord_NumTicket = ticket, ord_DateOrder = DateTime.Now.AddDays(-daysAgo),
            ord_IDCustomerB2B = 53812, ord_IDPriceListService = 404286, ord_customerName = "Anne Marie Curie", ord_DeliveryContact = "anne@curie.fr 0612",
        };

        /// <summary>A ticket of shop 3160, series 1, whose pieces have the given statuses, each with one service.</summary>
        static Ticket NewTicket(int numero, params string[] status) => new()
        {
            tck_CodigoLoja = 3160, tck_Serie = 1, tck_Numero = numero, tck_TotalPecas = status.Length,
            TicketPecas = status.Select((s, i) => new TicketPeca
            {
                tkp_NumeroItem = i + 1, tkp_CodigoPeca = 10 + i, tkp_Status = s, tkp_Quantidade = 1,
                TicketPecaServicos = [new() { tps_CodigoServico = 20 + i, tps_Status = s, tps_PrecoUnitario = 2.5m, tps_ValorOriginalTabela = 4.5m }],
            }).ToList(),
        };

        /// <summary>
        /// The first detail has two services and the second has none, so the saved service counts
        /// can be told apart.
        /// </summary>
        static PFOrder NewPFOrder(int id) => new()
        {
            ID_OrderPeressingFlow = id, ID_Client5asec = 53812, ID_PriceList = 404286, FirstName = "First", LastName = "Last",
            Email = "first@last.fr", Phone = "0601", OrderNotes = "ring twice", Covers = ["C1", "C2"],
            Details = [new() { ID_Article = 10, Qty = 2, Services = [new() { ID_Service = 20, Price = 3.5m }, new() { ID_Service = 21, Price = 1 }] }, new() { ID_Article = 11, Qty = 1 }],
        };

        [Fact]
        public async Task SavesPressingFlowOrder()
        {
            await svc.SaveOrderFromPressFlow(Td, NewPFOrder(501));

            using (var ctx = Franchise())
            {
                var o = ctx.Orders.Include(o => o.OrdersDetails).ThenInclude(d => d.OrdersDetailsServices).Include(o => o.Orders_Covers).Single();
                // A PressingFlow order is saved with source and type 12 and state 1.
                Assert.Equal((12, 12, 1), (o.ord_OrderSourceID, o.ord_OrderTypeID, o.ord_StateOrderID));
                // The customer name joins the first and last names, and the contact joins the
                // email and phone with a space. The comment is trimmed before comparing.
                Assert.Equal(("First Last", "first@last.fr 0601", "ring twice"), (o.ord_customerName, o.ord_DeliveryContact, o.ord_Comment!.Trim()));
                Assert.Equal([2, 0], o.OrdersDetails.OrderBy(d => d.ordt_CodigoPeca).Select(d => d.OrdersDetailsServices.Count));
                Assert.Equal(["C1", "C2"], o.Orders_Covers.Select(c => c.ocv_BarCode).Order());
            }
            Assert.True(svc.OrderExists(Td, 501, ESourceOrder.Franchising));
            Assert.Contains("already exists", (await Assert.ThrowsAsync<Exception>(() => svc.SaveOrderFromPressFlow(Td, NewPFOrder(501)))).Message);
            // Order id 0 is refused as invalid, and an unknown country is refused before anything
            // is saved.
            Assert.Contains("Invalid orderid", (await Assert.ThrowsAsync<Exception>(() => svc.SaveOrderFromPressFlow(Td, NewPFOrder(0)))).Message);
            var xx = new TokenDetails { Country = "XX" };
            Assert.Contains("Invalid country", (await Assert.ThrowsAsync<Exception>(() => svc.SaveOrderFromPressFlow(xx, NewPFOrder(502)))).Message);
        }

        [Fact]
        public async Task DeletesOrderWithItsRows()
        {
            await svc.SaveOrderFromPressFlow(Td, NewPFOrder(501));
            await svc.SaveOrderFromPressFlow(Td, NewPFOrder(502));

            svc.DeleteOrder(Td, 501, ESourceOrder.Franchising);

            Assert.False(svc.OrderExists(Td, 501, ESourceOrder.Franchising));
            Assert.True(svc.OrderExists(Td, 502, ESourceOrder.Franchising));
            using var ctx = Franchise();
            // Only order 501's rows are gone, so order 502's two details, two services and two
            // covers remain.
            Assert.Equal((2, 2, 2), (ctx.OrdersDetails.Count(), ctx.OrdersDetailsServices.Count(), ctx.Orders_Covers.Count()));
        }

        [Fact]
        public async Task SavesOsirisOrder()
        {
            await svc.SaveOrderFromOsiris(Td, new OsiCreateOrderCall
            {
                orderId = 77, firstName = "Jo", orderNotes = "back door",
                services = [new() { name = "Shirt", comment = "no starch" }, new() { name = "Coat" }],
            });

            using var ctx = Franchise();
            var o = ctx.Orders.Single();
            // An Osiris order is saved with source 11 and type 7. The shop, price list and
            // customer ids are filled in although the call gives none of them.
            Assert.Equal((11, 7, 3160, 404286, 53812), (o.ord_OrderSourceID, o.ord_OrderTypeID, o.ord_ShopCodeProduction, o.ord_IDPriceListService, o.ord_IDCustomerB2B));
            Assert.Contains("back door", o.ord_Comment);
            Assert.Contains("Shirt: no starch", o.ord_Comment);
            // Each service with a comment is written as "name: comment", and services without a
            // comment are left out.
            Assert.DoesNotContain("Coat", o.ord_Comment);
        }

        [Fact]
        public void ListsPendingOrdersOfTheShop()
        {
            var older = NewOrder(1, daysAgo: 2);
            older.OrdersDetails.Add(new() { ordt_CodigoPeca = 10, OrdersDetailsServices = [new() { ods_CodigoServico = 20 }] });
            older.Orders_Covers.Add(new() { ocv_BarCode = "C1" });
            Seed(older, NewOrder(2, shop: null, daysAgo: 1), NewOrder(3, state: 2), NewOrder(4, source: 0), NewOrder(5, shop: 999), NewOrder(6, ticket: 100));

            var ret = svc.GetOrdersProxy("FRT", 3160);

            // Orders come oldest first, and order 2 is kept although it has no production shop.
            // Order 3 is in state 2, order 4 has source 0, order 5 belongs to shop 999, and order
            // 6 already has a ticket.
            Assert.Equal([1, 2], ret.Select(o => o.ord_IDExternal!.Value));
            // Details, their services and covers are loaded with each order.
            Assert.Equal(20, ret[0].OrdersDetails.Single().OrdersDetailsServices.Single().ods_CodigoServico);
            Assert.Single(ret[0].Orders_Covers);
        }

        [Fact]
        public void ListsLastOrdersWithTickets()
        {
            Seed(NewOrder(1, ticket: 101, daysAgo: 3), NewOrder(2, ticket: 102, daysAgo: 2), NewOrder(3, ticket: 103, daysAgo: 1),
                NewOrder(4, shop: 999, ticket: 104), NewOrder(5), NewOrder(6, source: 11, ticket: 106));

            // The arguments are country, source 12 and a count of 2, so only the two most recent
            // orders of source 12 with tickets are listed.
            var lines = svc.GetLastOrdersWithTickets("FRT", 12, 2).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

            // Each line ends with the external id, the series and the ticket number, newest first,
            // and only those three last columns are compared. Orders 4 (shop 999), 5 (no ticket)
            // and 6 (source 11) are left out.
            Assert.Equal(["3 1 103", "2 1 102"], lines.Select(l => string.Join(" ", l.Split(' ', StringSplitOptions.RemoveEmptyEntries).TakeLast(3))));
        }

        [Fact]
        public async Task BuildsPressingFlowOrderFromItsTicket()
        {
            var tck = NewTicket(100, "D", "D");
            var srv = tck.TicketPecas[0].TicketPecaServicos[0];
            (srv.tps_TipoMedida, srv.tps_Medida1, srv.tps_VolumeQuiloPorPrecificacao) = ("K", 1, 2.5);
            tck.TicketPecas[0].TicketPecaObservacaoDefeitos = [new() { tpo_CodigoObservacaoDefeito = 5 }, new() { tpo_CodigoObservacaoDefeito = 6 }];
            Seed(tck, NewOrder(601, state: 3, ticket: 100), NewOrder(602, state: 3));

            var pfo = await svc.GetPfTicketOrder(Td, 601, ESourceOrder.Franchising);

            // The contact is split into email and phone, and the name into its first word and the
            // rest.
            Assert.Equal((3160, "anne@curie.fr", "0612", "Anne", "Marie Curie"), (pfo.ID_Shop, pfo.Email, pfo.Phone, pfo.FirstName, pfo.LastName));
            Assert.Equal([10, 11], pfo.Details.Select(d => d.ID_Article).Order());
            var d0 = pfo.Details.Single(d => d.ID_Article == 10);
            Assert.Equal((2.5m, 2.5m), (d0.Services.Single().Measure1, d0.Services.Single().Price!.Value));
            // Reserves are the defect codes of the piece.
            Assert.Equal([5, 6], d0.Reserves.Order());
            Assert.Contains("does not exists", (await Assert.ThrowsAsync<Exception>(() => svc.GetPfTicketOrder(Td, 999, ESourceOrder.Franchising))).Message);
            // An unknown order gives a "does not exists" message, while an order without a ticket
            // throws TicketNotFoundException.
            await Assert.ThrowsAsync<TicketNotFoundException>(() => svc.GetPfTicketOrder(Td, 602, ESourceOrder.Franchising));
        }

        [Fact]
        public void SearchesPressingFlowOrders()
        {
            Seed(NewOrder(1, daysAgo: 10), NewOrder(2, daysAgo: 5), NewOrder(3, daysAgo: 4), NewOrder(4), NewOrder(5, source: 11, daysAgo: 5));

            Assert.Equal(2, svc.SearchOrdersToSendToPFAsync(Td, new SearchOrdersFields { NrCommande = 2 }).Single().IdExt);
            var inRange = new SearchOrdersFields { Count = 1, StartDate = DateTime.Today.AddDays(-6), EndDate = DateTime.Today.AddDays(-1) };
            // Orders 2 and 3 fall between the start and end dates, and with Count 1 the more
            // recent order 3 is kept. Order 1 is too old, order 4 is after the end, and order 5
            // has source 11.
            Assert.Equal(3, svc.SearchOrdersToSendToPFAsync(Td, inRange).Single().IdExt);
        }

        [Fact]
        public async Task ExportsConfirmedOrdersOnce()
        {
            var exported = NewOrder(4, state: 3, ticket: 104);
            exported.ord_IdStatTicketExportedToAPIServ = 3;
            var exportedWhenConfirmed = NewOrder(5, state: 3, ticket: 104);
            exportedWhenConfirmed.ord_IdStatTicketExportedToAPIServ = 2;
            Seed(NewTicket(101, "D"), NewTicket(104, "D"), NewOrder(1, state: 3, ticket: 101), NewOrder(2, state: 1), NewOrder(3, state: 3, ticket: 101, daysAgo: 9), exported, exportedWhenConfirmed);

            var ret = await svc.GetOrdersToSendToPFAsync(Td, DateTime.Today.AddDays(-2));
            // Orders of state 3 with tickets, dated after the given date, are returned. Order 2 is
            // in state 1, and order 3 is nine days old. Order 4 with export status 3 is left out,
            // while order 5 with status 2 is returned.
            Assert.Equal([1, 5], ret.Select(o => o.ID_OrderPeressingFlow).Order());

            await svc.UpdateSendDateToAPIAsync(Td, 1, ESourceOrder.Franchising, EStateOrder.Concluida);
            // After the send date is written for order 1, it is no longer exported.
            Assert.Equal(5, (await svc.GetOrdersToSendToPFAsync(Td, DateTime.Today.AddDays(-2))).Single().ID_OrderPeressingFlow);
        }

        [Fact]
        public void GivesOrderDetailsForOsiris()
        {
            var tck = NewTicket(100, "D");
            tck.TicketPecas[0].tkp_TagBarreCode = "TAG1";
            Seed(tck, NewOrder(1, source: 11, ticket: 100), NewOrder(2, source: 11, ticket: 200),
                new Peca { pea_Codigo = 10, pea_Nome = "Shirt" }, new Servico { svr_Codigo = 20, svr_Nome = "Wash" },
                new TagsArticle { tag_ID = 9, tag_IDShop = 3160, tag_BarreCode = "TAG1", tag_IDBrand = 1, tag_IDColor = 2, tag_IDSize = 3, tag_Comment = "blue" },
                new TagsArticle { tag_ID = 8, tag_IDShop = 999, tag_BarreCode = "TAG1", tag_Comment = "other shop" });

            var d = svc.GetOrderDetailsforOsiris("FRT", 11, 1)!.orderDetails.Single();

            // The tag is matched by its barcode and the shop, so the tag of shop 999 with the same
            // barcode is ignored.
            Assert.Equal((10, "Shirt", 1, 2, 3, 9, "blue"), (d.idArticle5net, d.itemName, d.idBrand, d.idColour, d.idSize, d.idTag, d.itemComment));
            // 450 is the table value 4.5 times 100, not the unit price 2.5.
            Assert.Equal((20, "Wash", 450), (d.services.Single().idService5net, d.services.Single().serviceName, d.services.Single().price));
            Assert.Equal("Invalid order (null)", Assert.Throws<Exception>(() => svc.GetOrderDetailsforOsiris("FRT", 11, 3)).Message);
            // An order that does not exist throws, while an order whose ticket is missing gives
            // null.
            Assert.Null(svc.GetOrderDetailsforOsiris("FRT", 11, 2));
        }

        [Fact]
        public async Task DeliversCompletedOrder()
        {
            var delivered = NewTicket(103, "D");
            delivered.tck_DataEntregaUltimaPeca = DateTime.Today;
            Seed(NewTicket(101, "D", "D"), NewTicket(102, "D", "C"), delivered,
                NewOrder(1, state: 3, ticket: 101), NewOrder(2, state: 2, ticket: 101), NewOrder(3, state: 3, ticket: 102), NewOrder(4, state: 3, ticket: 103));
            var when = new DateTime(2026, 12, 1, 10, 0, 0);

            await svc.DeliverOrderByExternalId(Td, 1, when);

            using (var ctx = Franchise())
            {
                // Order 1 is set to Entregue. Every piece and service of its ticket gets status E,
                // and the given time is set as the delivery date of the pieces and of the ticket.
                Assert.Equal((int)EStateOrder.Entregue, ctx.Orders.Single(o => o.ord_IDExternal == 1).ord_StateOrderID);
                var t = ctx.Tickets.Include(t => t.TicketPecas).ThenInclude(p => p.TicketPecaServicos).Single(t => t.tck_Numero == 101);
                Assert.Equal(when, t.tck_DataEntregaUltimaPeca);
                Assert.All(t.TicketPecas, p => Assert.Equal(("E", when, "E"), (p.tkp_Status, p.tkp_DataEntrega, p.TicketPecaServicos.Single().tps_Status)));
            }
            Assert.Contains("Invalid order status", (await Assert.ThrowsAsync<Exception>(() => svc.DeliverOrderByExternalId(Td, 2, when))).Message);
            // Ticket 102 has one piece in status C, so fewer pieces are ready than its total, and
            // delivery is refused.
            Assert.Contains("less than the total", (await Assert.ThrowsAsync<Exception>(() => svc.DeliverOrderByExternalId(Td, 3, when))).Message);
            Assert.Equal("Ticket already delivered", (await Assert.ThrowsAsync<Exception>(() => svc.DeliverOrderByExternalId(Td, 4, when))).Message);
            using (var ctx = Franchise())
            {
                Assert.Equal([2, 3, 3], ctx.Orders.Where(o => o.ord_IDExternal > 1).OrderBy(o => o.ord_IDExternal).Select(o => o.ord_StateOrderID!.Value));
                // The refused deliveries leave the order states and ticket 102's delivery date as
                // they were.
                Assert.Null(ctx.Tickets.Single(t => t.tck_Numero == 102).tck_DataEntregaUltimaPeca);
            }
        }

        [Fact]
        public void SplitsContactAndName()
        {
            // The contact is trimmed and split at the space: true gives the email part and false
            // gives the phone.
            Assert.Equal(("a.b@c.fr", "0612"), (OrderDbService.SplitEmailName(" a.b@c.fr 0612 ", true), OrderDbService.SplitEmailName("a.b@c.fr 0612", false)));
            Assert.Equal(("", "0612"), (OrderDbService.SplitEmailName("0612", true), OrderDbService.SplitEmailName("0612", false)));
            // A contact that is only a phone gives an empty email, and empty or null input gives
            // empty strings.
            Assert.Equal(("", ""), (OrderDbService.SplitEmailName("", true), OrderDbService.SplitEmailName(null!, false)));
            Assert.Equal(("First", "Last Name"), (OrderDbService.GetSplitName("First Last Name", true), OrderDbService.GetSplitName("First Last Name", false)));
            // A name of one word gives an empty last name.
            Assert.Equal(("Single", ""), (OrderDbService.GetSplitName("Single", true), OrderDbService.GetSplitName("Single", false)));
        }
    }
}
