/*
 * Declares the application's settings as read-write properties: satellite count limits with a
 * limit mode, the output device and mode, LabSat real-time serial numbers, IP addresses and
 * reference clocks, NMEA sentence options, signals per constellation, attenuation, start and end
 * delays, geodetic and atmospheric models, and custom leap seconds. DefaultScenarioName and
 * DefaultScript are the only get-only members, and Save is the only method.
 */
using System;
using System.Collections.Generic;
using Melmevo.Almanacs;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface for the applications settings
    /// </summary>
    public interface IApplicationSettings
    {
        /// <summary>
        /// Read together with the automatic limit and the six per-constellation limits below.
        /// </summary>
        SatCountLimitMode SatCountLimitMode { get; set; }

        int AutomaticSatCountLimit { get; set; }

        int GpsSatCountLimit { get; set; }

        int GlonassSatCountLimit { get; set; }

        int GalileoSatCountLimit { get; set; }

        int BeiDouSatCountLimit { get; set; }

        int NavicSatCountLimit { get; set; }

        int SbasSatCountLimit { get; set; }

        OutputDevice OutputDevice { get; set; }

        OutputMode OutputMode { get; set; }

        ulong LabSatRTSerialNumber { get; set; }

        bool LabSat4RTIPAddressManualEntry { get; set; }

        /// <summary>
        /// Keyed by the same ulong type as LabSatRTSerialNumber.
        /// </summary>
        Dictionary<ulong, string> CachedLabSatRTSerialsDictionary { get; set; }

        string LabSat4RTIPAddress { get; set; }

        /// <summary>
        /// Keys and values are both strings, the same type as LabSat4RTIPAddress.
        /// </summary>
        Dictionary<string, string> CachedLabSat4RTDictionary { get; set; }

        bool LabSat4RTUsePPSDelay { get; set; }

        /// <summary>
        /// Paired with the LabSat4RTUsePPSDelay flag above.
        /// </summary>
        double LabSat4RTPPSDelay { get; set; }

        LabSat2RTOutputReferenceClock LabSat2RTOutputReferenceClock { get; set; }

        LabSat4RTOutputReferenceClock LabSat4RTOutputReferenceClock { get; set; }

        bool UseTimelineEventsInOutput { get; set; }

        bool OutputVTGInNMEA { get; set; }

        bool OutputRMCInNMEA { get; set; }

        AlmanacProvider AlmanacProvider { get; set;}

        SignalType GpsSignals { get; set; }

        SignalType GalileoSignals { get; set; }

        SignalType GlonassSignals { get; set; }

        SignalType BeiDouSignals { get; set; }

        SignalType NavicSignals { get; set; }

        SignalType SbasSignals { get; set; }

        bool AttenuationEnabled { get; set; }

        /// <summary>
        /// Paired with the AttenuationEnabled flag above.
        /// </summary>
        double Attenuation { get; set; }

        string DefaultScenarioName { get; }

        string DefaultScript { get; }

        TimeSpan StartDelay { get; set; }

        TimeSpan EndDelay { get; set; }

        GravitationalModel AltitudeDatum { get; set; }

        bool UseElevation { get; set; }

        Quantization Quantization { get; set; }

        Dynamics Dynamics { get; set; }

        AtmosphericModel IonosphericModel { get; set; }

        AtmosphericModel TroposphericModel { get; set; }

        List<LeapSecond> CustomLeapSeconds { get; set; }

        void Save();
    }
}
