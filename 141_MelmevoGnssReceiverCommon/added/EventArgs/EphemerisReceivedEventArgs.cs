using System;
using Melmevo.Geodetics;
using Melmevo.Gnss.Receiver.Common.Data;

namespace Melmevo.Gnss.Receiver.Common.EventArgs
{
    /// <summary>
    /// An ephemeris was received on a signal.
    /// </summary>
    public class EphemerisReceivedEventArgs : System.EventArgs
    {
        public EphemerisReceivedEventArgs(SignalType signalType, GnssTime ephemerisTime, GnssEphemeris gnssEphemeris, DateTime timeStamp)
        {
            SignalType = signalType;
            EphemerisTime = ephemerisTime;
            GnssEphemeris = gnssEphemeris;
            TimeStamp = timeStamp;
        }

        public SignalType SignalType { get; }

        /// <summary>The epoch of the ephemeris.</summary>
        public GnssTime EphemerisTime { get; }

        public GnssEphemeris GnssEphemeris { get; }

        public DateTime TimeStamp { get; }

        /// <summary>Zero-based satellite index, -1 without an ephemeris.</summary>
        public int SatIndex => GnssEphemeris?.Index ?? -1;

        /// <summary>An ephemeris is there and names a satellite (PRN from 1).</summary>
        public bool IsValid() => GnssEphemeris != null && SatIndex >= 0;
    }
}
