/*
 * Request and response models. The request carries only lojCodigoExterno; the response holds a
 * list of services, each pairing an item code and IdArticle with a service code and IdService.
 */
using _5net8.Utils.Models;

namespace _5net8.ApiCalls.Models.BusinessCentral
{
    public class BCTransactionValidatorParams : SerialCloneObj
    {
        public string? lojCodigoExterno { get; set; }
    }

    public class BCTransactionValidated
    {
        public List<BCTransactionValidatedService> service { get; set; } = [];
    }

    public class BCTransactionValidatedService
    {
        public string? itemCode { get; set; }
        public string? itemDescription { get; set; }
        public int IdArticle { get; set; }
        public string? serviceCode { get; set; }
        public string? serviceDescription { get; set; }
        public int IdService { get; set; }
    }
}
