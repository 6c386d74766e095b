/*
 * Tests of OnFleetDbService against the franchise database. They cover how tasks are recorded, how
 * completion events update tasks and deliver tickets, how clients and tickets are chosen for the
 * next round, and how tickets and destinations are linked. Each test starts from the database the
 * constructor prepares and seeds its rows through the helpers. Pickup and delivery days are stored
 * as day numbers, so the helpers default every client to tomorrow's number so that the selection
 * tests pick them up.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net.DB.Models.Cen.DbPais;
using _5net8.ApiCalls.Models.OnFleet;
using ApiFactory2net8.Services.Models;
using ApiFactory2net8.Services.SrvDb;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static ApiFactory2net8.Services.Tests.TestDb;

namespace ApiFactory2net8.Services.Tests
{
    public class OnFleetTests
    {
        readonly OnFleetDbService svc = new(Log<OnFleetDbService>(), Store);
        /// <summary>
        /// DayOfWeek counts Sunday as 0, and (d + 6) % 7 + 1 maps Monday to 1 and Sunday to 7.
        /// Example: Sunday gives (0 + 6) % 7 + 1 = 7, and Wednesday gives (3 + 6) % 7 + 1 = 3.
        /// OtherDay is three days ahead, so it is never tomorrow's number.
        /// </summary>
        static readonly string Tomorrow = (((int)DateTime.Today.AddDays(1).DayOfWeek + 6) % 7 + 1).ToString();
        static readonly string OtherDay = (((int)DateTime.Today.AddDays(3).DayOfWeek + 6) % 7 + 1).ToString();
        const long Ms = 1_764_583_200_000; // 2025-12-01 10:00 UTC

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public OnFleetTests() => Franchise(true).Dispose();

        /// <summary>
        /// The tour name doubles as the team id of planned tasks, as RecordsPlannedTaskOncePerDay
        /// checks.
        /// </summary>
        static B2BCliente Client(int code, string? dest = "dest", string? pick = null, string? deliver = null) => new()
        {
            bcl_Codigo = code, bcl_OnFleetDestinationId = dest, bcl_PickingDOW = pick ?? Tomorrow, bcl_DeliveryDOW = deliver ?? Tomorrow, bcl_DeliveryTour = "tour",
        };

        /// <summary>
        /// The piece's availability date lies a given number of days back, which
        /// ListsTicketsToDeliverTomorrow uses to leave out old tickets.
        /// </summary>
        static Ticket Ticket(int numero, int client = 1, string status = "D", int availableDaysAgo = 1) => new()
        {
            tck_CodigoLoja = 3160, tck_Serie = 1, tck_Numero = numero, tck_CodigoClienteB2B = client,
            TicketPecas = [new() { tkp_NumeroItem = 1, tkp_Status = status, tkp_DataDisponibilizacao = DateTime.Now.AddDays(-availableDaysAgo),
                TicketPecaServicos = [new() { tps_CodigoServico = 20, tps_Status = status }] }],
        };

        static TaskOnFleet Task(string ofId, int client = 1, char type = 'P', int daysAgo = 0) => new()
        {
            tof_Id = Guid.NewGuid(), tof_OfTaskId = ofId, tof_CodigoB2BCliente = client, tof_Type = type, tof_DateCreation = DateTime.Now.AddDays(-daysAgo),
        };

        /// <summary>
        /// The tickets custom field is added only when a list is given. The destination d2 differs
        /// from the d1 used elsewhere, so an update of the destination can be seen.
        /// </summary>
        static OfTaskCompletedRes Completed(string ofId, string? tickets = null) => new()
        {
            taskId = ofId, time = Ms, workerName = "Bob",
            data = new() { task = new() { id = ofId, destination = new() { id = "d2" }, completionDetails = new() { time = Ms },
                customFields = tickets == null ? [] : [new() { key = "tickets", value = tickets }] } },
        };

        [Fact]
        public void RecordsOnFleetTaskOncePerDay()
        {
            var task = new OfTask { id = "of1", pickupTask = true, destination = new() { id = "d1" }, customFields = [new() { key = "Tickets", value = "1,5" }] };
            var cli = new B2BCliTask { CodigoB2BCliente = 7, TeamId = "team", WorkerName = "Ann", CodigoLoja = 3160 };

            var id = svc.InsertNewOfTask(task, cli, Ak);

            // The same task on the same day is refused and returns null.
            Assert.Null(svc.InsertNewOfTask(task, cli, Ak));
            task.pickupTask = false;
            // Changing pickupTask to false records a second task of type 'D', so the type is part
            // of what makes a task new.
            Assert.NotNull(svc.InsertNewOfTask(task, cli, Ak));
            using var ctx = Franchise();
            var t = ctx.TasksOnFleet.Single(t => t.tof_Id == id);
            // The task's type, destination, id and tickets come from the OnFleet task, while the
            // client, team, worker and shop come from the B2BCliTask.
            Assert.Equal(('P', 7, "team", "Ann", 3160, "d1", "of1", "1,5"), (t.tof_Type, t.tof_CodigoB2BCliente, t.tof_OfTeamId, t.tof_WorkerName, t.tof_CodigoLoja!.Value, t.tof_OfDestId, t.tof_OfTaskId, t.tof_Tickets));
            Assert.Equal(['D', 'P'], ctx.TasksOnFleet.Select(t => t.tof_Type).ToList().Order());
        }

        [Fact]
        public void RecordsPlannedTaskOncePerDay()
        {
            Seed(Client(7));
            var planned = new OfTaskWM { B2BCodigo = 7, Type = 'D', DateReal = DateTime.Now, Tickets = [new() { tck_Serie = 1, tck_Numero = 5 }, new() { tck_Serie = 2, tck_Numero = 6 }] };

            svc.InsertIfNewOfTask(planned, Ak);
            // The second call is ignored, so a single row holds the team id from the client's tour
            // and the tickets as "series,number" joined by "|".
            svc.InsertIfNewOfTask(planned, Ak);

            using (var ctx = Franchise())
                Assert.Equal(("tour", "1,5|2,6"), ctx.TasksOnFleet.Select(t => ValueTuple.Create(t.tof_OfTeamId, t.tof_Tickets)).Single());
            planned.B2BCodigo = 8;
            // A planned task for a client with no row throws instead of recording anything.
            Assert.Equal("B2BClient not found", Assert.Throws<Exception>(() => svc.InsertIfNewOfTask(planned, Ak)).Message);
        }

        [Fact]
        public void CompletesPickupTask()
        {
            Seed(Task("of1"), Task("of2"));

            svc.UpdatePickupTask(Completed("of1"), Ak);
            // A completion event for an unknown task id is ignored without an exception, and task
            // of2 stays untouched.
            svc.UpdatePickupTask(Completed("unknown"), Ak);

            using var ctx = Franchise();
            var t = ctx.TasksOnFleet.Single(t => t.tof_OfTaskId == "of1");
            // The completion time is converted from Unix milliseconds to local time.
            Assert.Equal(("d2", DateTimeOffset.FromUnixTimeMilliseconds(Ms).LocalDateTime, "Bob"), (t.tof_OfDestId, t.tof_DateComplete!.Value, t.tof_WorkerName));
            Assert.NotNull(t.tof_DateUpdate);
            Assert.Null(ctx.TasksOnFleet.Single(t => t.tof_OfTaskId == "of2").tof_DateUpdate);
        }

        [Fact]
        public void DeliversTicketsOfCompletedTask()
        {
            var tof = Task("of1", type: 'D');
            Seed(tof, Ticket(5), Ticket(6), Ticket(7));

            // In the tickets list the malformed entry "bad" and the missing ticket 99 are skipped,
            // while 5 and 6 are delivered. The second call names ticket 7 under an unknown task,
            // so ticket 7 stays undelivered.
            svc.UpdateDeliveryDateTicketsFromTask(Completed("of1", "1,5|1,6|bad|1,99"), Ak);
            svc.UpdateDeliveryDateTicketsFromTask(Completed("unknown", "1,7"), Ak);

            var when = DateTimeOffset.FromUnixTimeMilliseconds(Ms).LocalDateTime;
            using var ctx = Franchise();
            var tickets = ctx.Tickets.Include(t => t.TicketPecas).ThenInclude(p => p.TicketPecaServicos).OrderBy(t => t.tck_Numero).ToList();
            Assert.Equal([when, when, null], tickets.Select(t => t.tck_DataEntregaUltimaPeca));
            Assert.Equal([("E", when, "E"), ("E", when, "E"), ("D", null, "D")], tickets.Select(t => t.TicketPecas.Single()).Select(p => (p.tkp_Status, p.tkp_DataEntrega, p.TicketPecaServicos.Single().tps_Status)));
            // Each delivered ticket also gets a sync row under prefix TOF, keyed by the task's id,
            // with the ticket number and the series.
            Assert.Equal([("TOF", 5, 1), ("TOF", 6, 1)], ctx.SincronizacaoLojas.Where(s => s.szl_ID == tof.tof_Id).Select(s => ValueTuple.Create(s.szl_Prefixo, s.szl_Codigo, s.szl_IdOther!.Value)).ToList().Order());
        }

        [Fact]
        public void ListsClientsToPickUpTomorrow()
        {
            var byAddress = Client(2, dest: null);
            (byAddress.bcl_DeliveryCity, byAddress.bcl_DeliveryStreet, byAddress.bcl_DeliveryStreetNr) = ("Paris", "Rue", "1");
            Seed(Client(1), byAddress, Client(3, pick: OtherDay), Client(4, dest: null), Client(5), Task("of5", client: 5), Client(6), Task("of6", client: 6, daysAgo: 1),
                Client(7), Task("of7", client: 7, type: 'D'));

            // Client 2 is kept because of its address, although it has no destination id. Client 3
            // picks up on another day, and client 4 has neither a destination nor an address.
            // Client 5 already has today's pickup task. Client 6's task is from yesterday, and
            // client 7's task is a delivery.
            Assert.Equal([1, 2, 6, 7], svc.GetPickingUpClients(Ak).Select(c => c.bcl_Codigo).Order());
        }

        [Fact]
        public void ListsTicketsToDeliverTomorrow()
        {
            var inTask = Ticket(2);
            inTask.tck_IdTaskOnFleet = Guid.NewGuid();
            Seed(Client(1), Client(2, deliver: OtherDay), Client(3), Task("of3", client: 3, type: 'D'),
                Ticket(1), inTask, Ticket(3, status: "E"), Ticket(4, availableDaysAgo: 10), Ticket(5, client: 2), Ticket(6, client: 3), Ticket(7, status: "C"),
                Client(4), Task("of4", client: 4), Ticket(8, client: 4));

            // Ticket 2 already has a task, and ticket 3 has status E. Ticket 4 became available
            // ten days ago. Ticket 5's client delivers on another day, and ticket 6's client has
            // today's delivery task. Tickets 7 (status C) and 8 (client with a pickup task only)
            // are kept.
            Assert.Equal([1, 7, 8], svc.GetTckToSend(Ak).Select(s => s.Ticket.tck_Numero).Order());
        }

        [Fact]
        public void LinksTicketsToTheirTask()
        {
            Seed(Ticket(1), Ticket(2), Ticket(3));
            var id = Guid.NewGuid();
            var group = new GrOfTckB2B2Send { IdOfTask = id, Tickets = [new() { Ticket = new() { tck_Serie = 1, tck_Numero = 1 } }, new() { Ticket = new() { tck_Serie = 1, tck_Numero = 3 } }] };

            // Only the tickets named in the group get its task id, matched by series and number,
            // so ticket 2 stays null.
            svc.UpdateIdTofOnTickets(Ak, [group]);

            using var ctx = Franchise();
            Assert.Equal([id, null, id], ctx.Tickets.OrderBy(t => t.tck_Numero).Select(t => t.tck_IdTaskOnFleet));
        }

        [Fact]
        public void SavesClientDestination()
        {
            Seed(Client(1, dest: null), Client(2, dest: "dest-2"));

            // The client is found by bcl_Codigo alone, so the other fields of the given object are
            // not needed, and client 2 keeps its destination.
            svc.UpdateB2BClienteDestId(new B2BCliente { bcl_Codigo = 1 }, "dest-9", Ak);

            using var ctx = Franchise();
            Assert.Equal(["dest-9", "dest-2"], ctx.B2BClientes.OrderBy(c => c.bcl_Codigo).Select(c => c.bcl_OnFleetDestinationId));
        }

        [Fact]
        public void GroupsTicketsByClientTeamDestinationAndPickup()
        {
            B2BCliTask Cli(string name, bool pickup = false) => new() { CodigoB2BCliente = 1, TeamId = "t", DestId = "d", Name = name, WorkerName = name, IsPickup = pickup };

            // Equality ignores Name and WorkerName but uses IsPickup, so a and b collapse into one
            // entry and c stays separate.
            Assert.Equal(2, new[] { Cli("a"), Cli("b"), Cli("c", true) }.Distinct().Count());
            Assert.Equal(Cli("a").GetHashCode(), Cli("b").GetHashCode());
            Assert.False(Cli("a").Equals(null));
        }
    }
}
