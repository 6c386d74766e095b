/*
 * Models for OnFleet task data, with lower-case property names. OfTaskCompletedRes reaches the
 * task through data.task, and its nested objects and lists start non-null. OfTaskWM gathers Ticket
 * entities for one B2B client and packs them into the tickets custom-field string.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net8.Utils.Models;

namespace _5net8.ApiCalls.Models.OnFleet
{
    public class OfTask
    {
        public string id { get; set; } = "";
        public bool pickupTask { get; set; }
        public OfDestination destination { get; set; } = new();
        public List<OfCustomField> customFields { get; set; } = [];
        public OfCompletionDetails completionDetails { get; set; } = new();
    }

    public class OfDestination
    {
        public string? id { get; set; }
    }

    public class OfCustomField
    {
        public string key { get; set; } = "";
        public string? value { get; set; }
    }

    public class OfCompletionDetails
    {
        public long? time { get; set; }
    }

    /// <summary>What OnFleet posts when a task is completed.</summary>
    public class OfTaskCompletedRes : SerialCloneObj
    {
        public string? taskId { get; set; }
        public long time { get; set; }
        public string? workerName { get; set; }
        public OfTaskCompletedData data { get; set; } = new();
    }

    public class OfTaskCompletedData
    {
        public OfTask task { get; set; } = new();
    }

    /// <summary>A task planned for a B2B client, with the tickets it carries.</summary>
    public class OfTaskWM
    {
        public int B2BCodigo { get; set; }
        /// <summary>
        /// This is a char, like TaskOnFleet.tof_Type.
        /// </summary>
        public char Type { get; set; }
        public DateTime DateReal { get; set; }
        public List<Ticket> Tickets { get; set; } = [];

        /// <summary>The OnFleet "tickets" custom field: serie,numero|serie,numero</summary>
        public string TicketsString()
        {
            // Each ticket gives tck_Serie,tck_Numero, and the entries are joined by a bar. Tickets
            // (1, 10) and (1, 11) give "1,10|1,11"; no tickets give an empty result.
            return string.Join("|", Tickets.Select(t => $"{t.tck_Serie},{t.tck_Numero}"));
        }
    }
}
