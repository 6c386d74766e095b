/*
 * Database service whose only addition is a settable list of TaskOnFleet items, initially null;
 * its constructor arguments pass straight to BaseDbService.
 */
using _5net.DB.Models.Cen.DbPais;
using ApiFactory2net8.Services.Models;
using ApiFactory2net8.Services.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ApiFactory2net8.Services.SrvDb
{

    public class TaskOnFleetDbS(ILogger<OrderDbService> logger, IFranquiaStore franquiaStore) : BaseDbService(logger, franquiaStore)
  {
    public List<TaskOnFleet>? Tasks { get; set; }
  }

}
