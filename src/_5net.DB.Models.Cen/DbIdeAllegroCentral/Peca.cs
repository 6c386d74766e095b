/*
 * Catalogue entity classes of DB_IDE_AllegroCentralContext. Peca and Servico are the targets of
 * TicketPeca.Peca and TicketPecaServico.Servico. No other relationships are configured, so the
 * code columns in the remaining classes are plain values. By EF Core convention, single int keys
 * marked only [Key] become SQL Server identity columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace _5net.DB.Models.Cen.DbIdeAllegroCentral
{
    public class Peca
    {
        /// <summary>
        /// DatabaseGeneratedOption.None turns identity off. The caller sets pea_Codigo before
        /// insert, and two new rows left at 0 clash.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int pea_Codigo { get; set; }
        public int pea_CodigoEmpresaLoja { get; set; }
        public string? pea_Nome { get; set; }
        public string? pea_CodigoInterno { get; set; }
        public string? pea_CodigoUniversal { get; set; }
        public int? pea_CodigoFamilia { get; set; }
        public int? pea_PctOcupacaoCabideiro { get; set; }
        public string? pea_Imagem { get; set; }
        public string? pea_TipoMedida { get; set; }
        public string? pea_PermitePecaSemMedidaExata { get; set; }
        public int? pea_CodigoProdutoVinculado { get; set; }
    }

    public class Servico
    {
        /// <summary>
        /// The same rule as Peca applies: the caller sets svr_Codigo.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int svr_Codigo { get; set; }
        public int svr_CodigoEmpresaLoja { get; set; }
        public string? svr_Nome { get; set; }
        public string? svr_CodigoInterno { get; set; }
        public string? svr_CodigoUniversal { get; set; }
        public int svr_CodigoGrupo { get; set; }
        /// <summary>
        /// With no precision configured, EF Core maps decimals to SQL Server's default
        /// decimal(18,2).
        /// </summary>
        public decimal? svr_PctImposto { get; set; }
        public string? svr_ImpostoInclusoPreco { get; set; }
    }

    public class PecaFamilia
    {
        [Key]
        public int pfa_Codigo { get; set; }
        public string? pfa_Nome { get; set; }
    }

    public class ServicoGrupo
    {
        [Key]
        public int sgr_Codigo { get; set; }
        public string? sgr_Nome { get; set; }
    }

    public class ObservacaoDefeito
    {
        [Key]
        public int obd_Codigo { get; set; }
        public string? obd_Nome { get; set; }
    }

    public class CategoryMobile
    {
        /// <summary>
        /// There is no [Key] attribute; EF Core's convention picks the property named ID as the
        /// key.
        /// </summary>
        public int ID { get; set; }
        public string? LibelleCat { get; set; }
    }

    public class Additionnal_Language
    {
        [Key]
        public int adl_ID { get; set; }
        public string? adl_Code { get; set; }
        /// <summary>
        /// These are nullable codes with no configured relationship, so the model adds no foreign
        /// key for them.
        /// </summary>
        public int? adl_CodePea { get; set; }
        public int? adl_CodeSvr { get; set; }
        public int? adl_CodeRes { get; set; }
        public int? adl_codeGroupArticle { get; set; }
        public string? Description { get; set; }
    }

    public class TagsArticle
    {
        [Key]
        public int tag_ID { get; set; }
        public int tag_IDShop { get; set; }
        public string? tag_BarreCode { get; set; }
        public int? tag_IDBrand { get; set; }
        public int? tag_IDColor { get; set; }
        public int? tag_IDSize { get; set; }
        public string? tag_Comment { get; set; }
    }
}
