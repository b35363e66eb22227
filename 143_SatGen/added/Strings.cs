using System.Globalization;
using System.Resources;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The texts of the LabSat outputs' messages, from Strings.resx.
    /// </summary>
    internal static class Strings
    {
        private static readonly ResourceManager Resources = new ResourceManager("Melmevo.Gnss.SatGen.Strings", typeof(Strings).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string LabSat4_failed_to_connect_to_recording_device => Resources.GetString(nameof(LabSat4_failed_to_connect_to_recording_device), Culture);

        internal static string LabSat4_failed_to_load_setup => Resources.GetString(nameof(LabSat4_failed_to_load_setup), Culture);

        internal static string LabSat4_host_disconnected => Resources.GetString(nameof(LabSat4_host_disconnected), Culture);

        internal static string _ => Resources.GetString(nameof(_), Culture);

        internal static string __failed_to_load_setup => Resources.GetString(nameof(__failed_to_load_setup), Culture);
    }
}
