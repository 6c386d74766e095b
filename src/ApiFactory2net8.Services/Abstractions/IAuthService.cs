using _5net8.ApiCalls.Models.Base;
using ApiFactory2net8.Services.Models.Config;
using ApiFactory2net8.Services.Models.Web;
using ApiFactory2net8.Services.Stores;
using ApiFactory2net8.Services.SrvDb;
using Microsoft.Extensions.Logging;
using System.Net.WebSockets;

namespace ApiFactory2net8.Services.Abstractions
{


  /// <summary>
  /// Classe que contém um conjunto de informações sobre o usuário que pegou a apikey, bem como, se está previamente logado.
  /// </summary>
  public interface IAuthService
  {

    /// <summary>
    /// Returns null when no refresh token is available.
    /// </summary>
    public string? GetRefreshToken();
    /// <summary>
    /// A null result means no token was issued. Name falls back to "app" when the caller omits it.
    /// </summary>
    public TokenResponse? GenerateTokenByRefreshToken(string RefreshToken, string Name = "app");


    /// <summary>
    /// Somente vai gerar o token caso a variável _previouslyLoggedUserRegistered ainda não tiver sido efetivado o UsedApiKey.
    /// Isto deverá ocorrer previamente à chamada de GetTokenForUsedApiKey.
    /// </summary>
    /// <param name="sApiKey"></param>
    /// <returns></returns>
    public ApiKeyMem? GetApiKey(string sApiKey, string CountryISO);


    /// <summary>
    /// The result is nullable, so callers must handle a login request that yields no token.
    /// </summary>
    public TokenResponse? GetTokenForApiKey(NLoginRequest loginRequest);


    public bool ApiKeyExists(string sApiKey);
  }

}
