/*
 * Packs pairs of real samples into 16-bit words in a buffer supplied to the base writer, either as
 * 1-bit signs or as 2-bit sign and magnitude codes. The constructor chooses one packing method
 * from the channel's quantization and the channel's position among the plan's non-null channels,
 * and assigns it to SampleSink. Every packing method shares a running bit mask and an accumulator.
 * CheckSample writes out the word once the mask has moved past bit 0, then resets both for the
 * next word.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Melmevo.Gnss.SatGen;

internal sealed unsafe class SignalPacker : SampleWriterBase
{
    private readonly ushort* buffer;
    private readonly double oneByThreeSigma;
    private readonly double minusOneByThreeSigma;
    /// <summary>
    /// Bits already set in the word being built, carried from one call to the next until the word
    /// is written.
    /// </summary>
    private uint eightSignalWithTwoSatsSignBits = 0;
    private int bufferPosition = 0;
    private const uint Mask = 0x8000;
    /// <summary>
    /// Bit position for the next sample: it starts at bit 15 and moves right as samples are packed.
    /// </summary>
    private uint mask = 0x8000;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal SignalPacker(in Memory<byte> buffer,
        Channel channel,
        ChannelPlan channelPlan,
        in double startSigma) : base(in buffer)
    {
        // The buffer is addressed as 16-bit words, so bufferPosition counts words, not bytes.
        this.buffer = (ushort*)bufferPointer;
        // Threshold that decides the magnitude bit in 2-bit mode, taken as a fixed fraction of
        // startSigma.
        oneByThreeSigma = 0.986 * startSigma;
        minusOneByThreeSigma = -oneByThreeSigma;
        IReadOnlyList<Channel> channels = channelPlan.Channels;
        int channelIndex = 0;
        int numberOfNonNullChannels = 0;
        // channelIndex counts only non-null entries; if the channel is not found by reference, it
        // stays 0.
        for (int i = 0; i < channels.Count; i++)
        {
            Channel candidate = channels[i];
            if (candidate is not null)
            {
                numberOfNonNullChannels++;
                if (ReferenceEquals(candidate, channel))
                {
                    channelIndex = numberOfNonNullChannels - 1;
                }
            }
        }

        if (channel.QuantizationScheme == Quantization.OneBit)
        {
            // With one non-null channel, each call uses 2 bits, so 8 calls fill a word. Otherwise
            // each call takes a 4-bit nibble: index 0 uses its upper two bits and any other index
            // uses the lower two.
            switch (numberOfNonNullChannels)
            {
                case 1:
                    SampleSink = EightSignalWithOneSatCode;
                    break;
                default:
                    if (channelIndex == 0)
                    {
                        SampleSink = EightSignalWithTwoSatsCodeOne;
                    }
                    else
                    {
                        SampleSink = EightSignalWithTwoSatsCodeRest;
                    }
                    break;
            }
        }
        else
        {
            SampleSink = EightSignalWithTwoSatsTwoBit;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining
        | MethodImplOptions.AggressiveOptimization)]
    private static void SetBitSet1Bit(in double value,
        in uint interval,
        ref uint bitSet)
    {
        if (value > 0)
        {
            bitSet |= interval;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining
        | MethodImplOptions.AggressiveOptimization)]
    private void SetBitSet2Bit(in double value,
        in uint interval,
        ref uint bitSet)
    {
        // For threshold t: 2t sets sign and magnitude, 0.5t sets sign only, -0.5t or zero sets
        // magnitude only, and -2t sets neither.
        if (value > 0)
        {
            bitSet |= interval;
            if (value > oneByThreeSigma)
            {
                bitSet |= (interval >> 2);
            }
        }
        else
        {
            if (value > minusOneByThreeSigma)
            {
                bitSet |= (interval >> 2);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining
        | MethodImplOptions.AggressiveOptimization)]
    private unsafe void CheckSample(in uint masked,
        in uint bitSet)
    {
        // A zero mask means that bits 15 down to 0 have all been assigned.
        if (masked == 0)
        {
            buffer[bufferPosition++] = (ushort)bitSet;
            eightSignalWithTwoSatsSignBits = 0;
            mask = Mask;
        }
        else
        {
            eightSignalWithTwoSatsSignBits = bitSet;
            mask = masked;
        }
    }

    /// <summary>
    /// Fills bits 15 and 14, then 11 and 10, 7 and 6, and 3 and 2; after four calls 0x8000 has
    /// shifted 16 places to 0, so the word is written.
    /// </summary>
    private void EightSignalWithTwoSatsCodeOne(double sample1, double sample2)
    {
        uint masked = mask;
        uint bitSet = eightSignalWithTwoSatsSignBits;
        SetBitSet1Bit(in sample1, in masked, ref bitSet);
        masked >>= 1;
        SetBitSet1Bit(in sample2, in masked, ref bitSet);
        masked >>= 3;
        CheckSample(in masked, in bitSet);
    }

    private void EightSignalWithTwoSatsCodeRest(double sample1, double sample2)
    {
        uint masked = mask;
        uint bitSet = eightSignalWithTwoSatsSignBits;
        // Starts two bits lower than the first channel, filling bits 13 and 12, 9 and 8, 5 and 4,
        // and 1 and 0.
        masked >>= 2;
        SetBitSet1Bit(in sample1, in masked, ref bitSet);
        masked >>= 1;
        SetBitSet1Bit(in sample2, in masked, ref bitSet);
        masked >>= 1;
        CheckSample(in masked, in bitSet);
    }

    private void EightSignalWithTwoSatsTwoBit(double sample1, double sample2)
    {
        uint masked = mask;
        uint bitSet = eightSignalWithTwoSatsSignBits;
        // Sign bits go to 15 and 14 and magnitude bits two places lower, at 13 and 12; the next
        // call uses bits 11 to 8.
        SetBitSet2Bit(in sample1, in masked, ref bitSet);
        masked >>= 1;
        SetBitSet2Bit(in sample2, in masked, ref bitSet);
        masked >>= 3;
        CheckSample(in masked, in bitSet);
    }

    private void EightSignalWithOneSatCode(double sample1, double sample2)
    {
        uint masked = mask;
        uint bitSet = eightSignalWithTwoSatsSignBits;
        // Each call shifts by 2 in total, so after eight calls 0x8000 reaches 0 and the word is
        // written.
        SetBitSet1Bit(in sample1, in masked, ref bitSet);
        masked >>= 1;
        SetBitSet1Bit(in sample2, in masked, ref bitSet);
        masked >>= 1;
        CheckSample(in masked, in bitSet);
    }
}
