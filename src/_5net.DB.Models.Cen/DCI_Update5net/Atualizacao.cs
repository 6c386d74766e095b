/*
 * EF Core entity classes for DCI_Update5netContext, each mapped to a table named after its class.
 * Arquivos is [NotMapped], so EF Core neither loads nor saves it and the caller fills it.
 * aar_CodigoAtualizacao is a plain int with no configured relationship, so the model does not join
 * the two tables.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace _5net.DB.Models.Cen.DCI_Update5net
{
    public class Atualizacao
    {
        [Key]
        public int atu_Codigo { get; set; }
        public string? atu_Ativo { get; set; }
        public string? atu_Obrigatoria { get; set; }
        public DateTime? atu_Data { get; set; }
        public int atu_CodigoOperador { get; set; }
        public int atu_CodigoProjeto { get; set; }
        public string? atu_AppVersion { get; set; }
        public string? atu_MainApp { get; set; }

        [NotMapped]
        public List<AtualizacaoArquivo> Arquivos { get; set; } = [];
    }

    public class AtualizacaoArquivo
    {
        [Key]
        public int aar_Codigo { get; set; }
        public int aar_CodigoAtualizacao { get; set; }
        public string aar_arquivo { get; set; } = "";
        public DateTime aar_DataModificacao { get; set; }
        public int? aar_TamanhoArquivo { get; set; }
        public string? aar_Versao { get; set; }
        public string? aar_Pasta { get; set; }
    }
}
