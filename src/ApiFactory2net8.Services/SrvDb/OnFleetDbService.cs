/*
 * Records OnFleet tasks and ticket delivery state in a per-country database. Every method looks up
 * the country's franchise entry by the API key's country and opens a context on its connection
 * string. Task rows in TasksOnFleet are keyed by client code, type ('P' for pickup, 'D' for
 * delivery) and creation day, and the insert methods skip creating a row when one already matches
 * all three. The query methods pick the clients and tickets that still lack a task today. The
 * completion handlers find a row by its OnFleet task id, stamp worker and completion data, and
 * mark the listed tickets as delivered.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net.DB.Models.Cen.DbPais;
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.Api;
using _5net8.ApiCalls.Models.Base;
using _5net8.ApiCalls.Models.OnFleet;
using _5net8.Utils.Extensions;
using ApiFactory2net8.Services.Models;
using ApiFactory2net8.Services.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ApiFactory2net8.Services.SrvDb;

/// <summary>
/// Each method opens its own context and, apart from TestTPS, disposes it before returning, so no
/// tracked entities carry over between calls.
/// </summary>
public class OnFleetDbService(ILogger<OnFleetDbService> logger, IFranquiaStore franquiaStore) : BaseDbService(logger, franquiaStore)
{
    public void UpdatePickupTask(OfTaskCompletedRes ofr, ApiKeyMem ak)
    {
        log.LogDebug("TaskComplete: " + ofr.taskId);

        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        using var ctx = GetDB_IDE_AllegroCentralContext(connectionString);

        if (ctx != null)
        {
            // Matching uses the task id inside the payload (data.task.id), while the log lines
            // print ofr.taskId.
            var tof = ctx.TasksOnFleet.FirstOrDefault(f => f.tof_OfTaskId == ofr.data.task.id);
            if (tof != null)
            {
                tof.tof_DateUpdate = DateTime.Now;
                tof.tof_OfDestId = ofr.data.task.destination.id;
                // ofr.time is in milliseconds and is converted with ToDateTimeFromMillisec.
                tof.tof_DateComplete = ofr.time.ToDateTimeFromMillisec();
                tof.tof_WorkerName = ofr.workerName;

                ctx.SaveChanges();
            }
            else
                log.LogDebug("Le TaskOnFleet n'existe pas dans la BDD " + ofr.taskId + " : " + ofr.Serialize().ReplaceLineEndings(" | "));
        }
    }

    public void InsertIfNewOfTask(OfTaskWM ofTask, ApiKeyMem ak)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        using var ctx = GetDB_IDE_AllegroCentralContext(connectionString);

        // The match compares the calendar day of DateReal with tof_DateCreation, but a new row
        // gets DateTime.Now as its creation date, not DateReal.
        var tof = ctx.TasksOnFleet.FirstOrDefault(f => f.tof_CodigoB2BCliente == ofTask.B2BCodigo && f.tof_Type == ofTask.Type && f.tof_DateCreation.Date == ofTask.DateReal.Date);
        if (tof == null)
        {
            // An unknown client code throws before anything is added, so nothing is saved.
            var bcl = ctx.B2BClientes.FirstOrDefault(f => f.bcl_Codigo == ofTask.B2BCodigo) ?? throw new Exception("B2BClient not found");

            // tof_OfTaskId is left unset, so methods that look rows up by OnFleet task id will not
            // match this row through it.
            tof = new TaskOnFleet
            {
                tof_Id = Guid.NewGuid(),
                tof_CodigoB2BCliente = ofTask.B2BCodigo,
                tof_DateCreation = DateTime.Now,
                tof_OfTeamId = bcl.bcl_DeliveryTour,
                tof_Type = ofTask.Type,
                tof_Tickets = ofTask.TicketsString(),
            };
            ctx.TasksOnFleet.Add(tof);
            ctx.SaveChanges();
        }
    }

    /// <summary>
    /// Runs two queries on fixed ticket keys and discards the results; any exception is caught and
    /// ignored.
    /// </summary>
    public void TestTPS(ApiKeyMem ak)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        var ctx = GetDB_IDE_AllegroCentralContext(connectionString);

        if (ctx != null)
        {
            try
            {
                var ti = ctx.TicketPecas.Where(f => f.tkp_CodigoLoja == 3160 && f.tkp_NumeroSerie == 1 && f.tkp_NumeroTicket == 45098).ToList();
                var ti2 = ctx.TicketPecaServicos.Where(f => f.tps_CodigoLoja == 3160 && f.tps_NumeroSerie == 1 && f.tps_NumeroTicket == 45076).ToList();
            }
            catch (Exception ex)
            {

            }
        }

    }

    // tickets=2595,4396|2595,4706|2595,4813|2595,4814
    public void UpdateDeliveryDateTicketsFromTask(OfTaskCompletedRes ofr, ApiKeyMem ak)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        using var ctx = GetDB_IDE_AllegroCentralContext(connectionString);

        if (ctx != null)
        {
            // The key is matched case-sensitively here, unlike InsertNewOfTask, which lowercases
            // it.
            var customField = ofr.data.task.customFields.FirstOrDefault(f => f.key == "tickets");
            var tof = ctx.TasksOnFleet.FirstOrDefault(f => f.tof_OfTaskId == ofr.data.task.id);
            if (tof != null)
            {
                tof.tof_DateUpdate = DateTime.Now;
            }
            else
            {
                log.LogDebug("Le TaskOnFleet n'existe pas dans la BDD " + ofr.taskId + " : " + ofr.Serialize().ReplaceLineEndings(" | "));
                // Returning here leaves the database untouched, because nothing has been saved
                // yet.
                return;
            }

            tof.tof_WorkerName = ofr.workerName;
            tof.tof_OfDestId = ofr.data.task.destination.id;
            tof.tof_DateComplete = ofr.time.ToDateTimeFromMillisec();

            // A missing field or null value gives an empty array, so only the task fields are
            // saved.
            var tickets = customField?.value?.Split('|') ?? [];

            foreach (var item in tickets)
            {
                var st = item.Split(",");
                // An entry is used only if it has exactly two numeric parts: "2595,4396" gives ser
                // 2595 and nr 4396, while "2595" or "a,1" is skipped with no log.
                if (st.Length == 2 && int.TryParse(st[0], out int ser) && int.TryParse(st[1], out int nr))
                {
                    // Tickets are searched in the franchise's shop (fak.CodigoLoja), not the API
                    // key's.
                    var t = ctx.Tickets.FirstOrDefault(f => f.tck_CodigoLoja == fak.CodigoLoja && f.tck_Serie == ser && f.tck_Numero == nr);
                    if (t != null)
                    {
                        // The delivery date comes from completionDetails.time, not the ofr.time
                        // used for tof_DateComplete; if it is null, .Value throws before
                        // SaveChanges and none of this call's changes are stored.
                        var dt = ofr.data.task.completionDetails.time!.Value.ToDateTimeFromMillisec();

                        t.tck_DataEntregaUltimaPeca = dt;

                        var lprod = ctx.TicketPecas.Where(f => f.tkp_CodigoLoja == t.tck_CodigoLoja && f.tkp_NumeroSerie == t.tck_Serie && f.tkp_NumeroTicket == t.tck_Numero).ToList();
                        foreach (var fi in lprod)
                        {
                            fi.tkp_DataEntrega = dt;
                            // Part lines get both the delivery date and status "E"; the service
                            // lines below get only the status.
                            fi.tkp_Status = "E";
                        }

                        var lserv = ctx.TicketPecaServicos.Where(f => f.tps_CodigoLoja == t.tck_CodigoLoja && f.tps_NumeroSerie == t.tck_Serie && f.tps_NumeroTicket == t.tck_Numero).ToList();
                        foreach (var fi in lserv)
                        {
                            fi.tps_Status = "E";
                        }


                        // Adds one sync row per delivered ticket, carrying ticket number and
                        // series and pointing back to the task row's id.
                        ctx.SincronizacaoLojas.Add(new SincronizacaoLoja
                        {
                            ID = Guid.NewGuid(),
                            szl_CodigoLoja = fak.CodigoLoja,
                            szl_Prefixo = "TOF",
                            szl_Codigo = t.tck_Numero,
                            szl_IdOther = t.tck_Serie,
                            szl_DateInsert = DateTime.Now,
                            szl_ID = tof.tof_Id, //guid of tof
                        });
                    }
                    else
                        log.LogDebug($"Ticket not found {ser}, {nr}");
                }
            }
            // A single SaveChanges commits the task update, the line statuses and the sync rows
            // together.
            ctx.SaveChanges();
        }

    }

    public List<B2BCliente> GetPickingUpClients(ApiKeyMem ak)
    {
        List<B2BCliente> rs = [];
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        int nextDays = 0;

        DateTime dt = DateTime.Now;
        // DayOfWeek gives Sunday as 0, so it becomes 7 to form a 1 to 7 code for tomorrow; if
        // today is Saturday, tomorrow is Sunday, 0, so nrj is 7.
        var nrj = (int)dt.AddDays(1).DayOfWeek; if (nrj == 0) nrj=7;
        var dt2 = DateTime.Now.AddDays(nextDays).Date;

        using (var ctx = GetDB_IDE_AllegroCentralContext(connectionString))
        {
            // A client qualifies if its picking-day string contains tomorrow's digit and it has
            // either an OnFleet destination id or a full city, street and number; clients with a
            // pickup task created today (dt2, since nextDays is 0) are excluded.
            rs.AddRange(ctx.B2BClientes.Where(b => b.bcl_PickingDOW != null && b.bcl_PickingDOW.Contains(nrj.ToString())
                && (!string.IsNullOrWhiteSpace(b.bcl_OnFleetDestinationId) || (!string.IsNullOrWhiteSpace(b.bcl_DeliveryCity) && !string.IsNullOrWhiteSpace(b.bcl_DeliveryStreet) && !string.IsNullOrWhiteSpace(b.bcl_DeliveryStreetNr))) 

                && ctx.TasksOnFleet.Where(f => f.tof_DateCreation.Date == dt2 && f.tof_Type == 'P' && f.tof_CodigoB2BCliente == b.bcl_Codigo).Count() == 0
            ).ToList());
        }

        return rs;
    }

    public List<OfTckB2B2Send> GetTckToSend(ApiKeyMem ak)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        // With -7, ds is seven days before today, so only tickets with a part made available
        // within the past week are kept.
        int nextDays = -7;

        var dt = DateTime.Now.Date;
        var nrj = (int)dt.AddDays(1).DayOfWeek; if (nrj == 0) nrj = 7;
        var ds = dt.AddDays(nextDays).Date;

        List<OfTckB2B2Send> ls = [];

        using (var ctx = GetDB_IDE_AllegroCentralContext(connectionString))
        {
            // recupera todos tickets com delivery DOW entre hoje e amanha
            var lb = ctx.Tickets.Include(f=>f.TicketPecas)
                .Join(ctx.B2BClientes, t => t.tck_CodigoClienteB2B, b => b.bcl_Codigo, (t, b) => new { t, b })
                .Where(f => f.t.tck_CodigoLoja == ak.CodigoLoja && f.t.tck_IdTaskOnFleet == null && f.b.bcl_DeliveryTour != null 

                    && f.b.bcl_DeliveryDOW != null && f.b.bcl_DeliveryDOW.Contains(nrj.ToString())
                    && (!string.IsNullOrWhiteSpace(f.b.bcl_OnFleetDestinationId) || (!string.IsNullOrWhiteSpace(f.b.bcl_DeliveryCity) && !string.IsNullOrWhiteSpace(f.b.bcl_DeliveryStreet) && !string.IsNullOrWhiteSpace(f.b.bcl_DeliveryStreetNr)))

                    && f.t.TicketPecas.Where(f => f.tkp_Status == "D" || f.tkp_Status == "C").Count() > 0
                    && f.t.TicketPecas.Max(f => f.tkp_DataDisponibilizacao) > ds
                    && ctx.TasksOnFleet.Where(o => o.tof_DateCreation.Date == dt && o.tof_Type == 'D' && o.tof_CodigoB2BCliente == f.t.tck_CodigoClienteB2B).Count()==0
                )
                .Select(f => new OfTckB2B2Send
                {
                    Ticket = f.t,
                    B2BCliente = f.b
                }).ToList();

            ls.AddRange(lb);
        }

        return ls;
    }

    /// <summary>
    /// Returns the new row id only when a row is inserted; null means a task for this client, type
    /// and day already existed.
    /// </summary>
    public Guid? InsertNewOfTask(OfTask tsk, B2BCliTask bcl, ApiKeyMem ak)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;
        Guid? OfTaskID = null;

        var tikt = string.Empty;

        // The key is matched case-insensitively; without the field the ticket list stays empty.
        var tckFld = tsk.customFields.FirstOrDefault(f => f.key.ToLower() == "tickets");
        if (tckFld != null) 
            tikt = tckFld.value;

        using var ctx = GetDB_IDE_AllegroCentralContext(connectionString);

        // pickupTask selects type 'P', otherwise 'D', the same codes the query methods filter on.
        var tof = ctx.TasksOnFleet.FirstOrDefault(f => f.tof_CodigoB2BCliente == bcl.CodigoB2BCliente && f.tof_Type == (tsk.pickupTask ? 'P' : 'D') && f.tof_DateCreation.Date == DateTime.Now.Date);
        if (tof == null)
        {
            OfTaskID = Guid.NewGuid();
            tof = new TaskOnFleet
            {
                tof_Id = (Guid)OfTaskID,
                tof_CodigoB2BCliente = bcl.CodigoB2BCliente,
                tof_DateCreation = DateTime.Now,
                tof_OfTeamId = bcl.TeamId,
                tof_Type = tsk.pickupTask ? 'P' : 'D',
                tof_Tickets = tikt,
                tof_OfDestId = tsk.destination.id,
                tof_OfTaskId = tsk.id,
                tof_WorkerName = bcl.WorkerName,
                tof_CodigoLoja = bcl.CodigoLoja,
            };
            ctx.TasksOnFleet.Add(tof);
            ctx.SaveChanges();
        }
        return OfTaskID;
    }

    public void UpdateB2BClienteDestId(B2BCliente bcl, string DestId, ApiKeyMem ak)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;

        using (var ctx = GetDB_IDE_AllegroCentralContext(connectionString))
        {
            // EF Core sends the interpolated values as parameters; the update goes straight to the
            // database, so the bcl object passed in keeps its old destination id.
            ctx.Database.ExecuteSql($"update B2BCliente set bcl_OnFleetDestinationId = {DestId} where bcl_Codigo={bcl.bcl_Codigo}");
        }

    }

    public void UpdateIdTofOnTickets(ApiKeyMem ak, List<GrOfTckB2B2Send> lsql)
    {
        FranquiaMem fak = franquias.AllCountriesCS[ak.Country];
        var connectionString = fak.CS;

        // Without a shop code on the key, no tickets are linked.
        if (ak.CodigoLoja != null)
        {
            using (var ctx = GetDB_IDE_AllegroCentralContext(connectionString))
            {
                foreach (var f in lsql)
                {
                    foreach (var t in f.Tickets)
                    {
                        // Each ticket is reloaded by shop, series and number and linked to its
                        // group's task id; tickets not found are skipped.
                        var tit = ctx.Tickets.FirstOrDefault(f => f.tck_CodigoLoja == ak.CodigoLoja.Value && f.tck_Serie == t.Ticket.tck_Serie && f.tck_Numero == t.Ticket.tck_Numero);
                        if (tit != null)
                            tit.tck_IdTaskOnFleet = f.IdOfTask;
                    }
                }
                // All links are written in one SaveChanges after the loops.
                ctx.SaveChanges();
            }
        }
    }
}
