/*
 * Produces the encoded symbol stream of a BeiDou navigation signal for the source's valid time
 * range. The static constructor derives symbol interval, frame duration and frames per week from
 * the bit rate of the signal found for a fixed code symbol. GetPayloadMemory rounds the range out
 * to whole frames and builds each frame in a SlidingBuffer: preamble, satellite ID, page fields,
 * CRC-24Q and LDPC parity. It then slices the result back to the exact range, and it throws if any
 * frame time lacks an ephemeris.
 */
using System;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.BDS;
using Melmevo.Gnss.SatGen;

internal sealed class BeiDouNavigationSignal : BeiDouD2MessageBuilder
{
    private static readonly Melmevo.Gnss.SatGen.Signal SignalB1C_Data;
    /// <summary>
    /// Duration of one symbol: one second divided by the signal's bit rate, also exposed as
    /// SampleInterval.
    /// </summary>
    private static readonly GnssTimeSpan BdsEphemDataSendInterval;
    private static readonly int FrameSeconds;
    private static readonly int FramesPerWeek;
    private static readonly SatelliteId[] BdsPageSvids;

    static BeiDouNavigationSignal()
    {
        SignalB1C_Data = Melmevo.Gnss.SatGen.Signal.FindSatelliteSource((CodeLengthSymbol)IntConstants.GetInt(40));
        BdsEphemDataSendInterval = GnssTimeSpan.OneSecond / (long)SignalB1C_Data.BitRate;
        // Frame duration in whole seconds, a per-frame symbol count divided by the bit rate.
        // Integer division drops any remainder.
        FrameSeconds = IntConstants.GetInt(81) / SignalB1C_Data.BitRate;
        // Frames per week; multiplying before dividing keeps the bit rate from being truncated
        // first.
        FramesPerWeek = IntConstants.GetInt(249) * SignalB1C_Data.BitRate / IntConstants.GetInt(81);

        // Slots not set here keep the default SatelliteId. The set slot receives the ID that
        // GetPayloadMemory tests before writing the extra page data.
        SatelliteId[] pageSvids = new SatelliteId[IntConstants.GetInt(1)];
        pageSvids[IntConstants.GetInt(2)] = (SatelliteId)(uint)IntConstants.GetInt(0);
        BdsPageSvids = pageSvids;
    }

    public BeiDouNavigationSignal(Satellite satellite, BeiDouAlmanac almanac, in Range<GnssTime, GnssTimeSpan> range, SimulationParams simulationParams)
        : base(satellite, almanac, in range, simulationParams)
    { }

    /// <summary>
    /// One sample per symbol: the count equals the bit rate, at one symbol interval each.
    /// </summary>
    private protected override int SampleCount => SignalB1C_Data.BitRate;

    private protected override GnssTimeSpan SampleInterval => BdsEphemDataSendInterval;

    internal override ReadOnlyMemory<byte> GetPayloadMemory()
    {
        Range<GnssTime, GnssTimeSpan> range = ValidRange;

        // Integer division rounds the start down to a frame boundary. With a FrameSeconds of 10, a
        // start at second 125 gives frame 12, a firstFrameTime at second 120 and a 5 s
        // startOffset.
        int firstFrame = range.Start.BeiDouSecondOfWeek / FrameSeconds;
        int lastFrame = range.End.BeiDouSecondOfWeek / FrameSeconds;
        int week = range.Start.BeiDouWeek;

        GnssTime firstFrameTime = GnssTime.FromBeiDou(week, firstFrame * FrameSeconds);

        GnssTimeSpan startOffset = range.Start - firstFrameTime;
        GnssTimeSpan endOffset = range.End - firstFrameTime;

        // Ranges that cross week boundaries add FramesPerWeek for each week crossed.
        int weekCount = range.End.BeiDouWeek - range.Start.BeiDouWeek;
        int frameCount = lastFrame - firstFrame + IntConstants.GetInt(1) + weekCount * FramesPerWeek;

        // Adds one more frame when the end still lies beyond what frameCount frames cover, so the
        // final partial frame is encoded.
        if (endOffset - frameCount * GnssTimeSpan.FromSeconds(FrameSeconds) > GnssTimeSpan.Zero)
            frameCount += IntConstants.GetInt(1);

        int subframe = firstFrame;
        // Offsetting by SatelliteIndex gives each satellite a different starting slot in the page
        // table.
        int slotIndex = (firstFrame + SatelliteIndex) % BdsPageSvids.Length;

        // Header and page payload fields are copied from this buffer, so they carry its fixed
        // content rather than message data.
        ReadOnlySpan<byte> dataStream = EmptyCodeBuffer.AsSpan();

        // Capacity is frameCount frames of the same per-frame symbol count used for FrameSeconds.
        // The third argument is the window offset where the LDPC output is later written.
        var encDataUnit = new SlidingBuffer(frameCount * IntConstants.GetInt(81), IntConstants.GetInt(81), IntConstants.GetInt(316));

        for (int m = IntConstants.GetInt(2); m < frameCount; m += IntConstants.GetInt(1))
        {
            GnssTime subframeTime = GnssTime.FromBeiDou(week, subframe * FrameSeconds);

            // Only the presence of an ephemeris at the frame time is checked here. A missing one
            // aborts the whole payload.
            if (Almanac.GetEphemeris(SatelliteIndex, (SignalType)IntConstants.GetInt(149), subframeTime, LeapSeconds) is not AlmanacEntry)
            {
                throw new InvalidOperationException($"Ephemeris for satellite {SatelliteId} at {subframeTime} have not been found.");
            }

            // Reserve opens this frame's window before any field is appended and Flush closes it
            // after encoding, so the fields in between must keep this order.
            encDataUnit.Reserve();

            // Set Header
            Preamble.AsSpan().CopyTo(encDataUnit.AdvanceSlice(Preamble.Length));

            long value = SatelliteId;
            Span<byte> bits = encDataUnit.AdvanceSlice(IntConstants.GetInt(16));
            Code.Dec2Bin(ref value, ref bits);

            // A single flag bit set to a constant.
            bits = encDataUnit.AdvanceSlice(IntConstants.GetInt(1));
            bits[IntConstants.GetInt(2)] = (byte)IntConstants.GetInt(1);

            dataStream.Slice(IntConstants.GetInt(2), IntConstants.GetInt(19)).CopyTo(encDataUnit.AdvanceSlice(IntConstants.GetInt(19)));

            SatelliteId pageSvid = BdsPageSvids[slotIndex];
            value = (uint)pageSvid;
            bits = encDataUnit.AdvanceSlice(IntConstants.GetInt(16));
            Code.Dec2Bin(ref value, ref bits);

            // Extra page data is written only for the page ID equal to this constant. Other pages
            // skip the field.
            if ((int)pageSvid == IntConstants.GetInt(0))
            {
                int length = IntConstants.GetInt(70);
                dataStream.Slice(IntConstants.GetInt(2), length).CopyTo(encDataUnit.AdvanceSlice(length));
            }

            // The CRC covers a fixed span of the window from a fixed offset and is written as the
            // next field.
            ReadOnlySpan<byte> crcInput = encDataUnit.Window.Slice(IntConstants.GetInt(14), IntConstants.GetInt(289));
            bits = encDataUnit.AdvanceSlice(IntConstants.GetInt(52));
            CRC24Q.Compute(ref crcInput, ref bits);

            // LDPC reads a longer window span than the CRC input and writes its parity starting at
            // the offset given to the SlidingBuffer constructor.
            ReadOnlySpan<byte> ldpcInput = encDataUnit.Window.Slice(IntConstants.GetInt(14), IntConstants.GetInt(317));
            Span<byte> window = encDataUnit.Window;
            Span<byte> ldpcOutput = window.Slice(IntConstants.GetInt(316));
            LDPC.Encode(ref ldpcInput, ref ldpcOutput);

            encDataUnit.Flush();

            // slotIndex cycles through the page table, one slot per frame.
            if ((slotIndex += IntConstants.GetInt(1)) == BdsPageSvids.Length)
                slotIndex = IntConstants.GetInt(2);

            subframe += IntConstants.GetInt(1);
        }

        // Offsets become symbol indices counted from the first frame's start. With a bit rate of
        // 100, a 5 s startOffset skips the first 500 symbols.
        var startIndex = (int)(startOffset / SampleInterval);
        var endIndex = (int)(endOffset / SampleInterval);

        // Return a memory area synchronized with the start of signal generation
        return encDataUnit.Memory.Slice(startIndex, endIndex - startIndex);
    }
}
