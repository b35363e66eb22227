using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataTypes;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The channel plan of a LabSat 3 Wideband file, worked out from the limits the class declares. A channel
    /// reaches at most MaxBandwidth either side of its centre, so its bands span at most twice that
    /// (DetermineSignalsRange); its bandwidth is that span rounded up to BandwidthStep, at least MinBandwidth.
    /// All channels share one sample rate, the widest channel's bandwidth (the header writes one
    /// sample_frequency), and their I and Q samples are packed together into WordBits-bit words, as many
    /// sample instants a word as whole fit (Output.GetOutputByteCount counts the words: ChipRate samples
    /// of BitDepth bits). The words of all channels together may not exceed MaxDataRate bytes per second.
    /// The quantization is the requested one trimmed to the device's (TrimQuantization) and lowered one bit
    /// at a time until the data rate fits; Quantization.None means that no plan carries the signals.
    /// </summary>
    public partial class LabSat3wOutput
    {
        /// <summary>
        /// The most channels the device records (OutputFileManager.GetMaxChannels gives LS3W four).
        /// </summary>
        private const int MaxChannels = 4;

        /// <summary>
        /// The widest span of one channel: MaxBandwidth either side of its centre.
        /// </summary>
        private const long MaxChannelSpan = 2L * MaxBandwidth;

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

            int sampleRate = bandwidths.Max();
            int samplesPerWord = GetSamplesPerWord(channelSignals.Count, quantization);
            var channels = new Channel[channelSignals.Count];
            for (int i = 0; i < channels.Length; i++)
            {
                Signal[] signals = channelSignals[i];
                FrequencyBand[] bands = signals.Length == 0 ? new[] { FrequencyBand.L1 } : Signal.GetDistinctFrequencyBands(signals);
                Range<uint> range = signals.Length == 0 ? new Range<uint>((uint)FrequencyBand.L1, (uint)FrequencyBand.L1) : DetermineSignalsRange(signals);
                uint centre = range.Center;
                int bandwidth = bandwidths[i];
                int index = i;
                channels[i] = new Channel(in index, signals, bands, in centre, centre, in sampleRate, in bandwidth, quantization, WordBits, in samplesPerWord);
            }

            int dataRate = (int)GetDataRate(sampleRate, channels.Length, quantization);
            return new ChannelPlan(channels, in dataRate);
        }

        /// <summary>
        /// Checks which of the signals may go out together on a LabSat 3 Wideband.
        /// </summary>
        /// <param name="signals">The signal bits (<see cref="SignalType"/>). When a plan carries them, they are set
        /// to the signals that it carries: the bands that would need a channel beyond the device's are left out.</param>
        /// <returns>The bits per sample of the plan (3, 2 or 1), or 0 when the combination is refused: a signal
        /// reaches further than one channel, or even one bit per sample exceeds the data rate.</returns>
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
        /// channel while the channel's span stays within MaxChannelSpan, else it opens the next channel; a band
        /// that would open a channel beyond MaxChannels is left out, as the signal planner leaves out bands beyond
        /// the device's channels. A signal that alone spans more than one channel refuses the combination. With
        /// no signals one empty channel is planned, as the other LabSat writers do, to give something to modulate.
        /// </summary>
        private static Quantization PlanChannels(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization, out List<Signal[]> channelSignals, out List<int> bandwidths)
        {
            Signal[] signals = Signal.ResolveSignalsFromEnumerable(signalTypes).Where(s => s != null).Distinct().ToArray();
            channelSignals = new List<Signal[]>();
            bandwidths = new List<int>();
            if (signals.Any(s => DetermineSignalsRange(new[] { s }).Width > MaxChannelSpan))
            {
                return Quantization.None;
            }

            var current = new List<Signal>();
            foreach (var band in signals.GroupBy(s => s.FrequencyBandCode).OrderBy(g => g.Key))
            {
                var candidate = current.Concat(band).ToArray();
                if (current.Count == 0 || DetermineSignalsRange(candidate).Width <= MaxChannelSpan)
                {
                    current.AddRange(band);
                }
                else if (channelSignals.Count + 1 < MaxChannels)
                {
                    channelSignals.Add(current.ToArray());
                    current = band.ToList();
                }
            }

            channelSignals.Add(current.ToArray());
            foreach (var channel in channelSignals)
            {
                long width = channel.Length == 0 ? MinBandwidth : DetermineSignalsRange(channel).Width;
                long stepped = (width + BandwidthStep - 1) / BandwidthStep * BandwidthStep;
                bandwidths.Add((int)Math.Max(MinBandwidth, stepped));
            }

            int sampleRate = bandwidths.Max();
            Quantization quantization = TrimQuantization(desiredQuantization);
            while (quantization >= Quantization.OneBit)
            {
                if (GetDataRate(sampleRate, channelSignals.Count, quantization) <= MaxDataRate)
                {
                    return quantization;
                }

                quantization--;
            }

            return Quantization.None;
        }

        /// <summary>
        /// The sample instants of all channels (I and Q of the given bits each) that fit whole in one word.
        /// </summary>
        private static int GetSamplesPerWord(int channelCount, Quantization quantization)
            => WordBits / (channelCount * ((int)quantization << 1));

        /// <summary>
        /// Bytes per second: the words that hold the samples of all channels at the shared sample rate.
        /// </summary>
        private static long GetDataRate(int sampleRate, int channelCount, Quantization quantization)
            => (long)sampleRate / GetSamplesPerWord(channelCount, quantization) * (WordBits >> 3);
    }
}
