/*
 * Price-list entity classes whose composite keys come from [PrimaryKey], in the order the names
 * are listed. The context joins Items to their table on (tsi_CodigoEmpresaLoja,
 * tsi_CodigoTabelaPrecoServico) against (tps_CodigoEmpresaLoja, tps_Codigo).
 * TabelaPrecoServicoOrdenacaoPeca and LogAlteracaoTabelaServico are not linked.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace _5net.DB.Models.Cen.DbIdeAllegroCentral
{
    [PrimaryKey(nameof(tps_CodigoEmpresaLoja), nameof(tps_Codigo))]
    public class TabelaPrecoServico
    {
        public int tps_CodigoEmpresaLoja { get; set; }
        public int tps_Codigo { get; set; }
        public string? tps_Nome { get; set; }
        public bool? tps_Home { get; set; }

        public List<TabelaPrecoServicoItem> Items { get; set; } = [];
    }

    /// <summary>
    /// There is one row per tsi_CodigoEmpresaLoja, table, tsi_CodigoPeca and tsi_CodigoServico.
    /// Adding the same pair of codes twice to one table breaks the key.
    /// </summary>
    [PrimaryKey(nameof(tsi_CodigoEmpresaLoja), nameof(tsi_CodigoTabelaPrecoServico), nameof(tsi_CodigoPeca), nameof(tsi_CodigoServico))]
    public class TabelaPrecoServicoItem
    {
        public int tsi_CodigoEmpresaLoja { get; set; }
        public int tsi_CodigoTabelaPrecoServico { get; set; }
        public int tsi_CodigoPeca { get; set; }
        public int tsi_CodigoServico { get; set; }
        public int? tsi_ID_MobileCategory { get; set; }
        public string? tsi_ServicoPadrao { get; set; }
        public string? tsi_TipoMedida { get; set; }
        public string? tsi_ConfirmaPrecoLoja { get; set; }
        public decimal? tsi_Valor { get; set; }

        /// <summary>
        /// This is not mapped, so EF Core never fills it. The target's key has no
        /// tsi_CodigoEmpresaLoja column.
        /// </summary>
        [NotMapped]
        public TabelaPrecoServicoOrdenacaoPeca? TabelaPrecoServicoOrdenacaoPeca { get; set; }
    }

    [PrimaryKey(nameof(tpo_CodigoTabelaPrecoServico), nameof(tpo_CodigoPeca))]
    public class TabelaPrecoServicoOrdenacaoPeca
    {
        public int tpo_CodigoTabelaPrecoServico { get; set; }
        public int tpo_CodigoPeca { get; set; }
        public int tpo_Ordenacao { get; set; }
    }

    /// <summary>
    /// lts_DataLog is part of the key, so two log rows for the same table at the same DateTime
    /// clash.
    /// </summary>
    [PrimaryKey(nameof(lts_CodigoEmpresaLoja), nameof(lts_CodigoTabelaPrecoServico), nameof(lts_DataLog))]
    public class LogAlteracaoTabelaServico
    {
        public int lts_CodigoEmpresaLoja { get; set; }
        public int lts_CodigoTabelaPrecoServico { get; set; }
        public DateTime lts_DataLog { get; set; }
        public string? lts_NomeOperadorOperouAcorde { get; set; }
    }

    /// <summary>
    /// Keyless: EF Core neither tracks nor saves it, so rows only come from queries. The context
    /// maps it to no table.
    /// </summary>
    [Keyless]
    public class PlDefWeb
    {
        public int Codigo { get; set; }
        public string? Name { get; set; }
        public DateTime? LastChangeDate { get; set; }
        public string? UserWhoChanged { get; set; }
    }
}
