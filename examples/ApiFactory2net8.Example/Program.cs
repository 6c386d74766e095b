// The part of an API host that the library needs: its settings, its services registered, a login by API key,
// then the country's B2B clients and price lists. Usage: ApiFactory2net8.Example <api key> <country>
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models.Base;
using ApiFactory2net8.Services.Abstractions;
using ApiFactory2net8.Services.Models.Config;
using ApiFactory2net8.Services.SrvDb;
using ApiFactory2net8.Services.Stores;
using ApiFactory2net8.Services.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

// Both the API key and the country are needed. With fewer arguments the program exits with code 2
// before reading any settings, and extra arguments are ignored.
if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: ApiFactory2net8.Example <api key> <country>");
    return 2;
}

// The file is read from the program's own folder, not the working directory, and it must exist
// because it is not added as optional.
var cfg = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
// Runs before any service is built or any token is checked; the signature check below reads
// SecretsStore.SecretKeyBytes.
SecretsStore.Load(cfg);
using var sp = new ServiceCollection()
    .AddLogging(b => b.AddConsole().SetMinimumLevel(LogLevel.Warning))
    .AddSingleton<IConfiguration>(cfg)
    .Configure<MyDefs>(cfg.GetSection("MyDefs"))
    .AddSingleton<IFranquiaStore>(_ => FranquiaStoreJSON.GetFromJson())
    .AddSingleton<AuthStore>()
    .AddSingleton<FactTokenService>()
    .AddScoped<IAuthService, AuthDbService>()
    .AddScoped<ClientDbService>()
    .AddScoped<PriceListDbService>()
    .BuildServiceProvider();

// The databases this example uses: the logs database of the API keys, and the country's franchise database.
var store = sp.GetRequiredService<IFranquiaStore>();
// EnsureCreated builds the database and its tables only when the database is missing or has no
// tables, and leaves an existing schema alone. The name of the connection string comes from
// MyDefs.UsedCSLogs.
using (var logs = new DB_IDE_LogsContext(cfg.GetConnectionString(sp.GetRequiredService<IOptions<MyDefs>>().Value.UsedCSLogs)!))
    logs.Database.EnsureCreated();
// An unknown country skips this step, but the login is still tried with that country.
if (store.CountyExists(args[1]))
    using (var franchise = new DB_IDE_AllegroCentralContext(store.GetConnectionStringByCountry(args[1])!))
        franchise.Database.EnsureCreated();

using var scope = sp.CreateScope();
TokenResponse? token;
try
{
    // Any exception from the login prints its message and ends the program with code 1.
    token = scope.ServiceProvider.GetRequiredService<IAuthService>().GetTokenForApiKey(new NLoginRequest { ApiKey = args[0], Country = args[1], Name = "example" });
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Login failed: {ex.Message}");
    return 1;
}

// What a host reads from the access token once its signature is checked.
var claims = new JwtSecurityTokenHandler().ValidateToken(token!.accessToken, new TokenValidationParameters
{
    IssuerSigningKey = new SymmetricSecurityKey(SecretsStore.SecretKeyBytes),
    ValidateIssuer = false,
    ValidateAudience = false,
}, out _);
// A missing claim becomes an empty string, so TokenDetails holds no nulls. ValidateToken sits
// outside the try, so a bad signature or an expired token ends the program with an unhandled
// exception.
var td = new TokenDetails
{
    Name = claims.FindFirst(ClaimTypes.Name)?.Value ?? "",
    Country = claims.FindFirst(ClaimTypes.Country)?.Value ?? "",
    Role = claims.FindFirst(ClaimTypes.Role)?.Value ?? "",
};
Console.WriteLine($"Access token:  {token.accessToken}");
Console.WriteLine($"Refresh token: {token.refreshToken}");
Console.WriteLine($"Logged in as {td.Name}, role {td.Role}, country {td.Country}");

Console.WriteLine("B2B clients:");
// Both queries use the TokenDetails read back from the token, not the command-line arguments.
foreach (var c in scope.ServiceProvider.GetRequiredService<ClientDbService>().GetB2BClients(td, false))
    Console.WriteLine($"  {c.Codigo} {c.Name} (price list {c.CodigoPriceList})");
Console.WriteLine("Price lists:");
foreach (var pl in scope.ServiceProvider.GetRequiredService<PriceListDbService>().GetPriceListsWeb(td, false))
    Console.WriteLine($"  {pl.Codigo} {pl.Name} (changed {pl.LastChangeDate} by {pl.UserWhoChanged})");
return 0;
