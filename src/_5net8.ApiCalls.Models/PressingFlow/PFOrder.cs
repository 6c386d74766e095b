/*
 * Order models in PressingFlow form. PFOrder holds customer fields, item details with their
 * services and reserve numbers, and cover strings. PFB2BClient is a short client record with an
 * optional price list.
 */
using _5net8.Utils.Models;

namespace _5net8.ApiCalls.Models.PressingFlow
{
    public class PFOrder : SerialCloneObj
    {
        public int ID_OrderPeressingFlow { get; set; }
        public int ID_Shop { get; set; }
        public int ID_Client5asec { get; set; }
        public int ID_PriceList { get; set; }
        /// <summary>
        /// ID_Status is the only nullable id; the others stay 0 when not set.
        /// </summary>
        public int? ID_Status { get; set; }
        public int ID_Source { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public string? OrderNotes { get; set; }
        public string? FactoryClientCards { get; set; }
        public string? LogisticRoute { get; set; }
        public List<PFOrderDetail> Details { get; set; } = [];
        public List<string> Covers { get; set; } = [];
    }

    public class PFOrderDetail
    {
        public int ItemNr { get; set; }
        public int ID_Article { get; set; }
        public int Qty { get; set; }
        public string? Status { get; set; }
        public string? BlockingReserve { get; set; }
        public string? FreeReserve { get; set; }
        public List<PFOrderDetailService> Services { get; set; } = [];
        public List<int> Reserves { get; set; } = [];
    }

    public class PFOrderDetailService
    {
        public int ID_Service { get; set; }
        public string? UM { get; set; }
        /// <summary>
        /// Measure1 and Measure2 are non-nullable decimals, while TicketPecaServico stores nullable
        /// doubles, so copying from it needs a conversion and a value for null.
        /// </summary>
        public decimal Measure1 { get; set; }
        public decimal Measure2 { get; set; }
        public decimal? Price { get; set; }
    }

    public class PFB2BClient
    {
        public int Codigo { get; set; }
        /// <summary>
        /// This is nullable, so a client may have no price list; CardBarCode and Name start as
        /// empty strings.
        /// </summary>
        public int? CodigoPriceList { get; set; }
        public string CardBarCode { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
