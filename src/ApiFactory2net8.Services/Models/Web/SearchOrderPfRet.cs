/*
 * Two property-only data holders with no behaviour. In SearchOrderPfRet, the update date, exported
 * status and export date may be absent. In SearchOrdersFields, every field is nullable, so any of
 * them can be left unset.
 */
using System;

namespace ApiFactory2net8.Services.Models.Web
{
    public class SearchOrderPfRet
    {
        public int Id5net { get; set; }
        public int IdExt { get; set; }
        public DateTime DateCreation { get; set; }
        public DateTime? DateUpdate { get; set; }
        public int IdStatus { get; set; }
        public int? IdStatusTicketExported { get; set; }
        public DateTime? DateExportTicketToAPIServ { get; set; }
    }
    public class SearchOrdersFields
    {
        public int? NrCommande { get; set; }
        public int? Count { get; set; } 
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
