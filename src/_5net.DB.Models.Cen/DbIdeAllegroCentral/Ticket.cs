/*
 * Ticket entity classes with composite keys. Each child's key begins with its parent's key columns
 * in the same order, and the context joins them on that prefix. For example, service 7 on item 3
 * of ticket (tck_CodigoLoja 5, tck_Serie 1, tck_Numero 42) has the TicketPecaServico key (5, 1,
 * 42, 3, 7). TicketPecaObservacaoDefeito has no DbSet and enters the model through TicketPeca's
 * navigation.
 */
using Microsoft.EntityFrameworkCore;

namespace _5net.DB.Models.Cen.DbIdeAllegroCentral
{
    [PrimaryKey(nameof(tck_CodigoLoja), nameof(tck_Serie), nameof(tck_Numero))]
    public class Ticket
    {
        public int tck_CodigoLoja { get; set; }
        public int tck_Serie { get; set; }
        public int tck_Numero { get; set; }
        /// <summary>
        /// This is a plain int with no configured relationship to B2BCliente.
        /// </summary>
        public int tck_CodigoClienteB2B { get; set; }
        public int? tck_TotalPecas { get; set; }
        public DateTime? tck_DataEntregaUltimaPeca { get; set; }
        /// <summary>
        /// It holds a Guid like TaskOnFleet.tof_Id, but the model does not link the two.
        /// </summary>
        public Guid? tck_IdTaskOnFleet { get; set; }

        /// <summary>
        /// It is filled only when loaded with Include; otherwise it stays the empty list.
        /// </summary>
        public List<TicketPeca> TicketPecas { get; set; } = [];
    }

    [PrimaryKey(nameof(tkp_CodigoLoja), nameof(tkp_NumeroSerie), nameof(tkp_NumeroTicket), nameof(tkp_NumeroItem))]
    public class TicketPeca
    {
        public int tkp_CodigoLoja { get; set; }
        public int tkp_NumeroSerie { get; set; }
        public int tkp_NumeroTicket { get; set; }
        public int tkp_NumeroItem { get; set; }
        public int tkp_CodigoPeca { get; set; }
        public decimal? tkp_Quantidade { get; set; }
        public string? tkp_Status { get; set; }
        public string? tkp_ReserveBloquante { get; set; }
        public string? tkp_Comment { get; set; }
        public string? tkp_TagBarreCode { get; set; }
        public DateTime? tkp_DataDisponibilizacao { get; set; }
        public DateTime? tkp_DataEntrega { get; set; }

        /// <summary>
        /// It is joined on tkp_CodigoPeca to pea_Codigo. Because that int cannot be null, EF Core
        /// treats the relationship as required.
        /// </summary>
        public Peca? Peca { get; set; }
        public List<TicketPecaServico> TicketPecaServicos { get; set; } = [];
        public List<TicketPecaObservacaoDefeito> TicketPecaObservacaoDefeitos { get; set; } = [];
    }

    [PrimaryKey(nameof(tps_CodigoLoja), nameof(tps_NumeroSerie), nameof(tps_NumeroTicket), nameof(tps_NumeroItem), nameof(tps_CodigoServico))]
    public class TicketPecaServico
    {
        public int tps_CodigoLoja { get; set; }
        public int tps_NumeroSerie { get; set; }
        public int tps_NumeroTicket { get; set; }
        public int tps_NumeroItem { get; set; }
        public int tps_CodigoServico { get; set; }
        public string? tps_TipoMedida { get; set; }
        /// <summary>
        /// Measures here are double, while PFOrderDetailService uses decimal, so copying between
        /// them needs a conversion.
        /// </summary>
        public double? tps_Medida1 { get; set; }
        public double? tps_Medida2 { get; set; }
        public double? tps_VolumeQuiloPorPrecificacao { get; set; }
        public decimal? tps_PrecoUnitario { get; set; }
        public decimal? tps_ValorOriginalTabela { get; set; }
        public string? tps_Status { get; set; }

        public Servico? Servico { get; set; }
    }

    [PrimaryKey(nameof(tpo_CodigoLoja), nameof(tpo_NumeroSerie), nameof(tpo_NumeroTicket), nameof(tpo_NumeroItem), nameof(tpo_CodigoObservacaoDefeito))]
    public class TicketPecaObservacaoDefeito
    {
        public int tpo_CodigoLoja { get; set; }
        public int tpo_NumeroSerie { get; set; }
        public int tpo_NumeroTicket { get; set; }
        public int tpo_NumeroItem { get; set; }
        public int tpo_CodigoObservacaoDefeito { get; set; }
    }
}
