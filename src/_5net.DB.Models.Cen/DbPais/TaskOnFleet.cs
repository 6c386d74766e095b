/*
 * One EF Core entity, exposed by DB_IDE_AllegroCentralContext as TasksOnFleet and stored in table
 * TaskOnFleet. EF Core generates its Guid key on add when the key is left empty. tof_Type is a
 * char, stored as a single character.
 */
using System.ComponentModel.DataAnnotations;

namespace _5net.DB.Models.Cen.DbPais
{
    public class TaskOnFleet
    {
        [Key]
        public Guid tof_Id { get; set; }
        public int tof_CodigoB2BCliente { get; set; }
        public int? tof_CodigoLoja { get; set; }
        public char tof_Type { get; set; }
        public DateTime tof_DateCreation { get; set; }
        public DateTime? tof_DateUpdate { get; set; }
        public DateTime? tof_DateComplete { get; set; }
        public string? tof_OfTeamId { get; set; }
        public string? tof_OfDestId { get; set; }
        public string? tof_OfTaskId { get; set; }
        public string? tof_WorkerName { get; set; }
        public string? tof_Tickets { get; set; }
    }
}
