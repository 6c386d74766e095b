/*
 * Entity classes for two contexts: Unidade and Franquia belong to DB_IDE_MaestroContext, and
 * ApiKey and ApiToken belong to DB_IDE_LogsContext, whose database the example creates. No
 * relationships are configured, so uni_CodigoFranquia and atk_ID_ApiKey are plain ints.
 */
using System.ComponentModel.DataAnnotations;

namespace _5net.DB.Models.Cen.Maestro
{
    public class Unidade
    {
        [Key]
        public int uni_Codigo { get; set; }
        public int uni_CodigoFranquia { get; set; }
        public string? uni_CodigoUniversal { get; set; }
    }

    public class Franquia
    {
        [Key]
        public int fra_Codigo { get; set; }
        public int fra_CodigoEmpresa { get; set; }
        public string fra_BancoDados { get; set; } = "";
        public string? fra_ConexaoAllegroNet { get; set; }
    }

    public class ApiKey
    {
        [Key]
        public int aky_ID { get; set; }
        /// <summary>
        /// Columns take the property name, so renaming aky_KeyVaue also renames its column and no
        /// longer matches an existing database.
        /// </summary>
        public string aky_KeyVaue { get; set; } = "";
        public string aky_CountryISO { get; set; } = "";
        public string? aky_Role { get; set; }
        public string? aky_Description { get; set; }
        /// <summary>
        /// The start is optional but the end is not, so every key row needs aky_EXP.
        /// </summary>
        public DateTime? aky_NBF { get; set; }
        public DateTime aky_EXP { get; set; }
    }

    public class ApiToken
    {
        [Key]
        public Guid atk_ID { get; set; }
        public int atk_ID_ApiKey { get; set; }
        public string? atk_Name { get; set; }
        public string? atk_CountryISO { get; set; }
        public DateTime atk_IAT { get; set; }
        public DateTime atk_NBF { get; set; }
        public DateTime atk_EXP { get; set; }
        public DateTime? atk_RefreshTokenIAT { get; set; }
        public DateTime? atk_RefreshTokenNBF { get; set; }
        public DateTime? atk_RefreshTokenEXP { get; set; }
    }
}
