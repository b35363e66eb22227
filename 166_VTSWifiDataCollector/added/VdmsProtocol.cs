using System.Text;

namespace VTSWifiDataCollector
{
    /// <summary>
    /// How a VDMS unit sends its results over the WiFi network to the server it is set up with:
    /// each result is one text in the form <see cref="SerialDataModel"/> and the report writers
    /// read, sent in <see cref="ResultEncoding"/> and ended by <see cref="ResultTerminator"/>.
    /// The VDMS unit stand-in (stubs/VdmsUnit) builds this same file.
    /// </summary>
    internal static class VdmsProtocol
    {
        /// <summary>Ends each result, as a line of the unit's serial output is ended.</summary>
        public const string ResultTerminator = "\r\n";

        public static readonly Encoding ResultEncoding = Encoding.UTF8;
    }
}
