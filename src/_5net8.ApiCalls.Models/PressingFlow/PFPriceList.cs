/*
 * Price-list models: PFPriceList with its TPSDetail items, and a short code-and-name shape that
 * PFPLShortWithGroup extends with a group code and PFService extends further with TauxTVA.
 */
namespace _5net8.ApiCalls.Models.PressingFlow
{
    public class PFPriceList
    {
        public int Codigo { get; set; }
        public string? Name { get; set; }
        public List<TPSDetail> Items { get; set; } = [];
    }

    public class TPSDetail
    {
        public int CodigoPeca { get; set; }
        public int CodigoServico { get; set; }
        public int? CodigoCategorieMobile { get; set; }
        public bool Default { get; set; }
        public bool PrixVariable { get; set; }
        public string? UM { get; set; }
        public decimal? Value { get; set; }
        public int Order { get; set; }
    }

    public class PFPLShort
    {
        public int Codigo { get; set; }
        public string? Name { get; set; }
    }

    /// <summary>
    /// Each subclass adds one nullable field, so a PFService can be used wherever a PFPLShort is
    /// expected.
    /// </summary>
    public class PFPLShortWithGroup : PFPLShort
    {
        public int? CodigoGroup { get; set; }
    }

    public class PFService : PFPLShortWithGroup
    {
        public decimal? TauxTVA { get; set; }
    }
}
