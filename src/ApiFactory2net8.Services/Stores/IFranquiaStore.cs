using _5net.DB.Models.Cen.Providers;
using ApiFactory2net8.Services.Models.Config;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using _5net.DB.Models.Cen.Maestro;
using System.Reflection.Metadata.Ecma335;

namespace ApiFactory2net8.Services.Stores
{
    public interface IFranquiaStore
  {
    Dictionary<string, FranquiaMem> AllCountriesCS { get; set; }
    bool CountyExists(string Country); // determina se empty é true, senao se contém o nome passado em AllCountriesCS
    /// <summary>
    /// Null when the country has no connection string.
    /// </summary>
    string? GetConnectionStringByCountry(string Country);
  }

}
