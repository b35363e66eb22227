using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The LabSat 4 channel plan, from the class's own helpers: the signals' bands are shared out over at most
/// channelLimit channels (a band joins a channel while the channel spans no more than MaxChannelSpan), each channel samples at its span
/// rounded up to SampleRateStep, and SelectQuantization picks the widest quantization whose data rate
/// (GetChipExpenditure) stays within MaxDataRate.
/// </summary>
public partial class LabSat4Output
{
    private protected static ChannelPlan CreateChannelPlan(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization, in int channelLimit)
    {
        Signal[] signals = Signal.ResolveSignalsFromEnumerable(signalTypes).Where(s => s != null).Distinct().ToArray();
        var channelBands = new List<List<FrequencyBand>>();
        var current = new List<FrequencyBand>();
        foreach (var band in signals.Select(s => s.FrequencyBand).Distinct().OrderBy(b => (uint)b))
        {
            var candidate = current.Append(band).ToList();
            if (current.Count == 0 || GetFrequencyRange(GroupSignalsByChannel(new List<List<FrequencyBand>> { candidate }, signals)[0]).Width <= MaxChannelSpan)
            {
                current = candidate;
                continue;
            }

            channelBands.Add(current);
            current = new List<FrequencyBand> { band };
        }

        if (current.Count > 0)
        {
            channelBands.Add(current);
        }

        Signal[][] grouped = GroupSignalsByChannel(channelBands, signals);
        if (grouped.Length == 0 || grouped.Length > channelLimit)
        {
            return new ChannelPlan(Array.Empty<Channel>(), 0);
        }

        int[] sampleRates = grouped.Select(g => (int)Math.Max(SampleRateStep, ((long)GetFrequencyRange(g).Width + SampleRateStep - 1) / SampleRateStep * SampleRateStep)).ToArray();
        Quantization quantization = SelectQuantization(desiredQuantization, sampleRates, MaxDataRate);

        var channels = new Channel[grouped.Length];
        for (int i = 0; i < grouped.Length; i++)
        {
            var range = GetFrequencyRange(grouped[i]);
            uint centre = range.Center;
            int index = i;
            int sampleRate = sampleRates[i];
            channels[i] = new Channel(in index, grouped[i], channelBands[i], in centre, RoundFrequency(in centre), in sampleRate, in sampleRate, quantization, (int)quantization << 1, in sampleRate);
        }

        return new ChannelPlan(channels, GetChipExpenditure(quantization, sampleRates));
    }

    /// <summary>The widest span (Hz) one channel covers. The device's figure is not in the tree: 60 MHz is chosen
    /// here, and the README lists it.</summary>
    private const uint MaxChannelSpan = 60000000;
}
