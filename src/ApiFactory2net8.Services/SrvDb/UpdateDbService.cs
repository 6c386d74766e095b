/*
 * Reads and writes update-release records in the update database, and reads per-shop update
 * settings from a franchise database. Each method opens its own short-lived context from
 * connection strings resolved once in the constructor, so no tracked entities are shared between
 * calls. For a project, the active release with the highest atu_Codigo counts as the latest. Files
 * belong to a release through aar_CodigoAtualizacao and are matched by name ignoring case, so
 * uploading the same name again updates the existing row.
 */
using _5net.DB.Models.Cen.DCI_Update5net;
using _5net.DB.Models.Cen.Providers;
using System.Collections.Generic;
using System.Net.WebSockets;
using _5net.DB.Models.Cen.Maestro;

using System.Reflection;
using _5net8.ApiCalls.Models.Base;

using System.Text.Json;

using System.Text.Json.Nodes;
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using ApiFactory2net8.Services.Extensions;
using ApiFactory2net8.Services.Models;
using ApiFactory2net8.Services.Models.Config;
using ApiFactory2net8.Services.Stores;
using ApiFactory2net8.Services.SrvDb;
using ApiFactory2net8.Services.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ApiFactory2net8.Services.SrvDb
{
    public class UpdateDbService : BaseDbService
  {
    private readonly AuthStore authStore;
    private readonly FactTokenService factTokenService;
    private readonly IOptions<MyDefs> mydefs;
    private readonly IConfiguration cfg;
    private readonly IFranquiaStore franqStore;


    /// <summary>
    /// cs points at the update database and csM at Maestro. GetUpdateDetailsAsync also rewrites csM
    /// per franchise.
    /// </summary>
    private readonly string cs;
    private readonly string csM;

    /// <summary>
    /// The configured update connection-string name is logged before lookup. A name missing from
    /// configuration leaves the field null rather than failing here.
    /// </summary>
    public UpdateDbService(ILogger<BaseDbService> logger, IFranquiaStore franqStore, AuthStore authStore, FactTokenService factTokenService, IOptions<MyDefs> mydefs, IConfiguration cfg) : base(logger, null)
    {
      this.authStore = authStore;
      this.factTokenService = factTokenService;
      this.mydefs = mydefs;
      this.cfg = cfg;
      this.franqStore = franqStore;
      logger.LogInformation(mydefs.Value.UsedCSUpdate);
      cs = cfg.GetConnectionString(mydefs.Value.UsedCSUpdate)!;
      csM = cfg.GetConnectionString(mydefs.Value.UsedCSMaestro)!;
    }

    /// <summary>
    /// Inserts a new release built with SetId false, so atu_Codigo is 0 before saving. Returns the
    /// same instance that was added and saved.
    /// </summary>
    public async Task<_5net.DB.Models.Cen.DCI_Update5net.Atualizacao> CreateAtualizacao(_5net8.ApiCalls.Models.Update.Actualization actualization)
    {
      try
      {
        using (DCI_Update5netContext dc = GetDCI_Update5netContext(this.cs))
        {
          var x = actualization.GetFromActualizacao();
          await dc.Atualizacaos.AddAsync(x);
          await dc.SaveChangesAsync();
          return x;
        }
      }
      catch (Exception ex) { throw ex; }
    }


    /// <summary>
    /// Returns the active release (atu_Ativo "1") with the highest atu_Codigo for the project, or
    /// null if there is none. For example, with release 5 active and release 7 inactive, release 5
    /// is returned.
    /// </summary>
    public async Task<_5net.DB.Models.Cen.DCI_Update5net.Atualizacao?> GetLastAtualizacao(int IdProject)
    {
      _5net.DB.Models.Cen.DCI_Update5net.Atualizacao? a = null;
      try
      {
        using (DCI_Update5netContext dc = GetDCI_Update5netContext(this.cs))
        {
          a = await dc.Atualizacaos.Where(f => f.atu_CodigoProjeto == IdProject && f.atu_Ativo == "1").OrderByDescending(f => f.atu_Codigo).FirstOrDefaultAsync();
          if (a != null)
          {
            // Files are loaded by a second query and appended to Arquivos before the context is
            // disposed, so callers receive them without further database access.
            var Arquivos = a.Arquivos;
            var vals = await dc.AtualizacaoArquivos.Where(f => f.aar_CodigoAtualizacao == a.atu_Codigo).ToListAsync();
            Arquivos.AddRange(vals);
          }
        }
      }
      catch (Exception ex) { throw ex; }
      return a;
    }


    /// <summary>
    /// Loads the same way as GetLastAtualizacao, but by release key and regardless of atu_Ativo.
    /// With LoadFiles false, the release is returned without querying its files.
    /// </summary>
    public async Task<_5net.DB.Models.Cen.DCI_Update5net.Atualizacao?> GetAtualizacao(int IdAct, bool LoadFiles = true)
    {
      _5net.DB.Models.Cen.DCI_Update5net.Atualizacao? a = null;
      try
      {
        using (DCI_Update5netContext dc = GetDCI_Update5netContext(this.cs))
        {
          a = await dc.Atualizacaos.Where(f => f.atu_Codigo == IdAct).FirstOrDefaultAsync();
          if (LoadFiles && a != null)
          {
            var Arquivos = a.Arquivos;
            var vals = await dc.AtualizacaoArquivos.Where(f => f.aar_CodigoAtualizacao == a.atu_Codigo).ToListAsync();
            Arquivos.AddRange(vals);
          }
        }
      }
      catch (Exception ex) { throw ex; }
      return a;
    }


    /// <summary>
    /// Inserts or updates a file on the project's latest active release. When no active release
    /// exists, it writes nothing and returns null.
    /// </summary>
    public async Task<_5net.DB.Models.Cen.DCI_Update5net.AtualizacaoArquivo?> InsUpdProjFile(int IdProject, string fn, DateTime fdate, int size, string? version)
    {
      AtualizacaoArquivo? aa = null;
      try
      {
        using (DCI_Update5netContext dc = GetDCI_Update5netContext(this.cs))
        {

          var a = await dc.Atualizacaos.Where(f => f.atu_CodigoProjeto == IdProject && f.atu_Ativo == "1").OrderByDescending(f => f.atu_Codigo).FirstOrDefaultAsync();

          if (a != null)
          {

            // The name comparison ignores case, so "App.dll" updates an existing "app.dll" row.
            // The stored name is kept, while date, version and size are overwritten.
            aa = await dc.AtualizacaoArquivos.Where(f => f.aar_CodigoAtualizacao == a.atu_Codigo && f.aar_arquivo.ToLower() == fn.ToLower()).FirstOrDefaultAsync();
            if (aa == null)
            {
              aa = new AtualizacaoArquivo()
              {
                aar_arquivo = fn,
                aar_CodigoAtualizacao = a.atu_Codigo
              };
              dc.AtualizacaoArquivos.Add(aa);
            }
            aa.aar_DataModificacao = fdate;
            aa.aar_Versao = version;
            aa.aar_TamanhoArquivo = size;
            // One save covers both a newly added row and the changes to an already tracked
            // existing row.
            dc.SaveChanges();
          }
        }
      }
      catch (Exception ex) { throw ex; }
      return aa;
    }

    /// <summary>
    /// Same insert-or-update as InsUpdProjFile, but on the release whose key equals act.atu_Codigo,
    /// whether active or not. Only act's key is read.
    /// </summary>
    public async Task<_5net.DB.Models.Cen.DCI_Update5net.AtualizacaoArquivo?> InsUpdActFile(_5net.DB.Models.Cen.DCI_Update5net.Atualizacao act, string fn, DateTime fd, int size, string? version)
    {
      _5net.DB.Models.Cen.DCI_Update5net.AtualizacaoArquivo? aa = null;
      try
      {
        using (DCI_Update5netContext dc = GetDCI_Update5netContext(this.cs))
        {

          var a = await dc.Atualizacaos.Where(f=>f.atu_Codigo == act.atu_Codigo).FirstOrDefaultAsync();

          if (a != null)
          {

            aa = await dc.AtualizacaoArquivos.Where(f => f.aar_CodigoAtualizacao == a.atu_Codigo && f.aar_arquivo.ToLower() == fn.ToLower()).FirstOrDefaultAsync();
            if (aa == null)
            {
              aa = new AtualizacaoArquivo()
              {
                aar_arquivo = fn,
                aar_CodigoAtualizacao = a.atu_Codigo
              };
              dc.AtualizacaoArquivos.Add(aa);
            }
            aa.aar_DataModificacao = fd;
            aa.aar_Versao = version;
            aa.aar_TamanhoArquivo = size;
            dc.SaveChanges();
          }
        }
      }
      catch (Exception ex) { throw ex; }
      return aa;
    }


    // Deve ser enviado o codigoLoja, pois de acordo com a unidade (Franquia) é que será definido o banco de dados corrente para realizar
    // as operações de consulta / manutenção de dados.
    public async Task<UpdDetails> GetUpdateDetailsAsync(int codigoLoja)
    {

      // Stays null, and is returned as null, when the shop's unit or franchise is not found in
      // Maestro.
      UpdDetails? ret = null;

      // campos a serem exibidos no app, para atualização.
      List<string> lst = new List<string>() { "HoraAutalizacaoInicial01", "HoraAutalizacaoInicial02",
                                              "HoraAutalizacaoFinal01", "HoraAutalizacaoFinal02",
                                              "AtualizacaoAutomatica", "NAOATUALIZAVERSAO"};


      // obtem as propriedades de UpdDetails, cujos valores são lidos de Customizacao.
      PropertyInfo[] props = typeof(UpdDetails).GetProperties();


      using (DB_IDE_MaestroContext dc = GetDB_IDE_MaestroContext(this.csM))
      {
        
        var uni = dc.Unidades.FirstOrDefault(f => f.uni_Codigo == codigoLoja);
        Franquia fra = null;
        if (uni != null) fra = dc.Franquia.FirstOrDefault(f => f.fra_Codigo == uni.uni_CodigoFranquia);
        if (fra != null)
        {
          // The franchise database connection string is the Maestro string with its database-name
          // text replaced by fra_BancoDados.
          var csc = csM.Replace("DB_IDE_Maestro", fra.fra_BancoDados);
          using var dcc = new DB_IDE_AllegroCentralContext(csc);
          ret = new UpdDetails();
          // Every UpdDetails property is visited, including IsShopReleased, with one Customizacao
          // query each.
          foreach (var prop in props)
          {
            // cst_Campo is matched to the property name ignoring case, so
            // "horaautalizacaoinicial01" fills HoraAutalizacaoInicial01; the first matching row is
            // used.
            var cst = await dcc.Customizacaos.Where(f => f.cst_Campo.ToUpper() == prop.Name.ToUpper()).FirstOrDefaultAsync();
            if (cst!=null)
            {
              try
              {
                // The value is assigned by reflection. An assignment the property's type rejects
                // is ignored, leaving that property at its default.
                prop.SetValue(ret, cst.cst_Conteudo);
              }
              catch (Exception) { }
            }
          }

          // IsShopReleased is set after the loop, overriding anything the loop assigned to it. It
          // is true when at least one Release_Shop_Versions row for this shop has rsv_Release
          // true.
          int cnt = dcc.Release_Shop_Versions.Count(f => f.rsv_IDShop == codigoLoja && f.rsv_Release == true);
          ret.IsShopReleased = cnt > 0;
        }

      }
      return ret;
    }

    
  }



  /// <summary>
  /// Property names double as the Customizacao field names that GetUpdateDetailsAsync looks up, so
  /// renaming a property stops it from being filled.
  /// </summary>
  public class UpdDetails {
    public string? HoraAutalizacaoInicial01 { get; set; }
    public string? HoraAutalizacaoInicial02 { get; set; }
    public string? HoraAutalizacaoFinal01 { get; set; }
    public string? HoraAutalizacaoFinal02 { get; set; }
    public string? AtualizacaoAutomatica { get; set; }
    public string? NAOATUALIZAVERSAO { get; set; }
    public bool IsShopReleased { get; set; }
  }


}
