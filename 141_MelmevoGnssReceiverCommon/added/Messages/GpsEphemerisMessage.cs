using System;
using Melmevo.Geodetics;
using Melmevo.Gnss.Receiver.Common.Data;
using Newtonsoft.Json;

namespace Melmevo.Gnss.Receiver.Common.Messages
{
    /// <summary>
    /// A GPS ephemeris received on a signal.
    /// </summary>
    public class GpsEphemerisMessage : MessageBase
    {
        public SignalType SignalType { get; set; }
        public GpsEphemeris Ephemeris { get; set; }
        public DateTime TimeStamp { get; set; }

        /// <summary>The event data for the ephemeris (epoch at its week and time of applicability), or null without one.</summary>
        [JsonIgnore]
        public EventArgs.EphemerisReceivedEventArgs EventArgs => Ephemeris == null
            ? null
            : new EventArgs.EphemerisReceivedEventArgs(SignalType, GnssTime.FromGps(Ephemeris.WeekOfApplicability, Ephemeris.TimeOfApplicability), Ephemeris, TimeStamp);
    }
}
