using Melmevo.Core;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Defines the parameters for a radio frequency channel that will be output by the <see cref="Generator"/>.
/// </summary>
[DebuggerDisplay("Ch={Name}  F={Frequency}Hz  SMP={SampleRate}Hz  BW={Bandwidth}Hz  Q={Quantization}")]
public sealed class Channel
{
    private readonly int index;
    private readonly string name;

    /// <summary>
    /// The signals are kept by reference. ChannelPlan.GetCarrierOffset matches signals against this
    /// array by reference identity.
    /// </summary>
    private readonly Signal[] signals;
    private readonly IEnumerable<FrequencyBand> frequencyBands;

    private readonly uint frequency;

    private readonly decimal carrierOffset;
    private readonly int sampleRate;
    private readonly int bandwidth;
    private readonly Quantization quantization;

    private readonly int bitDepth;
    private readonly int chipRate;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="index">The index of the channel.</param>
    /// <param name="signals">The signals contained in the channel.</param>
    /// <param name="bands">The frequency band information for each signal.</param>
    /// <param name="frequency">The frequency of the channel.</param>
    /// <param name="carrierOffset">The carrier offset to be applied.</param>
    /// <param name="sampleRate">The sampling frequency to be used.</param>
    /// <param name="bandwidth">The bandwidth to transmit.</param>
    /// <param name="quantization">The quantization to use.</param>
    /// <param name="bitDepth">The bit depth of each sample.</param>
    /// <param name="chipRate">The chip rate of the signal components.</param>
    internal Channel(in int index, Signal[] signals, IEnumerable<FrequencyBand> bands,
        in uint frequency, in decimal carrierOffset, in int sampleRate, in int bandwidth, Quantization quantization,
        in int bitDepth, in int chipRate)
    {
        this.index = index;
        // The name is a single character, offset from a base code by the channel index, so each
        // index gives a different character.
        name = ((char)(IntConstants.ewj(75) + index)).ToString();

        this.signals = signals;
        frequencyBands = bands;
        this.frequency = frequency;

        this.carrierOffset = carrierOffset;

        this.sampleRate = sampleRate;
        this.bandwidth = bandwidth;
        this.quantization = quantization;

        this.bitDepth = bitDepth;
        this.chipRate = chipRate;
    }

    public int Index
    {
        [DebuggerStepThrough] get => index;
    }

    public string Name
    {
        [DebuggerStepThrough] get => name;
    }

    public IEnumerable<FrequencyBand> FrequencyBands
    {
        [DebuggerStepThrough] get => frequencyBands;
    }

    public int Bandwidth
    {
        [DebuggerStepThrough] get => bandwidth;
    }

    public uint Frequency
    {
        [DebuggerStepThrough] get => frequency;
    }

    internal decimal CarrierOffset
    {
        [DebuggerStepThrough] get => carrierOffset;
    }

    internal Signal[] Signals
    {
        [DebuggerStepThrough] get => signals;
    }

    internal int SampleRate
    {
        [DebuggerStepThrough] get => sampleRate;
    }

    internal Quantization QuantizationScheme
    {
        [DebuggerStepThrough] get => quantization;
    }

    internal int BitDepth
    {
        [DebuggerStepThrough] get => bitDepth;
    }

    internal int ChipRate
    {
        [DebuggerStepThrough] get => chipRate;
    }
}
