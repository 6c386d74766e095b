/*
 * Request models for order calls. OsiCreateOrderCall creates an order with customer fields and
 * services, and OsiOrderUpdateSend sends item details for an orderId, each detail with its own
 * services.
 */
namespace _5net8.ApiCalls.Models.Osiris
{
    public class OsiCreateOrderCall
    {
        public int orderId { get; set; }
        public string? firstName { get; set; }
        public string? lastName { get; set; }
        public string? email { get; set; }
        public string? phone { get; set; }
        public string? publicId { get; set; }
        public string? logisticRoute { get; set; }
        public string? orderNotes { get; set; }
        public List<Service> services { get; set; } = [];
    }

    public class OsiOrderUpdateSend
    {
        public int orderId { get; set; }
        public List<OsiOrderDetail> orderDetails { get; set; } = [];
    }

    public class OsiOrderDetail
    {
        public int idArticle5net { get; set; }
        public string? itemName { get; set; }
        public string? itemComment { get; set; }
        public string? reservations { get; set; }
        public int? idBrand { get; set; }
        public int? idColour { get; set; }
        public int? idSize { get; set; }
        public int? idTag { get; set; }
        public List<Service> services { get; set; } = [];
    }

    public class Service
    {
        public int idService5net { get; set; }
        public string? serviceName { get; set; }
        /// <summary>
        /// price is an int, unlike the decimal prices of the entity classes, so a decimal amount
        /// must be converted before it is set.
        /// </summary>
        public int price { get; set; }
        public string? name { get; set; }
        public string? comment { get; set; }
    }
}
