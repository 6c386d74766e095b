/*
 * EF Core entity classes for orders in DB_IDE_AllegroCentralContext. The context configures
 * Order.Ticket and Order.Loja, both through ord_ShopCodeProduction. OrdersDetails, Orders_Covers
 * and the detail-service pair are left to EF Core conventions; because their dependents declare no
 * foreign-key property, the conventions add shadow ones.
 */
using System.ComponentModel.DataAnnotations;

namespace _5net.DB.Models.Cen.DbIdeAllegroCentral
{
    public class Order
    {
        [Key]
        public int ord_ID { get; set; }
        public int? ord_IDExternal { get; set; }
        public int? ord_ShopCodeProduction { get; set; }
        public DateTime? ord_DateOrder { get; set; }
        public DateTime? ord_DateUpdate { get; set; }
        public int? ord_StateOrderID { get; set; }
        public int? ord_OrderTypeID { get; set; }
        public int? ord_OrderSourceID { get; set; }
        public string? ord_Comment { get; set; }
        public int? ord_IDCountryShop { get; set; }
        public int? ord_IDCustomerB2B { get; set; }
        public string? ord_customerName { get; set; }
        public int? ord_customerType { get; set; }
        public string? ord_DeliveryContact { get; set; }
        public string? ord_DeliveryAddress { get; set; }
        public int? ord_IDPriceListService { get; set; }
        public string? ord_Route { get; set; }
        public string? ord_BareCode { get; set; }
        public int? ord_NumSerieTicket { get; set; }
        /// <summary>
        /// Together with ord_ShopCodeProduction, these two columns form the three-part key of the
        /// linked Ticket. If any of the three is null, the order has no ticket.
        /// </summary>
        public int? ord_NumTicket { get; set; }
        public int? ord_IdStatTicketExportedToAPIServ { get; set; }
        public DateTime? ord_DateExportTicketToAPIServ { get; set; }

        public Ticket? Ticket { get; set; }
        public Loja? Loja { get; set; }
        /// <summary>
        /// The lists start empty, so an Order read without Include shows empty lists rather than
        /// null.
        /// </summary>
        public List<OrdersDetail> OrdersDetails { get; set; } = [];
        public List<Orders_Cover> Orders_Covers { get; set; } = [];
    }

    public class OrdersDetail
    {
        [Key]
        public int ordt_ID { get; set; }
        public int ordt_CodigoPeca { get; set; }
        public int? ordt_Quantity { get; set; }
        public decimal? ordt_TotalPrice { get; set; }

        public List<OrdersDetailsService> OrdersDetailsServices { get; set; } = [];
    }

    public class OrdersDetailsService
    {
        [Key]
        public int ods_ID { get; set; }
        public int ods_CodigoServico { get; set; }
        public decimal? ods_Price { get; set; }

        /// <summary>
        /// This is the only navigation pair between OrdersDetail and OrdersDetailsService, so EF
        /// Core treats it and OrdersDetailsServices as one relationship.
        /// </summary>
        public OrdersDetail? OrderDetail { get; set; }
    }

    public class Orders_Cover
    {
        [Key]
        public int ocv_ID { get; set; }
        public string? ocv_BarCode { get; set; }
    }
}
