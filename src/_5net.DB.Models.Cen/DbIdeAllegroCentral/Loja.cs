/*
 * EF Core entity classes of DB_IDE_AllegroCentralContext, each mapped to a table named after its
 * class. Loja is the target of Order.Loja, joined on ord_ShopCodeProduction to loj_Codigo; the
 * context configures no relationships for the other classes.
 */
using System.ComponentModel.DataAnnotations;

namespace _5net.DB.Models.Cen.DbIdeAllegroCentral
{
    public class Loja
    {
        [Key]
        public int loj_Codigo { get; set; }
        public string? loj_CodigoExterno { get; set; }
        public DateTime? loj_DateMigrGC { get; set; }
        public bool? loj_ManagesB2B_BC { get; set; }
    }

    public class B2BCliente
    {
        [Key]
        public int bcl_Codigo { get; set; }
        public string? bcl_Nome { get; set; }
        public string? bcl_PrimeiroNome { get; set; }
        public string? bcl_CodigoBarras { get; set; }
        public int? bcl_CodigoTabelaPrecoServico { get; set; }
        public bool bcl_Concierge { get; set; }
        public string? bcl_DeliveryTour { get; set; }
        public string? bcl_DeliveryDOW { get; set; }
        public string? bcl_PickingDOW { get; set; }
        public string? bcl_OnFleetDestinationId { get; set; }
        public string? bcl_DeliveryCity { get; set; }
        public string? bcl_DeliveryStreet { get; set; }
        public string? bcl_DeliveryStreetNr { get; set; }
    }

    public class Customizacao
    {
        /// <summary>
        /// The key is a string that defaults to empty, so two new rows left without cst_Campo clash
        /// on the same key.
        /// </summary>
        [Key]
        public string cst_Campo { get; set; } = "";
        public string? cst_Conteudo { get; set; }
    }

    public class Release_Shop_Version
    {
        [Key]
        public int rsv_ID { get; set; }
        public int rsv_IDShop { get; set; }
        public bool rsv_Release { get; set; }
    }

    public class SincronizacaoLoja
    {
        /// <summary>
        /// There is no [Key] here: EF Core's convention takes the property named ID as the key and
        /// generates a Guid on add when it is left empty. szl_ID is a separate column, not the key.
        /// </summary>
        public Guid ID { get; set; }
        public int szl_CodigoLoja { get; set; }
        public string? szl_Prefixo { get; set; }
        public int szl_Codigo { get; set; }
        public int? szl_IdOther { get; set; }
        public DateTime szl_DateInsert { get; set; }
        public Guid? szl_ID { get; set; }
    }
}
