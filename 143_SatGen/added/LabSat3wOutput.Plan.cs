using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataTypes;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The channel plan of a LabSat 3 Wideband file, worked out from the limits the class declares: a channel
    /// spans at most MaxBandwidth (rounded up to BandwidthStep, at least MinBandwidth) around the signals it
    /// carries (DetermineSignalsRange), and all channels together may not exceed MaxDataRate bytes per second
    /// of I and Q samples. The quantization is the requested one trimmed to the device's (TrimQuantization)
    /// and lowered one bit at a time until the data rate fits; Quantization.None means that no plan carries
    /// the signals.
    /// </summary>
    public partial class LabSat3wOutput
    {
        /// <summary>
        /// The most channels the device records (OutputFileManager.GetMaxChannels gives LS3W four).
        /// </summary>
        private const int MaxChannels = 4;

        /// <summary>
        /// Gets the channel plan that carries the given signals on a LabSat 3 Wideband.
        /// </summary>
        /// <param name="signalTypes">The signals to carry.</param>
        /// <param name="desiredQuantization">The quantization asked for; the plan may lower it.</param>
        /// <returns>The plan; its MaxQuantization is None when the signals can't go out together.</returns>
        public static ChannelPlan GetChannelPlan(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
        {
            Quantization quantization = PlanChannels(signalTypes, desiredQuantization, out List<Signal[]> channelSignals, out List<int> bandwidths);
            if (quantization == Quantization.None)
            {
                return new ChannelPlan(Array.Empty<Channel>(), 0);
            }

            var channels = new Channel[channelSignals.Count];
            int dataRate = 0;
            for (int i = 0; i < channels.Length; i++)
            {
                Signal[] signals = channelSignals[i];
                FrequencyBand[] bands = signals.Length == 0 ? new[] { FrequencyBand.L1 } : Signal.GetDistinctFrequencyBands(signals);
                Range<uint> range = signals.Length == 0 ? new Range<uint>((uint)FrequencyBand.L1, (uint)FrequencyBand.L1) : DetermineSignalsRange(signals);
                uint centre = range.Center;
                int bandwidth = bandwidths[i];
                int index = i;
                channels[i] = new Channel(in index, signals, bands, in centre, centre, in bandwidth, in bandwidth, quantization, (int)quantization << 1, in bandwidth);
                dataRate += GetChannelDataRate(bandwidth, quantization);
            }

            return new ChannelPlan(channels, in dataRate);
        }

        /// <summary>
        /// Checks whether the signals may go out together on a LabSat 3 Wideband.
        /// </summary>
        /// <param name="signals">The signal bits (<see cref="SignalType"/>). When they fit, they are set to the
        /// signals that the plan carries.</param>
        /// <returns>The number of bits per sample the plan uses (1 to 3), or 0 when the combination is refused.</returns>
        public static int VerifySignals(ref ulong signals)
        {
            Quantization quantization = PlanChannels(new[] { (SignalType)signals }, Quantization.ThreeBit, out List<Signal[]> channelSignals, out _);
            if (quantization != Quantization.None)
            {
                signals = (ulong)Signal.GetCombinedSignalTypes(channelSignals.SelectMany(s => s).Select(s => s.SignalType));
            }

            return (int)quantization;
        }

        /// <summary>
        /// Shares the signals out over channels, band by band in order of frequency: a band joins the current
        /// channel while the channel's span stays within MaxBandwidth, else it opens the next channel. With no
        /// signals one empty channel is planned, as the other LabSat writers do, to give something to modulate.
        /// </summary>
        private static Quantization PlanChannels(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization, out List<Signal[]> channelSignals, out List<int> bandwidths)
        {
            Signal[] signals = Signal.ResolveSignalsFromEnumerable(signalTypes).Where(s => s != null).Distinct().ToArray();
            channelSignals = new List<Signal[]>();
            bandwidths = new List<int>();

            var current = new List<Signal>();
            foreach (var band in signals.GroupBy(s => s.FrequencyBandCode).OrderBy(g => g.Key))
            {
                var candidate = current.Concat(band).ToArray();
                if (current.Count == 0 || DetermineSignalsRange(candidate).Width <= MaxBandwidth)
                {
                    current.AddRange(band);
                    continue;
                }

                channelSignals.Add(current.ToArray());
                current = band.ToList();
            }

            channelSignals.Add(current.ToArray());
            if (channelSignals.Count > MaxChannels || channelSignals.Any(c => c.Length > 0 && DetermineSignalsRange(c).Width > MaxBandwidth))
            {
                return Quantization.None;
            }

            foreach (var channel in channelSignals)
            {
                long width = channel.Length == 0 ? MinBandwidth : DetermineSignalsRange(channel).Width;
                long stepped = (width + BandwidthStep - 1) / BandwidthStep * BandwidthStep;
                bandwidths.Add((int)Math.Max(MinBandwidth, stepped));
            }

            Quantization quantization = TrimQuantization(desiredQuantization);
            while (quantization >= Quantization.OneBit)
            {
                long dataRate = bandwidths.Sum(b => (long)GetChannelDataRate(b, quantization));
                if (dataRate <= MaxDataRate)
                {
                    return quantization;
                }

                quantization--;
            }

            return Quantization.None;
        }

        /// <summary>
        /// Bytes per second of one channel: I and Q samples of the given bits at a sample rate equal to the
        /// channel's bandwidth.
        /// </summary>
        private static int GetChannelDataRate(int bandwidth, Quantization quantization)
            => (int)((long)bandwidth * ((int)quantization << 1) / 8);
    }
}
