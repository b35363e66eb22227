/*
 * Writes sample data to a series of output files capped at 2147483648 bytes each, and builds the
 * channel plan that sets the channel count, the frequency bands, the frame figures and the data
 * rate used by the sample writers. GetChannelPlan resolves the signals into distinct bands and
 * orders them through GetFrequencyBands. It then derives frame size, samples per channel and data
 * rate from the channel count and quantization. CreateSignal gives each channel a
 * SampleChannelWriter tied to that plan. HasPendingData takes merged segment memory from the
 * simulator output and writes it, opening the first file on the first call and the next numbered
 * file whenever the size cap is reached, with channelId counting the files opened.
 */
using Melmevo.DataTypes;
using Melmevo.Ephemeris;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Utilities;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using static Melmevo.Gnss.SatGen.LabSat2Output;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Writer for LabSat 3 files.
/// </summary>
public partial class LabSat3Output : LabSat2Output
{
    private readonly byte[] fileHeader;

    /// <summary>
    /// This is 2^31 bytes; once BytesWritten plus a packet would exceed it, the packet is split and
    /// the tail goes to a new file.
    /// </summary>
    private const long MaxLabSat3FileSizeInBytes = 2147483648L;

    private readonly string channel0;

    /// <summary>
    /// Index for the next output file; it is post-incremented on each WriteIdTag call, so the first
    /// file gets 0, and a failed open still uses up an index.
    /// </summary>
    private int channelId;

    /// <summary>
    /// Returns fileHeader, which HasPendingData copies to the start of the merged memory before the
    /// first file is written.
    /// </summary>
    private protected sealed override byte[] Payload
    {
        [DebuggerStepThrough]
        get => fileHeader;
    }

    private protected sealed override byte QuantizationOffset
    {
        [DebuggerStepThrough]
        get => 1;
    }

    private protected sealed override byte SubframeLength
    {
        [DebuggerStepThrough]
        get => (byte)IntConstants.ewj(82);
    }

    private protected sealed override byte BytesPerSample
    {
        [DebuggerStepThrough]
        get => 0;
    }

	internal override bool HasPendingData(SatelliteSimulator output)
    {
        // State is set here before merging and set again on every return path below.
        output.State = (CompressionLevel)IntConstants.ewj(8);
        Memory<byte> slice = MergeSegments(output);
        bool success = false;
        // A null stream means no file is open yet, so the header is placed at the front of the
        // slice and file 0 is opened before anything is written.
        if (OutputStream == null)
        {
            // This is the first time this has been written
            Payload.CopyTo(slice);
            if (WriteIdTag(channelId++))
            {
                // Only the byte count for the output's time-range width is written, which can be
                // less than the slice length.
                int byteCount = (int)GetOutputByteCount(output.TimeRange.Width);
                success = WriteBytes(slice.Slice(0, byteCount));
            }
        }
        else if (BytesWritten + slice.Length <= MaxLabSat3FileSizeInBytes)
        {
            // Normal case : there's enough space remaining to fit this whole packet in the file
            int byteCount = (int)GetOutputByteCount(output.TimeRange.Width);
            success = WriteBytes(slice.Slice(0, byteCount));
        }
        else
        {
            // Split packet over a file boundary
            int numberOfBytesToWriteNow = (int)(MaxLabSat3FileSizeInBytes - BytesWritten);
            // Worked case: BytesWritten 2147483000 with a 1000-byte slice gives 648 bytes here,
            // which fills the current file to exactly 2147483648; the other 352 bytes go to the
            // next file.
            if (numberOfBytesToWriteNow > 0)
            {
                // A failed partial write returns before a new file is opened, so the remainder is
                // not written.
                if (!WriteBytes(slice.Slice(0, numberOfBytesToWriteNow)))
                {
                    output.State = (CompressionLevel)IntConstants.ewj(19);
                    return false;
                }
            }
            if (!slice.IsEmpty)
            {
                // Opens the next numbered file so that the remaining bytes start a fresh file.
                if (!WriteIdTag(channelId++))
                {
                    output.State = (CompressionLevel)IntConstants.ewj(19);
                    return false;
                }
            }
            // The tail is everything in the slice after the split point; it is not limited by the
            // time-range byte count that the other branches use.
            success = WriteBytes(slice.Slice(numberOfBytesToWriteNow, slice.Length - numberOfBytesToWriteNow));
        }
        output.State = (CompressionLevel)IntConstants.ewj(19);
        return success;
    }

    private bool WriteIdTag(in int blockNumber)
    {
        // The path is the channel0 prefix, then fixed text, then the block number in a fixed
        // format, then a fixed suffix, so each block number gives its own file name.
        FilePath = $"{channel0}{StringTable.exa("", 60647)}{blockNumber.ToString(StringTable.exa("", 63713))}{StringTable.exa("", 58788)}";

        // The result of OpenFile decides whether the caller goes on to write.
        return OpenFile();
    }

    /// <summary>
    /// Each channel gets its own SampleChannelWriter over the given memory, and the writer reads
    /// ChannelPlan to find its position among the populated channels.
    /// </summary>
    internal sealed override SampleWriterBase CreateSignal(in Memory<byte> memory, Melmevo.Gnss.SatGen.Channel channel, in double approximateMaximumPowerOfOneBit) => new SampleChannelWriter(in memory, channel, ChannelPlan, in approximateMaximumPowerOfOneBit);

    public static ChannelPlan GetChannelPlan(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
    {
        var providedSignals = Signal.ResolveSignalsFromEnumerable(signalTypes);
        var distinctSignalTypes = providedSignals.Select(x => x.FrequencyBand).Distinct().ToArray();
        // Quantization is clamped against the number of distinct bands before the frame divisor is
        // derived from it.
        Quantization quantization = ClampQuantization(desiredQuantization, distinctSignalTypes.Length);
        FrequencyBand?[] bands = GetFrequencyBands(distinctSignalTypes);
        // Zero bands still count as one channel, so the divisions below and in GetDataRate get a
        // nonzero channel count.
        int numberOfChannels = bands.Count(x => x.HasValue);
        if (numberOfChannels == 0)
        {
            numberOfChannels = 1;
        }
        int frameSize = numberOfChannels == 3 ? IntConstants.ewj(32) : IntConstants.ewj(44);
        // Multiplication binds before the shift, so this is 2 × channels × quantization; for
        // example, 2 channels at a quantization value of 1 give a divisor of 4.
        int frameDivisor = numberOfChannels * (int)quantization << 1;
        int samplesPerChannel = frameSize / frameDivisor;
        int channelIndex = 0;

        //Convert distinct signal types to array of channels
        var channels = bands.Select(band =>
        {
            // A null slot advances channelIndex without producing a channel, so each channel ID
            // stays equal to its slot in bands; this relies on ToArray running the lambda in
            // order.
            if (!band.HasValue)
            {
                channelIndex++;
                return null;
            }
            var signals = providedSignals.Where(x => x.FrequencyBand == band.Value).ToArray();

            uint freq = (uint)band;

            decimal power = ToDecimalFrequency(band.Value);

            int localChannelID = channelIndex;

            ++channelIndex;

            return new Channel(in localChannelID, signals, new BandWrapper<FrequencyBand>(band.Value), in freq, in power, IntConstants.ewj(77), IntConstants.ewj(77), quantization, in frameSize, in samplesPerChannel);

        }).ToArray();

        // When no band produced a channel, a single channel with no signals on a fixed default
        // band replaces the array.
        if (!channels.Any(x => x != null))
        {
            //One empty channel, used when no signals are present to provide something to modulate
            channels = new Channel[] { new Channel(0, Array.Empty<Signal>(), new FrequencyBand[] { (FrequencyBand)IntConstants.ewj(35) }, (uint)IntConstants.ewj(35), ToDecimalFrequency((FrequencyBand)IntConstants.ewj(35)), IntConstants.ewj(77), IntConstants.ewj(77), quantization, in frameSize, in samplesPerChannel) };
        }

        int dataRate = GetDataRate(in numberOfChannels, quantization);

        return new ChannelPlan(channels, in dataRate);
    }

    /// <summary>
    /// Repeats the frame and sample computations of GetChannelPlan. The integer division runs
    /// before the multiplication, so the quotient is truncated first, and frameSize &gt;&gt; 3 is
    /// frameSize divided by 8.
    /// </summary>
    private static int GetDataRate(in int numberOfChannels, Quantization quantization)
    {
        int frameDivisor = numberOfChannels * (int)quantization << 1;
        int frameSize = numberOfChannels == 3 ? IntConstants.ewj(32) : IntConstants.ewj(44);
        int samplesPerChannel = frameSize / frameDivisor;
        return IntConstants.ewj(77) / samplesPerChannel * (frameSize >> 3);
    }

    /// <summary>
    /// Puts bands in a fixed order. One band passes through. Two bands are taken in a set order
    /// from three candidates, skipping any not present, so bands outside those candidates give
    /// fewer entries. Three bands always yield the same three candidates, whatever was passed. Any
    /// other count, zero included, is logged and gives an empty array.
    /// </summary>
    private static FrequencyBand?[] GetFrequencyBands(FrequencyBand[] distinctSignalTypes)
    {
        int numberOfFrequencyBands = distinctSignalTypes.Length;
        List<FrequencyBand?> bands = new();
        if (numberOfFrequencyBands == 1)
        {
            bands.Add(distinctSignalTypes[0]);
        }
        else if (numberOfFrequencyBands == 2)
        {
            if (distinctSignalTypes.Contains((FrequencyBand)IntConstants.ewj(35)))
            {
                bands.Add((FrequencyBand)IntConstants.ewj(35));
            }
            if (distinctSignalTypes.Contains((FrequencyBand)IntConstants.ewj(66)))
            {
                bands.Add((FrequencyBand)IntConstants.ewj(66));
            }
            if (distinctSignalTypes.Contains((FrequencyBand)IntConstants.ewj(64)))
            {
                bands.Add((FrequencyBand)IntConstants.ewj(64));
            }
        }
        else if (numberOfFrequencyBands == 3)
        {
            bands.Add((FrequencyBand)IntConstants.ewj(35));
            bands.Add((FrequencyBand)IntConstants.ewj(64));
            bands.Add((FrequencyBand)IntConstants.ewj(66));
        }
        else
        {
            RLLogger.GetLogger().LogMessage($"Not supported yet: {numberOfFrequencyBands}");
        }
        return bands.ToArray();
    }
}
