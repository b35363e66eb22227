/*
 * Writes an EuroNcapDataFile to disk as JSON and reads one back with a Newtonsoft serializer. Each
 * call opens its own stream and reader or writer, and disposes them when it returns.
 */
using System.IO;
using Newtonsoft.Json;

namespace Melmevo.SessionManager
{
    public static class EuroNCAPDataHelper
    {
        public const string DefaultFileName = "VBTSEuroNCAP.json";

        public static void Export(EuroNcapDataFile data, string filePath)
        {
            JsonSerializer serializer = new JsonSerializer();
            // Indented output keeps the exported file readable, and Import needs no matching
            // setting.
            serializer.Formatting = Formatting.Indented;

            using (StreamWriter sw = new StreamWriter(filePath))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, data);
            }
        }

        public static EuroNcapDataFile Import(string filePath)
        {
            JsonSerializer serializer = new JsonSerializer();

            using (StreamReader sr = new StreamReader(filePath))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<EuroNcapDataFile>(reader);
            }
        }
    }
}
