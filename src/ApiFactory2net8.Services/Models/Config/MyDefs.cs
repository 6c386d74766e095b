/*
 * Settings holders. MyDefs keeps connection-string names, which the database services resolve
 * through GetConnectionString, plus OnFleet values. UploaderDefs supplies a default base folder.
 */
namespace ApiFactory2net8.Services.Models.Config
{
  public class MyDefs
  {
    public string UsedCS { get; set; }
    public string UsedCSMaestro { get; set; }

    public string UsedCSUpdate { get; set; }
    public string UsedCSLogs { get; set; }

    public string OnFleetApiKey { get; set; }
    public string OnFleetUrl { get; set; }
  }



  public class UploaderDefs
  {
    public string BaseFolder{ get; set; } = "C:\\temp\\Publish\\Published";
  }
}
