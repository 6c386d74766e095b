/*
 * Plain models for the login flow. NLoginRequest goes to the auth service, TokenResponse returns
 * both tokens, and TokenDetails holds the name, country and role read from the access token's
 * claims.
 */
namespace _5net8.ApiCalls.Models.Base
{
    /// <summary>What the API host reads from a token's claims.</summary>
    public class TokenDetails
    {
        public string Name { get; set; } = "";
        public string Country { get; set; } = "";
        public string Role { get; set; } = "";
    }

    public class ApiKeyMem
    {
        public int ID { get; set; }
        public string KeyValue { get; set; } = "";
        public string? Description { get; set; }
        public string Country { get; set; } = "";
        public string? Role { get; set; }
        public int? CodigoLoja { get; set; }
        public string? DbName { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// As in the ApiKey entity, the start date is optional but the end date is not.
        /// </summary>
        public DateTime EndDate { get; set; }
    }

    public class TokenMem
    {
    }

    public class TokenResponse
    {
        public string accessToken { get; set; } = "";
        public string refreshToken { get; set; } = "";
    }

    public class NLoginRequest
    {
        public string ApiKey { get; set; } = "";
        public string Country { get; set; } = "";
        public string? Name { get; set; }
    }
}
