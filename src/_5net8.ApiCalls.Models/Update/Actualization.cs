/*
 * Plain data for an update: an Actualization carries flags, a date, ids, version text and a list
 * of ActualizationFile entries, each holding IdActualization, name, date, size, version and path.
 */
namespace _5net8.ApiCalls.Models.Update
{
    public class Actualization
    {
        public int ID { get; set; }
        public bool Active { get; set; }
        public bool Mandatory { get; set; }
        public DateTime Date { get; set; }
        public int IdOperator { get; set; }
        public int IdProject { get; set; }
        public string? AppVersion { get; set; }
        public string? MainApp { get; set; }
        /// <summary>
        /// Starts empty, so files can be added or enumerated without a null check.
        /// </summary>
        public List<ActualizationFile> Files { get; set; } = [];
    }

    public class ActualizationFile
    {
        public int ID { get; set; }
        public int IdActualization { get; set; }
        public string FileName { get; set; } = "";
        public DateTime FileDate { get; set; }
        public int FileSize { get; set; }
        public string Version { get; set; } = "";
        public string Path { get; set; } = "";
    }
}
