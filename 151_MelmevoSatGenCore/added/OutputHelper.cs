using System.Collections.ObjectModel;
using Melmevo.Geodetics;
using Melmevo.Gnss;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// What the outputs of a device share: the channel plan for the scenario's signals, the file extension and
    /// whether the output is a folder, the check of an output file name, the start time and the reference clocks
    /// of the live LabSats.
    /// </summary>
    public static class OutputHelper
    {
        /// <summary>The channel plan of the device for the per-constellation signal flags.</summary>
        public static ChannelPlan GetChannelPlan(OutputDevice outputDevice, IReadOnlyDictionary<ConstellationType, SignalType> signals, Quantization quantization)
            => GetChannelPlan(outputDevice, Signal.Create(signals.Values.Where(x => x != SignalType.None)), quantization);

        /// <summary>
        /// The channel plan of the device for the signals: that of the LabSat output the device writes with; a
        /// device with no RF output (NMEA, KML, CSV, TunnelSat, network, serial) has a plan with no channels.
        /// </summary>
        public static ChannelPlan GetChannelPlan(OutputDevice outputDevice, IEnumerable<SignalType> signals, Quantization quantization)
        {
            switch (outputDevice)
            {
                case OutputDevice.LabSat1:
                case OutputDevice.FakeLabSat1:
                    return LabSat2Output.GetChannelPlan(new[] { SignalType.GpsL1CA }, Quantization.OneBit);
                case OutputDevice.LabSat2:
                case OutputDevice.LabSatRT:
                case OutputDevice.FakeLabSat2:
                    return LabSat2Output.GetChannelPlan(signals, quantization);
                case OutputDevice.LabSat3W:
                    return LabSat3wOutput.GetChannelPlan(signals, quantization);
                case OutputDevice.LabSat4:
                    return LabSat4Output.GetChannelPlan(signals, quantization);
                case OutputDevice.LabSat4RT:
                    return LabSat4RTOutput.GetChannelPlan(signals, quantization);
                case OutputDevice.NMEA:
                case OutputDevice.KML:
                case OutputDevice.CSV:
                case OutputDevice.TunnelSat:
                case OutputDevice.Network:
                case OutputDevice.Serial:
                case OutputDevice.GnssReceiverIndependent:
                    return ChannelPlan.None;
                default:
                    // LabSat 3 and its variants, file and SD-card forms.
                    return LabSat3Output.GetChannelPlan(signals, quantization);
            }
        }

        /// <summary>The extension (with the dot) of the device's output file.</summary>
        public static string GetFileExtension(OutputDevice outputDevice) => outputDevice switch
        {
            OutputDevice.LabSat3W => ".ls3w",
            OutputDevice.LabSat4 => ".ls4",
            OutputDevice.NMEA => ".nmea",
            OutputDevice.KML => ".kml",
            OutputDevice.CSV => ".csv",
            OutputDevice.TunnelSat => ".lvv",
            _ => ".bin",
        };

        /// <summary>Whether the device writes a folder of files named like the output (LabSat 3 Wideband, TunnelSat).</summary>
        public static bool HasSubFolder(OutputDevice outputDevice)
            => outputDevice is OutputDevice.LabSat3W or OutputDevice.TunnelSat;

        /// <summary>Whether the path can name an output file: a file name, and no character a path may not hold.</summary>
        public static bool VerifyFileName(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            string fileName = Path.GetFileName(filePath);
            return !string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(fileName))
                   && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// The time the scenario's output starts: now for the live (real-time) modes, else the scenario's simulation time.
        /// </summary>
        public static GnssTime GetStartTime(Scenario scenario)
        {
            LeapSeconds leapSeconds = LeapSecondsHelper.GetLeapSeconds();
            return scenario.OutputMode is OutputMode.Live or OutputMode.RealTimeUser or OutputMode.RealTimeCurrent
                ? GnssTime.FromUtc(DateTime.UtcNow, leapSeconds)
                : GnssTime.FromUtc(scenario.SimulationTime, leapSeconds);
        }

        /// <summary>The UTC time now, cut to whole seconds and/or whole minutes.</summary>
        public static DateTime GetUTCNow(bool wholeSeconds, bool wholeMinutes)
        {
            DateTime now = DateTime.UtcNow;
            if (wholeSeconds)
            {
                now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);
            }

            if (wholeMinutes)
            {
                now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
            }

            return now;
        }

        /// <summary>The LabSat RT's reference clock from the settings: the two oscillators are internal, the others external.</summary>
        public static ReferenceClock GetLabSat2RTReferenceClock()
            => ViewModelLocator.Settings.LabSat2RTOutputReferenceClock is LabSat2RTOutputReferenceClock.OCXO or LabSat2RTOutputReferenceClock.TCXO
                ? ReferenceClock.Internal
                : ReferenceClock.External;

        /// <summary>The LabSat 4 RT's reference clock from the settings: EXT is external, the oscillators internal.</summary>
        public static ReferenceClock GetLabSat4RTReferenceClock()
            => ViewModelLocator.Settings.LabSat4RTOutputReferenceClock == LabSat4RTOutputReferenceClock.EXT
                ? ReferenceClock.External
                : ReferenceClock.Internal;
    }
}
