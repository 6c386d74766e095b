/*
 * Round-trips objects through JSON with System.Text.Json.
 */
using System.Text.Json;

namespace _5net8.Utils.Models
{
    public class SerialCloneObj
    {
        public string Serialize()
        {
            // Passing the runtime type means a derived class's own properties are written too.
            return JsonSerializer.Serialize(this, GetType());
        }

        public static T Deserializes<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json)!;
        }
    }
}
