using System.Collections.Generic;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi
{
    /// <summary>
    /// A file or folder listed on the unit's media: its name (code page 1252) and the record bytes
    /// that follow the name in the listing.
    /// </summary>
    public partial struct MediaEntry
    {
        public MediaEntry(string name, List<byte> details, List<string> entriesBefore)
        {
            DisplayName = name;
            Details = details.ToArray();
        }

        public string DisplayName { get; }

        public byte[] Details { get; }

        public override string ToString() => DisplayName;
    }
}
