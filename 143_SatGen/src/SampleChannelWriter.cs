/*
 * Packs per-sample power values for one channel into 16-bit words in the memory given to the base
 * class, taking two values per call. Each value sets one bit (sign only) or two bits (sign plus a
 * threshold bit). The constructor finds the channel's position among the plan's populated channels
 * and chooses a start bit in mask and a SampleSink routine for that layout. Each sink writes its
 * bits at mask and below, then shifts mask to the channel's next slot; when the shift reaches zero
 * it stores the word at iWrite and resets buffer and mask. Calls must come in sample order,
 * because buffer, mask, iWrite and toggle carry state from one call to the next.
 */
using System.Runtime.CompilerServices;

internal sealed class SampleChannelWriter : SampleWriterBase
{
    private readonly unsafe ushort* samples;

    /// <summary>
    /// Thresholds for two-bit output, set to 0.986 of the approximate one-bit power; for example,
    /// 1.0 gives 0.986 and -0.986.
    /// </summary>
    private readonly double threshold1;
    private readonly double threshold2;

    /// <summary>
    /// The word being filled; mask is the next bit to write and iWrite is the next ushort index.
    /// </summary>
    private uint buffer;
    private int iWrite;
    private uint mask;
    /// <summary>
    /// Chooses between two restart masks in the two- and three-channel flush helpers; it flips on
    /// every stored word.
    /// </summary>
    private bool toggle = true;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal unsafe SampleChannelWriter(in Memory<byte> memory, Melmevo.Gnss.SatGen.Channel channel, Melmevo.Gnss.SatGen.ChannelPlan channelPlan, in double approximateMaximumPowerOfOneBit) : base(memory)
	{
        samples = (ushort*)bufferPointer;
		threshold1 = 0.986 * approximateMaximumPowerOfOneBit;
        threshold2 = -threshold1;

        var channels = channelPlan.Channels;
        int channelIndex = 0;
        int populatedChannelCount = 0;
        // Reference equality finds this channel's slot, and channelIndex stays 0 if the channel is
        // absent; null slots count toward the index but not toward populatedChannelCount.
        for(int i = 0; i < channels.Count; ++i)
        {
            var item = channels[i];
            if(item != null)
            {
                ++populatedChannelCount;
                if((object)item == channel)
                {
                    channelIndex = i;
                }
            }
        }

        // The first of three channels starts at bit 17; every other layout starts at bit 15.
        if(populatedChannelCount == 3 && channelIndex == 0)
        {
            this.mask = 131072u;
        }
        else
        {
            this.mask = 32768u;
        }

        // One-bit quantization picks a sink by channel count and slot, and any count other than 1
        // or 2 takes the three-channel sinks; every other quantization uses CatchAll.
        if (channel.QuantizationScheme == Melmevo.Gnss.SatGen.Quantization.OneBit)
        {
            if (populatedChannelCount == 1)
            {
                SampleSink = Write_1;
            }
            else if (populatedChannelCount == 2)
            {
                if (channelIndex == 0)
                {
                    SampleSink = Fast_2_1;
                }
                else
                {
                    SampleSink = Fast_1_2;
                }
            }
            else
            {
                if (channelIndex == 0)
                {
                    SampleSink = Medium_2_12;
                }
                else if(channelIndex == 1)
                {
                    SampleSink = Medium_17_5;
                }
                else
                {
                    SampleSink = Medium_17_12;
                }
            }
        }
        else
        {
            SampleSink = CatchAll;
        }

    }

    /// <summary>
    /// Sets the bit only for strictly positive power; zero and negative power leave it clear.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
	private static void GetOne(in double power, in uint one, ref uint buffer)
	{
		if (power > 0)
		{
			buffer |= one;
		}
	}

    /// <summary>
    /// Sets the sign bit at one for positive power, and a second bit two places lower when power is
    /// above threshold1 or is at or below zero but above threshold2. With thresholds of ±0.986, 0.5
    /// sets only the sign bit and -0.5 sets only the lower bit.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
	private void GetOnes(in double power, in uint one, ref uint buffer)
	{
		if (power > 0)
		{
			buffer |= one;
			if (power > threshold1)
			{
				buffer |= one >> 2;
			}
		}
		else if (power > threshold2)
		{
			buffer |= one >> 2;
		}
	}

    /// <summary>
    /// A nonzero increment means the word still has room, so buffer and mask are kept; zero means
    /// the last slot was used, so the word is stored and the next one starts at bit 15.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
	private unsafe void VeryFastPath(in uint increment, in uint buffer)
	{
		if (increment != 0)
		{
            this.buffer = buffer;
            mask = increment;
		}
		else
		{
            samples[iWrite++] = (ushort)buffer;
            this.buffer = 0;
            mask = 0x8000;
		}
	}

    /// <summary>
    /// Same as VeryFastPath, except that a new word restarts at bit 11 or bit 13, alternating
    /// through toggle.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private unsafe void Fast_Two_Channels_2_Plus_5_Over_2(in uint increment, in uint buffer)
    {
        if (increment != 0)
        {
            this.buffer = buffer;
            this.mask = increment;
        }
        else
        {
            samples[iWrite++] = (ushort)buffer;
            this.buffer = 0;
            toggle = !toggle;
            mask = toggle ? 2048u : 8192u;
        }
    }

    /// <summary>
    /// A new word restarts at bit 15 or bit 11, alternating through toggle.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private unsafe void Fast_Two_Channels_1_33_Over_2(in uint increment, in uint buffer)
    {
        if (increment != 0)
        {
            this.buffer = buffer;
            this.mask = increment;
        }
        else
        {
            samples[iWrite++] = (ushort)buffer;
            this.buffer = 0;
            toggle = !toggle;
            mask = toggle ? 32768u : 2048u;
        }
    }

    /// <summary>
    /// A new word restarts at bit 13 or bit 9, alternating through toggle.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private unsafe void Medium_Three_Channels_2_Plus_12_Over_5(in uint increment, in uint buffer)
    {
        if (increment != 0)
        {
            this.buffer = buffer;
            this.mask = increment;
        }
        else
        {
            samples[iWrite++] = (ushort)buffer;
            this.buffer = 0;
            toggle = !toggle;
            mask = toggle ? 8192u : 512u;
        }
    }

    /// <summary>
    /// With a single channel each call fills two adjacent bits, so a word started at bit 15 holds
    /// eight value pairs and is stored after bits 1 and 0.
    /// </summary>
    private void Write_1(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		GetOne(in one, in increment, ref buffer);
		increment >>= 1;
		GetOne(in zero, in increment, ref buffer);
		increment >>= 1;
		VeryFastPath(in increment, in buffer);
	}

	/// <summary>
	/// For the first of two channels, pairs land at bits 15-14, 11-10, 7-6 and 3-2; the shift by 3
	/// skips the other channel's pair.
	/// </summary>
	private void Fast_2_1(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		GetOne(in one, in increment, ref buffer);
		increment >>= 1;
		GetOne(in zero, in increment, ref buffer);
		increment >>= 3;
		VeryFastPath(in increment, in buffer);
	}

	/// <summary>
	/// The leading shift by 2 moves past the first channel's pair, which gives bits 13-12, 9-8, 5-4
	/// and 1-0, the complement of Fast_2_1.
	/// </summary>
	private void Fast_1_2(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		increment >>= 2;
		GetOne(in one, in increment, ref buffer);
		increment >>= 1;
		GetOne(in zero, in increment, ref buffer);
		increment >>= 1;
		VeryFastPath(in increment, in buffer);
	}

	/// <summary>
	/// The shift by 5 leaves room for two other channels' pairs. From bit 11 this writes 11-10 and
	/// 5-4 and then stores the word; from bit 13 it writes 13-12, 7-6 and 1-0.
	/// </summary>
	private void Medium_2_12(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		GetOne(in one, in increment, ref buffer);
		increment >>= 1;
		GetOne(in zero, in increment, ref buffer);
		increment >>= 5;
		Fast_Two_Channels_2_Plus_5_Over_2(in increment, in buffer);
	}

	/// <summary>
	/// From bit 15 this writes 15-14, 9-8 and 3-2; from bit 11 it writes 11-10 and 5-4.
	/// </summary>
	private void Medium_17_5(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		GetOne(in one, in increment, ref buffer);
		increment >>= 1;
		GetOne(in zero, in increment, ref buffer);
		increment >>= 5;
		Fast_Two_Channels_1_33_Over_2(in increment, in buffer);
	}

	/// <summary>
	/// From bit 15 this writes 15-14, 9-8 and 3-2. Later words alternate, starting with bit 9 (9-8,
	/// 3-2) and then bit 13 (13-12, 7-6, 1-0).
	/// </summary>
	private void Medium_17_12(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		GetOne(in one, in increment, ref buffer);
		increment >>= 1;
		GetOne(in zero, in increment, ref buffer);
		increment >>= 5;
		Medium_Three_Channels_2_Plus_12_Over_5(in increment, in buffer);
	}

	/// <summary>
	/// Two bits per value: from bit 15, one sets bits 15 and 13 and zero sets bits 14 and 12, then
	/// the shift by 3 moves to bit 11, so a word holds four value pairs.
	/// </summary>
	private void CatchAll(double one, double zero)
	{
		uint increment = mask;
		uint buffer = this.buffer;
		GetOnes(in one, in increment, ref buffer);
		increment >>= 1;
		GetOnes(in zero, in increment, ref buffer);
		increment >>= 3;
		VeryFastPath(in increment, in buffer);
	}
}
