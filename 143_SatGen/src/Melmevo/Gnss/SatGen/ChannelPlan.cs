using System.Collections.Generic;
using System.Diagnostics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// A collection of <see cref="Channel"/>s to be included in a simulation.
/// </summary>
[DebuggerDisplay("{Channels.Count} ch,  {MaxSampleRate} Hz,  {MaxQuantization}")]
public sealed partial class ChannelPlan
{
    /// <summary>
    /// Maxima start at zero and the default Quantization, and null channels are skipped. An empty
    /// plan therefore reports a zero sample rate.
    /// </summary>
    private readonly IReadOnlyList<Channel> channels;
    private readonly int maxSampleRate;
    private readonly Quantization maxQuantization;

    private readonly int dataRate;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="channels">The channels to be included.</param>
    /// <param name="dataRate">The data rate of the plan.</param>
    internal ChannelPlan(IReadOnlyList<Channel> channels, in int dataRate)
    {
        this.channels = channels;

        foreach (var channel in channels)
        {
            if (channel == null)
            {
                continue;
            }

            if (channel.SampleRate > maxSampleRate)
            {
                maxSampleRate = channel.SampleRate;
            }

            // This relies on the Quantization enum's numeric order ranking the schemes.
            if (channel.QuantizationScheme > maxQuantization)
            {
                maxQuantization = channel.QuantizationScheme;
            }
        }

        this.dataRate = dataRate;
    }

    /// <summary>
    /// The selected channels.
    /// </summary>
    public IReadOnlyList<Channel> Channels
    {
        [DebuggerStepThrough] get => channels;
    }

    /// <summary>
    /// The maximum sample rate of any channel in the plan.
    /// </summary>
    public int MaxSampleRate
    {
        [DebuggerStepThrough] get => maxSampleRate;
    }

    /// <summary>
    /// The maximum <see cref="Quantization"/> of any channel in the plan.
    /// </summary>
    public Quantization MaxQuantization
    {
        [DebuggerStepThrough] get => maxQuantization;
    }

    public int DataRate
    {
        [DebuggerStepThrough] get => dataRate;
    }

    /// <summary>
    /// Finds the channel holding this exact Signal instance and returns that channel's carrier
    /// offset. If no channel holds it, the signal's FrequencyBandCode is used instead.
    /// </summary>
    internal decimal GetCarrierOffset(Signal signal)
    {
        foreach (var channel in channels)
        {
            if (channel == null)
            {
                continue;
            }

            foreach (var otherSignal in channel.Signals)
            {
                if (!ReferenceEquals(otherSignal, signal))
                {
                    continue;
                }

                return channel.CarrierOffset;
            }
        }

        return signal.FrequencyBandCode;
    }
}
