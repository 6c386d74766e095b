/*
 * Reads a shop's migration date. The shop code is looked up as a unit in the Maestro database,
 * then as its franchise. A connection string for that franchise's own database is derived and
 * opened to read the Loja row. Null is returned when the unit, franchise or shop is missing.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using Microsoft.EntityFrameworkCore;
using _5net.DB.Models.Cen.Providers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ApiFactory2net8.Services.Models.Config;
using Microsoft.Extensions.Configuration;
using _5net.DB.Models.Cen.Maestro;
using ApiFactory2net8.Services.Stores;

namespace ApiFactory2net8.Services.SrvDb
{


  public class ShopDbService : BaseDbService
  {

    /// <summary>
    /// Maestro connection string, resolved once from the name in MyDefs. A name missing from
    /// configuration leaves it null.
    /// </summary>
    private readonly string csM;
    public ShopDbService(IOptions<MyDefs> mydefs, IConfiguration cfg, ILogger<BaseDbService> logger, IFranquiaStore franquiaStore) : base(logger, franquiaStore)
    {
      csM = cfg.GetConnectionString(mydefs.Value.UsedCSMaestro)!;
    }



    public DateTime? GetDateMigrationTo5netNext(int lojCodigo)
    {
      
      DateTime? dt = null;


      using (DB_IDE_MaestroContext dbm = GetDB_IDE_MaestroContext(this.csM))
      {

        var uni = dbm.Unidades.FirstOrDefault(f => f.uni_Codigo == lojCodigo);
        Franquia? fra = null;
        if (uni != null) fra = dbm.Franquia.FirstOrDefault(f => f.fra_Codigo == uni.uni_CodigoFranquia);


        if ( fra != null)
        {

          // The franchise database is reached by replacing the literal "DB_IDE_Maestro" in the
          // Maestro string with fra_BancoDados. If that text is absent, the string is left
          // unchanged and the query runs against the Maestro database.
          var csfra = csM.Replace("DB_IDE_Maestro", fra.fra_BancoDados);
          
          using DB_IDE_AllegroCentralContext dbv = new DB_IDE_AllegroCentralContext(csfra);


          // migração 5net next
          Loja? loj = dbv.Lojas.FirstOrDefault(f => f.loj_Codigo == lojCodigo);
          if (loj != null)
            dt = loj.loj_DateMigrGC;

        }
      }

      return dt;
    }

  }
}
