/*
 * Builds the navigation symbol stream for one BeiDou satellite over a requested time range and
 * returns it as a byte slice with one byte per sample. GetPayloadMemory moves the range start back
 * to a frame boundary, works out how many subframes cover the range, and writes each subframe into
 * a SlidingBuffer. Each subframe has a BCH-protected header word, followed by content chosen by
 * subframe number and by rotating page counters, drawn from the satellite's ephemeris, the
 * almanac, integrity flags and fixed filler codes. Each data word is closed by EncodeWord, and the
 * finished buffer is cut to the exact start and end offsets. Static timing values are computed
 * once in the static constructor and shared by all instances, while ToBits and WriteValue wrap
 * Code.Dec2Bin for every field.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.BDS;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;
using Melmevo.Utilities;

internal sealed partial class BeiDouNavFrameBuilder : BdsSubframeBuilder
{
    /// <summary>
    /// Samples per second of payload, one per navigation symbol. Multiplied by SampleInterval it
    /// gives one second, up to rounding in the GnssTimeSpan division, and GetPayloadMemory relies
    /// on this when it sizes its buffer.
    /// </summary>
    private protected override int SampleCount
    {
        // DebuggerStepThrough makes the debugger step over this trivial getter instead of into it.
        [DebuggerStepThrough]
        get
        {
            return SignalInfo.SymbolRate;
        }
    }

    /// <summary>
    /// Duration of one sample, equal to one symbol. GetPayloadMemory divides its start and end
    /// offsets by this value to turn times into buffer indices.
    /// </summary>
    private protected override GnssTimeSpan SampleInterval
    {
        [DebuggerStepThrough]
        get
        {
            return SymbolDuration;
        }
    }

    /// <summary>
    /// Runs once, before the first instance or static member is used, and fills the static timing
    /// values and status pattern shared by every builder.
    /// </summary>
    static BeiDouNavFrameBuilder()
    {
        // The signal description is looked up from a CodeLengthSymbol built from
        // IntConstants.Get(16). Its SymbolRate drives both sample properties and the symbol
        // duration below.
        SignalInfo = Signal.FindSatelliteSource((CodeLengthSymbol)IntConstants.Get(16));
        // Symbol duration is one second divided by the symbol rate. For example, a rate of 200
        // symbols per second would give 5 ms per symbol.
        SymbolDuration = GnssTimeSpan.OneSecond / SignalInfo.SymbolRate;
        // A frame lasts IntConstants.Get(15) seconds and holds IntConstants.Get(19) subframes, so
        // each subframe lasts their quotient. GetPayloadMemory uses the same two constants for
        // frame alignment and subframe numbering, so they must stay consistent with this line.
        SubframeDuration = GnssTimeSpan.FromSeconds(IntConstants.Get(15)) / IntConstants.Get(19);
        // Fixed pattern of IntConstants.Get(10) elements with only one element set. It is copied
        // verbatim into the first word of every integrity subframe.
        byte[] statusBits = new byte[IntConstants.Get(10)];
        statusBits[IntConstants.Get(1)] = (byte)IntConstants.Get(1);
        // Stored in a static field shared by all instances, so writing into the array would change
        // every later integrity subframe of every builder.
        StatusBits = statusBits;
    }

    /// <summary>
    /// Keeps no state of its own and hands all arguments to the BdsSubframeBuilder constructor. The
    /// range is passed as a readonly reference with in, so no copy of the struct is made here.
    /// </summary>
    public BeiDouNavFrameBuilder(Satellite satellite, BeiDouAlmanac almanac, in Range<GnssTime, GnssTimeSpan> range, SimulationParams simulationParams)
        : base(satellite, almanac, in range, simulationParams)
    {
    }

    /// <summary>
    /// Generates the symbols for ValidRange. Work starts at the frame boundary at or before
    /// ValidRange.Start, because subframe numbers and page counters are counted from frames. Whole
    /// subframes are written until the end is covered, and only at the end is the buffer cut to the
    /// requested interval. Throws InvalidOperationException when no ephemeris exists for a frame
    /// time.
    /// </summary>
    internal sealed override ReadOnlyMemory<byte> GetPayloadMemory()
    {
        // Integer division rounds the start second of week down to a frame index. For example,
        // with frames of 20 s (an arbitrary figure), second 95 gives frame 4 starting at second
        // 80, and startOffset below becomes 15 s.
        int frameIndex = ValidRange.Start.BeiDouSecondOfWeek / IntConstants.Get(15);
        int frameSecond = frameIndex * IntConstants.Get(15);
        int week = ValidRange.Start.BeiDouWeek;
        // frameStart keeps the same week as ValidRange.Start; only the second of week is rounded
        // down.
        GnssTime frameStart = GnssTime.FromBeiDou(week, frameSecond);
        // Both offsets are measured from frameStart, not from ValidRange.Start. startOffset is
        // used at the end to drop the symbols written before the requested start.
        GnssTimeSpan startOffset = ValidRange.Start - frameStart;
        GnssTimeSpan endOffset = ValidRange.End - frameStart;
        // Truncating division counts the whole subframes up to the end offset. For example, an end
        // offset of 2.5 subframe lengths gives 2, the positive remainder below raises it to 3, and
        // the end is covered.
        int subframeCount = (int)(endOffset / SubframeDuration);
        // Any leftover time past the last whole subframe adds exactly one more subframe. An end
        // offset that is an exact multiple adds none.
        if (endOffset - subframeCount * SubframeDuration > GnssTimeSpan.Zero)
        {
            subframeCount += IntConstants.Get(1);
        }
        // subframeCounter counts subframes from the start of the week. Seeding it with frameIndex
        // times subframes-per-frame lets subframeNumber and frameCounter be derived from it as it
        // grows.
        int subframeCounter = frameIndex * IntConstants.Get(19);
        // Agrees with the counter: subframeCounter is a multiple of IntConstants.Get(19), so the
        // formula at the bottom of the loop would also give IntConstants.Get(1) here.
        int subframeNumber = IntConstants.Get(1);
        // The three page counters rotate with periods IntConstants.Get(7), Get(16) and Get(181)
        // and are seeded from frameIndex. A range that starts in a given frame therefore always
        // begins on the same pages, whenever generation is requested.
        int pageNumber = frameIndex % IntConstants.Get(7) + IntConstants.Get(1);
        int integrityPage = frameIndex % IntConstants.Get(16) + IntConstants.Get(1);
        int almanacPage = frameIndex % IntConstants.Get(181) + IntConstants.Get(1);
        // Equals frameIndex at this point, because subframeCounter was just set to frameIndex
        // times the same divisor. It is incremented each time subframeNumber wraps.
        int frameCounter = subframeCounter / IntConstants.Get(19);
        // Three fixed bit sequences from SatelliteSignalSource. reserved fills unused fields and
        // padding words, while oddCode and evenCode fill the tail of a page's last word and its
        // encoded padding word.
        ReadOnlySpan<byte> reserved = SatelliteSignalSource.EmptyCodeBuffer;
        ReadOnlySpan<byte> oddCode = SatelliteSignalSource.OddIndexCode;
        ReadOnlySpan<byte> evenCode = SatelliteSignalSource.EvenIndexCode;
        // SampleCount is symbols per second, so subframes × SubframeDuration × SampleCount is a
        // time span whose Seconds value equals the symbol count. For example, 3 subframes of 2 s
        // at 100 symbols per second give 600, so the buffer holds 600 one-byte symbols.
        GnssTimeSpan totalDuration = subframeCount * SubframeDuration * SampleCount;
        // The cast drops any fraction, so the length is a whole number of symbols.
        int bufferLength = (int)totalDuration.Seconds;
        // SlidingBuffer receives the total length and two further constants. Every later write
        // goes through its Reserve, ReserveLength, AdvanceSlice, Window, OffsetWindow and
        // CarryOverPrevious members.
        SlidingBuffer buffer = new SlidingBuffer(bufferLength, IntConstants.Get(58), IntConstants.Get(50));
        // One scratch array is reused by every EncodeWord call in the loop, so it must be at least
        // as long as buffer.OffsetWindow ever is.
        Span<byte> scratch = new byte[IntConstants.Get(50)];

        // Each pass writes one complete subframe. The state carried between passes is
        // subframeCounter, subframeNumber, frameCounter and the three page counters, all updated
        // together at the bottom of the loop.
        for (int subframe = IntConstants.Get(2); subframe < subframeCount; subframe += IntConstants.Get(1))
        {
            // frameTime is the start of the frame this subframe belongs to, so all subframes of
            // one frame query the ephemeris and almanac with the same time.
            GnssTime frameTime = GnssTime.FromBeiDou(week, frameCounter * IntConstants.Get(15));
            // The satellite's own entry is fetched for every subframe, not only ephemeris pages,
            // because integrity and almanac branches also read fields from it. The as cast yields
            // null for a result of another type, which is treated like a missing entry.
            AlmanacEntry ephemeris = Almanac.FindEphemeris(SatelliteIndex, (SignalType)IntConstants.Get(142), in frameTime, LeapSeconds) as AlmanacEntry;
            // Missing data is fatal here. The whole call fails rather than returning a partial
            // stream.
            if (ephemeris == null)
            {
                // The message is assembled from StringTable entries with SatelliteId inserted, so
                // the failing satellite can be identified.
                throw new InvalidOperationException($"{StringTable.Get("", 57575)}{StringTable.Get("", 61955)}{StringTable.Get("", 58837)}{SatelliteId}{StringTable.Get("", 58133)}");
            }

            // frameCounter is reduced modulo IntConstants.Get(312) before it is scaled to seconds.
            // This keeps the time field bounded however far frameCounter advances during a long
            // range.
            long frameSecondOfWeek = frameCounter % IntConstants.Get(312) * IntConstants.Get(15);
            // The time is converted to bits once and split into two parts. secondsHigh goes into
            // the header word, and secondsLow opens the first data word of every subframe branch.
            ReadOnlySpan<byte> secondsBits = ToBits(frameSecondOfWeek, IntConstants.Get(48));
            ReadOnlySpan<byte> secondsHigh = secondsBits.Slice(IntConstants.Get(2), IntConstants.Get(38));
            ReadOnlySpan<byte> secondsLow = secondsBits.Slice(IntConstants.Get(38), IntConstants.Get(40));
            // The header word is built differently from data words. It uses ReserveLength instead
            // of Reserve, and its parity comes from Encode_15_11_1 on fixed slices of the window
            // rather than from EncodeWord.
            buffer.ReserveLength(IntConstants.Get(54));
            // The preamble, subframe number and secondsHigh are laid down one after another, so
            // their order here fixes their order in the header.
            Preamble.CopyTo(buffer.AdvanceSlice(IntConstants.Get(43)));
            WriteValue(subframeNumber, buffer.AdvanceSlice(IntConstants.Get(15)));
            secondsHigh.CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
            // The header slice starts IntConstants.Get(43) bits into the window, which is the
            // length given to the preamble. The preamble is therefore outside the data that this
            // BCH code protects.
            ReadOnlySpan<byte> header = buffer.Window.Slice(IntConstants.Get(43), IntConstants.Get(39));
            Span<byte> headerParity = buffer.Window.Slice(IntConstants.Get(54));
            // Both spans are passed by ref as Encode_15_11_1 requires. Parity is written straight
            // into the window, starting at offset IntConstants.Get(54).
            BCH.Encode_15_11_1(ref header, ref headerParity);

            // Content is chosen by subframe number. Counting Reserve calls (including Reserve used
            // as an EncodeInto target), pageBuffer copies and CarryOverPrevious calls, every case
            // except default fills nine slots after the header. A changed or new branch must keep
            // that count so subframes stay the same length.
            switch (subframeNumber - IntConstants.Get(1))
            {
                // pageNumber selects which slice of the orbit and clock parameters this subframe
                // carries, so the full set is spread over consecutive frames.
                case 0:
                    {
                        // pageBuffer receives one encoded padding word from whichever page runs.
                        // The copies after the inner switch then write it into the trailing slots.
                        Span<byte> pageBuffer = new byte[IntConstants.Get(58)];
                        // Fields too long for the space left in a word are converted once with
                        // ToBits and split: the leading bits finish the current word and the rest
                        // open the next. A field that crosses a page is recomputed on the next
                        // page and continued from a later offset.
                        switch (pageNumber - IntConstants.Get(1))
                        {
                            // Page carrying a bit derived from IsTracked, a constant field,
                            // WeekNumber, ReferenceTime and reserved bits. It ends with oddCode
                            // filler and an encoded oddCode padding word.
                            case 0:
                                {
                                    // Every data word follows the same steps. Reserve starts it,
                                    // AdvanceSlice calls lay down its fields, and EncodeWord
                                    // encodes whatever buffer.OffsetWindow then holds, so the
                                    // fields written must exactly fill the word.
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    Span<byte> healthBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                    // The bit is set by comparing IsTracked, taken as 0 or 1, with
                                    // IntConstants.Get(2).
                                    healthBit[IntConstants.Get(2)] = (byte)((ephemeris.IsTracked ? 1 : 0) == IntConstants.Get(2) ? 1 : 0);
                                    WriteValue(IntConstants.Get(2), buffer.AdvanceSlice(IntConstants.Get(19)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    WriteValue(IntConstants.Get(2), buffer.AdvanceSlice(IntConstants.Get(8)));
                                    WriteValue(ephemeris.WeekNumber, buffer.AdvanceSlice(IntConstants.Get(41)));
                                    // ReferenceTime is scaled by IntConstants.GetDouble(451)
                                    // before conversion. The result straddles the second and third
                                    // data words and is split at offset IntConstants.Get(19).
                                    ReadOnlySpan<byte> timeBits = ToBits(ephemeris.ReferenceTime * IntConstants.GetDouble(451), IntConstants.Get(45));
                                    timeBits.Slice(IntConstants.Get(2), IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    timeBits.Slice(IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    // The same reserved prefix is reused for several unused
                                    // fields, in the third and fourth words.
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    // The padding word is encoded into pageBuffer, not into the
                                    // buffer itself. It reaches the buffer only through the copies
                                    // after the switch.
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            case 1:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    // When the entry's IonoAlpha is null, the builder's IonoAlpha
                                    // is used instead; beta below falls back in the same way.
                                    double[] alpha = ephemeris.IonoAlpha ?? IonoAlpha;
                                    // Each coefficient has its own scale factor. The first and
                                    // last alpha values are split across words, while the middle
                                    // two fit whole and go in through WriteValue.
                                    ReadOnlySpan<byte> alpha0Bits = ToBits(alpha[IntConstants.Get(2)] * IntConstants.GetDouble(389), IntConstants.Get(38));
                                    alpha0Bits.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    alpha0Bits.Slice(IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    WriteValue(alpha[IntConstants.Get(1)] * IntConstants.GetDouble(390), buffer.AdvanceSlice(IntConstants.Get(38)));
                                    WriteValue(alpha[IntConstants.Get(10)] * IntConstants.GetDouble(388), buffer.AdvanceSlice(IntConstants.Get(38)));
                                    // The last alpha value straddles the word boundary at offset
                                    // IntConstants.Get(8).
                                    ReadOnlySpan<byte> alpha3Bits = ToBits(alpha[IntConstants.Get(15)] * IntConstants.GetDouble(388), IntConstants.Get(38));
                                    alpha3Bits.Slice(IntConstants.Get(2), IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    alpha3Bits.Slice(IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                    // The beta values use the same null fallback as alpha and the
                                    // same split of the first and last coefficients across words.
                                    double[] beta = ephemeris.IonoBeta ?? IonoBeta;
                                    WriteValue(beta[IntConstants.Get(2)] * IntConstants.GetDouble(391), buffer.AdvanceSlice(IntConstants.Get(38)));
                                    WriteValue(beta[IntConstants.Get(1)] * IntConstants.GetDouble(392), buffer.AdvanceSlice(IntConstants.Get(38)));
                                    ReadOnlySpan<byte> beta2Bits = ToBits(beta[IntConstants.Get(10)] * IntConstants.GetDouble(393), IntConstants.Get(38));
                                    beta2Bits.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    beta2Bits.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    WriteValue(beta[IntConstants.Get(15)] * IntConstants.GetDouble(393), buffer.AdvanceSlice(IntConstants.Get(38)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // This page places a whole encoded reserved word in the second slot,
                            // then ClockBias and the start of ClockDrift. The next page continues
                            // ClockDrift.
                            case 2:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    // EncodeInto writes directly into the slot returned by
                                    // Reserve, so this word needs no EncodeWord call. The Reserve
                                    // that follows starts the next slot.
                                    EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                    buffer.Reserve();
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    // ClockBias is scaled by IntConstants.GetDouble(380),
                                    // converted to IntConstants.Get(52) bits and split at
                                    // IntConstants.Get(40) across two words.
                                    ReadOnlySpan<byte> biasBits = ToBits(ephemeris.ClockBias * IntConstants.GetDouble(380), IntConstants.Get(52));
                                    biasBits.Slice(IntConstants.Get(2), IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    biasBits.Slice(IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    // Only the leading bits of the drift go out on this page. The
                                    // next page recomputes driftBits from the same ephemeris field
                                    // and sends further slices of it.
                                    ReadOnlySpan<byte> driftBits = ToBits(ephemeris.ClockDrift * IntConstants.GetDouble(452), IntConstants.Get(50));
                                    driftBits.Slice(IntConstants.Get(2), IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Continues ClockDrift, then sends ClockDriftRate, a constant field,
                            // MeanMotionDifference and the first part of Cuc, which the next page
                            // completes.
                            case 3:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> driftBits = ToBits(ephemeris.ClockDrift * IntConstants.GetDouble(452), IntConstants.Get(50));
                                    driftBits.Slice(IntConstants.Get(8), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    driftBits.Slice(IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    // ClockDriftRate is split after IntConstants.Get(7) bits, so
                                    // only its final bits open the following word.
                                    ReadOnlySpan<byte> driftRateBits = ToBits(ephemeris.ClockDriftRate * IntConstants.GetDouble(96), IntConstants.Get(39));
                                    driftRateBits.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    driftRateBits.Slice(IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                    WriteValue(IntConstants.Get(1), buffer.AdvanceSlice(IntConstants.Get(19)));
                                    // Angular fields are multiplied by AngleScale and then by
                                    // their own factor before conversion. Every angle on the later
                                    // pages uses the same two-step scaling.
                                    WriteValue(ephemeris.MeanMotionDifference * AngleScale * IntConstants.GetDouble(375), buffer.AdvanceSlice(IntConstants.Get(44)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    ReadOnlySpan<byte> cucBits = ToBits(ephemeris.Cuc * IntConstants.GetDouble(374), IntConstants.Get(46));
                                    cucBits.Slice(IntConstants.Get(2), IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(42)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Finishes Cuc, then sends MeanAnomaly, Cus and the start of
                            // Eccentricity.
                            case 4:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> cucBits = ToBits(ephemeris.Cuc * IntConstants.GetDouble(374), IntConstants.Get(46));
                                    cucBits.Slice(IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                    // MeanAnomaly spans three words: its head ends the first data
                                    // word, a middle slice fills the second word completely, and
                                    // its tail opens the third.
                                    ReadOnlySpan<byte> anomalyBits = ToBits(ephemeris.MeanAnomaly * AngleScale * IntConstants.GetDouble(374), IntConstants.Get(32));
                                    anomalyBits.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    anomalyBits.Slice(IntConstants.Get(10), IntConstants.Get(50)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(50)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    anomalyBits.Slice(IntConstants.Get(52)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    ReadOnlySpan<byte> cusBits = ToBits(ephemeris.Cus * IntConstants.GetDouble(374), IntConstants.Get(46));
                                    cusBits.Slice(IntConstants.Get(2), IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(42)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    cusBits.Slice(IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> eccentricityBits = ToBits(ephemeris.Eccentricity * IntConstants.GetDouble(380), IntConstants.Get(32));
                                    eccentricityBits.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Continues Eccentricity, sends SqrtA across three words and starts
                            // Cic.
                            case 5:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> eccentricityBits = ToBits(ephemeris.Eccentricity * IntConstants.GetDouble(380), IntConstants.Get(32));
                                    eccentricityBits.Slice(IntConstants.Get(7), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    eccentricityBits.Slice(IntConstants.Get(44)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(44)));
                                    // SqrtA has its own scale, IntConstants.GetDouble(381); its
                                    // middle slice fills an entire word on its own.
                                    ReadOnlySpan<byte> sqrtABits = ToBits(ephemeris.SqrtA * IntConstants.GetDouble(381), IntConstants.Get(32));
                                    sqrtABits.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    sqrtABits.Slice(IntConstants.Get(16), IntConstants.Get(50)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(50)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    sqrtABits.Slice(IntConstants.Get(14)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> cicBits = ToBits(ephemeris.Cic * IntConstants.GetDouble(374), IntConstants.Get(46));
                                    cicBits.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Finishes Cic, sends Cis whole, repeats ReferenceTime and starts
                            // Inclination.
                            case 6:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> cicBits = ToBits(ephemeris.Cic * IntConstants.GetDouble(374), IntConstants.Get(46));
                                    cicBits.Slice(IntConstants.Get(7), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    cicBits.Slice(IntConstants.Get(44)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    WriteValue(ephemeris.Cis * IntConstants.GetDouble(374), buffer.AdvanceSlice(IntConstants.Get(46)));
                                    // ReferenceTime is sent on this page and on the first page
                                    // with the same scale and width, so both copies carry the same
                                    // bits.
                                    ReadOnlySpan<byte> timeBits = ToBits(ephemeris.ReferenceTime * IntConstants.GetDouble(451), IntConstants.Get(45));
                                    timeBits.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    timeBits.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(43)));
                                    ReadOnlySpan<byte> inclinationBits = ToBits(ephemeris.Inclination * AngleScale * IntConstants.GetDouble(374), IntConstants.Get(32));
                                    inclinationBits.Slice(IntConstants.Get(2), IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(37)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    inclinationBits.Slice(IntConstants.Get(37), IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(42)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Completes Inclination, then sends Crc, Crs and the start of
                            // RightAscensionRate.
                            case 7:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> inclinationBits = ToBits(ephemeris.Inclination * AngleScale * IntConstants.GetDouble(374), IntConstants.Get(32));
                                    inclinationBits.Slice(IntConstants.Get(49), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    inclinationBits.Slice(IntConstants.Get(55)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                    // Crc and Crs share the scale IntConstants.GetDouble(436). Crc
                                    // crosses a word boundary, while Crs fits whole and is written
                                    // with WriteValue.
                                    ReadOnlySpan<byte> crcBits = ToBits(ephemeris.Crc * IntConstants.GetDouble(436), IntConstants.Get(46));
                                    crcBits.Slice(IntConstants.Get(2), IntConstants.Get(45)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(45)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    crcBits.Slice(IntConstants.Get(45)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                    WriteValue(ephemeris.Crs * IntConstants.GetDouble(436), buffer.AdvanceSlice(IntConstants.Get(46)));
                                    ReadOnlySpan<byte> ascensionRateBits = ToBits(ephemeris.RightAscensionRate * AngleScale * IntConstants.GetDouble(375), IntConstants.Get(52));
                                    ascensionRateBits.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    ascensionRateBits.Slice(IntConstants.Get(15), IntConstants.Get(44)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(44)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Completes RightAscensionRate, then sends RightAscension across three
                            // words and starts ArgumentOfPerigee.
                            case 8:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> ascensionRateBits = ToBits(ephemeris.RightAscensionRate * AngleScale * IntConstants.GetDouble(375), IntConstants.Get(52));
                                    ascensionRateBits.Slice(IntConstants.Get(47)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                    ReadOnlySpan<byte> ascensionBits = ToBits(ephemeris.RightAscension * AngleScale * IntConstants.GetDouble(374), IntConstants.Get(32));
                                    ascensionBits.Slice(IntConstants.Get(2), IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    ascensionBits.Slice(IntConstants.Get(1), IntConstants.Get(50)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(50)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    ascensionBits.Slice(IntConstants.Get(51)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                    ReadOnlySpan<byte> perigeeBits = ToBits(ephemeris.ArgumentOfPerigee * AngleScale * IntConstants.GetDouble(374), IntConstants.Get(32));
                                    perigeeBits.Slice(IntConstants.Get(2), IntConstants.Get(41)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    perigeeBits.Slice(IntConstants.Get(41), IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(42)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    break;
                                }
                            // Any other page finishes ArgumentOfPerigee and sends InclinationRate.
                            // It writes only two data words, so it encodes evenCode rather than
                            // oddCode as padding and copies it twice more to reach nine slots.
                            default:
                                {
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(8)));
                                    ReadOnlySpan<byte> perigeeBits = ToBits(ephemeris.ArgumentOfPerigee * AngleScale * IntConstants.GetDouble(374), IntConstants.Get(32));
                                    perigeeBits.Slice(IntConstants.Get(55)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                    // InclinationRate uses the rate scale
                                    // IntConstants.GetDouble(375), the same one used for
                                    // MeanMotionDifference and RightAscensionRate.
                                    ReadOnlySpan<byte> inclinationRateBits = ToBits(ephemeris.InclinationRate * AngleScale * IntConstants.GetDouble(375), IntConstants.Get(42));
                                    inclinationRateBits.Slice(IntConstants.Get(2), IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    inclinationRateBits.Slice(IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(18)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(evenCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), pageBuffer);
                                    // These two copies plus the five after the switch give the
                                    // seven padding slots this shorter page needs.
                                    pageBuffer.CopyTo(buffer.Reserve());
                                    pageBuffer.CopyTo(buffer.Reserve());
                                    break;
                                }
                        }
                        // Every page branch ends here with five copies of its padding word.
                        // pageBuffer is filled inside each branch, so moving these copies ahead of
                        // the branch would write an unfilled array.
                        pageBuffer.CopyTo(buffer.Reserve());
                        pageBuffer.CopyTo(buffer.Reserve());
                        pageBuffer.CopyTo(buffer.Reserve());
                        pageBuffer.CopyTo(buffer.Reserve());
                        pageBuffer.CopyTo(buffer.Reserve());
                        break;
                    }
                // Integrity subframe. It writes a flag bit, integrityPage and StatusBits, then one
                // bit per IntegrityFlags entry, repeated accuracyBits patterns, and two fields
                // selected by the flag at this page's base index.
                case 1:
                    {
                        buffer.Reserve();
                        secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                        Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                        flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                        WriteValue(integrityPage, buffer.AdvanceSlice(IntConstants.Get(8)));
                        StatusBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                        // Takes at most IntConstants.Get(58) flags and turns each into a byte by
                        // comparing it, as 0 or 1, with IntConstants.Get(2).
                        ReadOnlySpan<byte> flagBits = IntegrityFlags
                            .Take(IntConstants.Get(58))
                            .Select(flag => (byte)((flag ? 1u : 0u) > (uint)IntConstants.Get(2) ? 1 : 0))
                            .ToArray(IntConstants.Get(58));
                        // The flag bits span three words, split at offsets IntConstants.Get(15)
                        // and IntConstants.Get(53).
                        flagBits.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        flagBits.Slice(IntConstants.Get(15), IntConstants.Get(50)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(50)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        flagBits.Slice(IntConstants.Get(53)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                        reserved.Slice(IntConstants.Get(2), IntConstants.Get(45)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(45)));
                        EncodeWord(buffer, scratch);
                        // A whole encoded reserved word is placed in the fourth slot through
                        // EncodeInto on the reserved slot, without EncodeWord.
                        EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                        buffer.Reserve();
                        // accuracyBits is the constant IntConstants.Get(43) converted to
                        // IntConstants.Get(8) bits. It is tiled over the next words, with split
                        // copies at word boundaries so the repeats run on without gaps.
                        ReadOnlySpan<byte> accuracyBits = ToBits(IntConstants.Get(43), IntConstants.Get(8));
                        reserved.Slice(IntConstants.Get(2), IntConstants.Get(49)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(49)));
                        accuracyBits.Slice(IntConstants.Get(2), IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        accuracyBits.Slice(IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        accuracyBits.Slice(IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.Slice(IntConstants.Get(2), IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        accuracyBits.Slice(IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        accuracyBits.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        accuracyBits.Slice(IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                        accuracyBits.CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                        // The base index advances by IntConstants.Get(15) per integrity page.
                        // IntegrityFlags must be long enough for the largest page's index plus the
                        // offsets used by the next subframe, or the indexer fails.
                        int flagIndex = IntConstants.Get(15) * (integrityPage - IntConstants.Get(1));
                        bool flag = IntegrityFlags[flagIndex];
                        // The flag selects one of two constant codes for this field. The following
                        // field is a constant scaled by IntConstants.GetDouble(23).
                        WriteValue((uint)(flag ? IntConstants.Get(8) : IntConstants.Get(43)), buffer.AdvanceSlice(IntConstants.Get(8)));
                        WriteValue((flag ? IntConstants.GetDouble(3) : IntConstants.GetDouble(3)) * IntConstants.GetDouble(23), buffer.AdvanceSlice(IntConstants.Get(41)));
                        EncodeWord(buffer, scratch);
                        break;
                    }
                // Second integrity subframe. It reads two more flags from the same IntegrityFlags
                // group, at offsets IntConstants.Get(1) and IntConstants.Get(10) past the base
                // index, then writes reserved bits and a padding word.
                case 2:
                    {
                        buffer.Reserve();
                        secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                        Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                        flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                        int firstIndex = IntConstants.Get(15) * (integrityPage - IntConstants.Get(1)) + IntConstants.Get(1);
                        bool firstFlag = IntegrityFlags[firstIndex];
                        WriteValue((uint)(firstFlag ? IntConstants.Get(8) : IntConstants.Get(43)), buffer.AdvanceSlice(IntConstants.Get(8)));
                        // Each flag's second field is converted once and split across a word
                        // boundary, at IntConstants.Get(19) for the first flag and
                        // IntConstants.Get(7) for the second.
                        ReadOnlySpan<byte> firstBits = ToBits((firstFlag ? IntConstants.GetDouble(3) : IntConstants.GetDouble(3)) * IntConstants.GetDouble(23), IntConstants.Get(41));
                        firstBits.Slice(IntConstants.Get(2), IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        firstBits.Slice(IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                        int secondIndex = IntConstants.Get(15) * (integrityPage - IntConstants.Get(1)) + IntConstants.Get(10);
                        bool secondFlag = IntegrityFlags[secondIndex];
                        WriteValue((uint)(secondFlag ? IntConstants.Get(8) : IntConstants.Get(43)), buffer.AdvanceSlice(IntConstants.Get(8)));
                        ReadOnlySpan<byte> secondBits = ToBits((secondFlag ? IntConstants.GetDouble(3) : IntConstants.GetDouble(3)) * IntConstants.GetDouble(23), IntConstants.Get(41));
                        secondBits.Slice(IntConstants.Get(2), IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                        EncodeWord(buffer, scratch);
                        buffer.Reserve();
                        secondBits.Slice(IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                        reserved.Slice(IntConstants.Get(2), IntConstants.Get(47)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(47)));
                        EncodeWord(buffer, scratch);
                        EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                        // Five CarryOverPrevious calls fill the remaining slots and bring this
                        // subframe to nine slots.
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        break;
                    }
                // Reserved subframe: one short first word, then an encoded reserved word and an
                // encoded oddCode word, each followed by three CarryOverPrevious calls, for nine
                // slots in total.
                case 3:
                    {
                        buffer.Reserve();
                        secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                        Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                        flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                        reserved.Slice(IntConstants.Get(2), IntConstants.Get(18)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                        EncodeWord(buffer, scratch);
                        EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        buffer.CarryOverPrevious();
                        break;
                    }
                // Almanac subframe, driven by almanacPage. Pages are tested in order: a
                // fixed-pattern range, two short pages, two pages of SelectSyncWord values,
                // almanac entry pages, two pages of time parameters, and all remaining pages as
                // reserved.
                case 4:
                    {
                        // The range test uses different bounds depending on whether almanacPage is
                        // at least IntConstants.Get(285).
                        bool inDefaultRange;
                        if (almanacPage >= IntConstants.Get(285))
                        {
                            inDefaultRange = almanacPage <= IntConstants.Get(242);
                        }
                        else
                        {
                            inDefaultRange = almanacPage <= IntConstants.Get(40);
                        }
                        // The range result becomes a bool through the two byte constants
                        // IntConstants.Get(1) and IntConstants.Get(2).
                        bool isDefaultPage = inDefaultRange ? (byte)IntConstants.Get(1) != 0 : (byte)IntConstants.Get(2) != 0;
                        if (isDefaultPage)
                        {
                            buffer.Reserve();
                            secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                            Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                            flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                            WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                            // pattern is built once per page from IntConstants.GetDouble(453) and
                            // IntConstants.Get(43). It is then tiled across all nine data words,
                            // split at each word boundary so the repeats are continuous.
                            Span<byte> pattern = new byte[IntConstants.Get(41)];
                            WriteValue(IntConstants.GetDouble(453), pattern.Slice(IntConstants.Get(2), IntConstants.Get(18)));
                            WriteValue(IntConstants.Get(43), pattern.Slice(IntConstants.Get(18)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(39)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(39)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(39)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(39)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                            pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(37)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                            pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                            pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                            pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                            pattern.Slice(IntConstants.Get(2), IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.Slice(IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                            pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                            EncodeWord(buffer, scratch);
                            buffer.Reserve();
                            pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                            reserved.Slice(IntConstants.Get(2), IntConstants.Get(18)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                            EncodeWord(buffer, scratch);
                        }
                        else
                        {
                            // Two page numbers, IntConstants.Get(41) and IntConstants.Get(256),
                            // get a shortened pattern page followed by reserved padding.
                            bool isShortPage;
                            if (almanacPage == IntConstants.Get(41) || almanacPage == IntConstants.Get(256))
                            {
                                isShortPage = (byte)IntConstants.Get(1) != 0;
                            }
                            else
                            {
                                isShortPage = (byte)IntConstants.Get(2) != 0;
                            }
                            if (isShortPage)
                            {
                                buffer.Reserve();
                                secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                                WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                                Span<byte> pattern = new byte[IntConstants.Get(41)];
                                WriteValue(IntConstants.GetDouble(453), pattern.Slice(IntConstants.Get(2), IntConstants.Get(18)));
                                WriteValue(IntConstants.Get(43), pattern.Slice(IntConstants.Get(18)));
                                pattern.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                pattern.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(39)));
                                pattern.Slice(IntConstants.Get(2), IntConstants.Get(39)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(39)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                pattern.Slice(IntConstants.Get(39)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                pattern.CopyTo(buffer.AdvanceSlice(IntConstants.Get(41)));
                                pattern.Slice(IntConstants.Get(2), IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(37)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                pattern.Slice(IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                // After the pattern words, the page ends with reserved bits, one
                                // encoded reserved word and four carried slots, nine slots in all.
                                reserved.Slice(IntConstants.Get(2), IntConstants.Get(44)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(44)));
                                EncodeWord(buffer, scratch);
                                EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                buffer.CarryOverPrevious();
                                buffer.CarryOverPrevious();
                                buffer.CarryOverPrevious();
                                buffer.CarryOverPrevious();
                            }
                            else if (almanacPage == IntConstants.Get(62))
                            {
                                // Page IntConstants.Get(62) carries a sequence of SelectSyncWord
                                // values chosen by constant arguments. Values that do not fit in
                                // the current word are split across word boundaries like any other
                                // field.
                                buffer.Reserve();
                                secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                                WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                                ReadOnlySpan<byte> word1 = SelectSyncWord(IntConstants.Get(1));
                                word1.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word1.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(37)));
                                // Values that fit inside the current word are copied whole, with
                                // no slicing.
                                SelectSyncWord(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word15 = SelectSyncWord(IntConstants.Get(15));
                                word15.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word15.Slice(IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                                SelectSyncWord(IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                SelectSyncWord(IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word16 = SelectSyncWord(IntConstants.Get(16));
                                word16.Slice(IntConstants.Get(2), IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word16.Slice(IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                SelectSyncWord(IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word38 = SelectSyncWord(IntConstants.Get(38));
                                word38.Slice(IntConstants.Get(2), IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word38.Slice(IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                SelectSyncWord(IntConstants.Get(18)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                SelectSyncWord(IntConstants.Get(7)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                SelectSyncWord(IntConstants.Get(39)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                SelectSyncWord(IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word41 = SelectSyncWord(IntConstants.Get(41));
                                word41.Slice(IntConstants.Get(2), IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word41.Slice(IntConstants.Get(8)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                SelectSyncWord(IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word43 = SelectSyncWord(IntConstants.Get(43));
                                word43.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word43.Slice(IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                SelectSyncWord(IntConstants.Get(44)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                SelectSyncWord(IntConstants.Get(45)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word46 = SelectSyncWord(IntConstants.Get(46));
                                word46.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word46.Slice(IntConstants.Get(15)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                SelectSyncWord(IntConstants.Get(47)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                reserved.Slice(IntConstants.Get(2), IntConstants.Get(37)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(37)));
                                EncodeWord(buffer, scratch);
                            }
                            else if (almanacPage == IntConstants.Get(57))
                            {
                                // Page IntConstants.Get(57) carries further SelectSyncWord values,
                                // then a week and second of week, and ends with an encoded
                                // evenCode word and one carried slot.
                                buffer.Reserve();
                                secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                                WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                                ReadOnlySpan<byte> word48 = SelectSyncWord(IntConstants.Get(48));
                                word48.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word48.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(37)));
                                SelectSyncWord(IntConstants.Get(49)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word50 = SelectSyncWord(IntConstants.Get(50));
                                word50.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word50.Slice(IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                                SelectSyncWord(IntConstants.Get(51)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                SelectSyncWord(IntConstants.Get(52)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word53 = SelectSyncWord(IntConstants.Get(53));
                                word53.Slice(IntConstants.Get(2), IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(1)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word53.Slice(IntConstants.Get(1)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                SelectSyncWord(IntConstants.Get(54)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                ReadOnlySpan<byte> word55 = SelectSyncWord(IntConstants.Get(55));
                                word55.Slice(IntConstants.Get(2), IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                word55.Slice(IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(8)));
                                SelectSyncWord(IntConstants.Get(14)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                SelectSyncWord(IntConstants.Get(36)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                SelectSyncWord(IntConstants.Get(58)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(18)));
                                // NormalizeWeekTime is given frameTime and IntConstants.Get(2).
                                // Its week is written whole, while its second of week is scaled by
                                // IntConstants.GetDouble(370) and split across the last two data
                                // words.
                                GnssTime almanacTime = Almanac.NormalizeWeekTime(in frameTime, IntConstants.Get(2));
                                WriteValue(almanacTime.BeiDouWeek, buffer.AdvanceSlice(IntConstants.Get(38)));
                                ReadOnlySpan<byte> almanacSecondBits = ToBits(almanacTime.BeiDouSecondOfWeek * IntConstants.GetDouble(370), IntConstants.Get(38));
                                almanacSecondBits.Slice(IntConstants.Get(2), IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(19)));
                                EncodeWord(buffer, scratch);
                                buffer.Reserve();
                                almanacSecondBits.Slice(IntConstants.Get(19)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(15)));
                                oddCode.Slice(IntConstants.Get(2), IntConstants.Get(47)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(47)));
                                EncodeWord(buffer, scratch);
                                EncodeInto(evenCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                buffer.CarryOverPrevious();
                            }
                            else
                            {
                                // inEntryRange uses two different bound checks depending on
                                // whether almanacPage is at least IntConstants.Get(225).
                                bool inEntryRange;
                                if (almanacPage >= IntConstants.Get(225))
                                {
                                    inEntryRange = almanacPage <= IntConstants.Get(11);
                                }
                                else
                                {
                                    inEntryRange = almanacPage >= IntConstants.Get(254) && almanacPage <= IntConstants.Get(222);
                                }
                                bool isEntryPage = inEntryRange ? (byte)IntConstants.Get(1) != 0 : (byte)IntConstants.Get(2) != 0;
                                if (isEntryPage)
                                {
                                    // The page is mapped to a satellite number by subtracting one
                                    // of two offsets, chosen by comparing the page with
                                    // IntConstants.Get(222). Two separate page ranges therefore
                                    // address almanac entries.
                                    int satelliteNumber = almanacPage <= IntConstants.Get(222) ? almanacPage - IntConstants.Get(57) : almanacPage - IntConstants.Get(69);
                                    // The lookup uses satelliteNumber minus IntConstants.Get(1). A
                                    // null result, or a result of another type, is replaced by a
                                    // new entry with only Id and IsTracked set, so the page is
                                    // still written.
                                    AlmanacEntry entry = Almanac.FindAlmanacEntry(satelliteNumber - IntConstants.Get(1), in frameTime, LeapSeconds) as AlmanacEntry;
                                    if (entry == null)
                                    {
                                        entry = new AlmanacEntry();
                                        entry.Id = satelliteNumber;
                                        entry.IsTracked = IntConstants.Get(2) != 0;
                                    }
                                    // The entry page itself is written by WriteSubframe. It
                                    // receives the buffer, the page, the secondsLow bits, the
                                    // entry and the shared scratch, and it must fill nine slots to
                                    // keep the subframe length.
                                    WriteSubframe(buffer, in almanacPage, in secondsLow, entry, in scratch);
                                }
                                else if (almanacPage == IntConstants.Get(313))
                                {
                                    // Page IntConstants.Get(313): after a reserved word, writes
                                    // A0Gps, A1Gps, A0Gal, A1Gal, A0Glo and A1Glo from the
                                    // satellite's own ephemeris. Each is scaled by
                                    // IntConstants.GetDouble(23), and those crossing a word
                                    // boundary are split.
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                    flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                                    WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                    buffer.Reserve();
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(16)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    // These values come from ephemeris, the satellite's own entry,
                                    // not from the almanac; this is why FindEphemeris runs for
                                    // every subframe.
                                    WriteValue(ephemeris.A0Gps * IntConstants.GetDouble(23), buffer.AdvanceSlice(IntConstants.Get(42)));
                                    ReadOnlySpan<byte> a1GpsBits = ToBits(ephemeris.A1Gps * IntConstants.GetDouble(23), IntConstants.Get(44));
                                    a1GpsBits.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    a1GpsBits.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(42)));
                                    ReadOnlySpan<byte> a0GalBits = ToBits(ephemeris.A0Gal * IntConstants.GetDouble(23), IntConstants.Get(42));
                                    a0GalBits.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    a0GalBits.Slice(IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    WriteValue(ephemeris.A1Gal * IntConstants.GetDouble(23), buffer.AdvanceSlice(IntConstants.Get(44)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    WriteValue(ephemeris.A0Glo * IntConstants.GetDouble(23), buffer.AdvanceSlice(IntConstants.Get(42)));
                                    ReadOnlySpan<byte> a1GloBits = ToBits(ephemeris.A1Glo * IntConstants.GetDouble(23), IntConstants.Get(44));
                                    a1GloBits.Slice(IntConstants.Get(2), IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    a1GloBits.Slice(IntConstants.Get(38)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(38)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(42)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(42)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                    buffer.CarryOverPrevious();
                                }
                                else if (almanacPage == IntConstants.Get(314))
                                {
                                    // Page IntConstants.Get(314): leap second values from
                                    // GetLeapSecondParameters for frameTime, then A0Utc and A1Utc,
                                    // then leapDay. It ends with an oddCode padding word and three
                                    // carried slots.
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                    flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                                    WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                                    // leapSeconds is split across the first two data words, and
                                    // futureLeapSeconds and leapWeek follow it. leapDay is written
                                    // last, after A1Utc.
                                    GetLeapSecondParameters(in frameTime, LeapSeconds, out int leapSeconds, out int futureLeapSeconds, out int leapWeek, out int leapDay);
                                    ReadOnlySpan<byte> leapBits = ToBits(leapSeconds, IntConstants.Get(38));
                                    leapBits.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    leapBits.Slice(IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(16)));
                                    WriteValue(futureLeapSeconds, buffer.AdvanceSlice(IntConstants.Get(38)));
                                    WriteValue(leapWeek, buffer.AdvanceSlice(IntConstants.Get(38)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    // A0Utc uses IntConstants.GetDouble(389), the same scale as
                                    // the first alpha value, and its middle slice fills a whole
                                    // word.
                                    ReadOnlySpan<byte> a0UtcBits = ToBits(ephemeris.A0Utc * IntConstants.GetDouble(389), IntConstants.Get(32));
                                    a0UtcBits.Slice(IntConstants.Get(2), IntConstants.Get(50)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(50)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    a0UtcBits.Slice(IntConstants.Get(50)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(7)));
                                    ReadOnlySpan<byte> a1UtcBits = ToBits(ephemeris.A1Utc * IntConstants.GetDouble(452), IntConstants.Get(52));
                                    a1UtcBits.Slice(IntConstants.Get(2), IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    EncodeWord(buffer, scratch);
                                    buffer.Reserve();
                                    a1UtcBits.Slice(IntConstants.Get(40)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    WriteValue(leapDay, buffer.AdvanceSlice(IntConstants.Get(38)));
                                    oddCode.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(oddCode.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                }
                                else
                                {
                                    // Any other almanac page is reserved: one short word, one
                                    // encoded reserved word and seven carried slots.
                                    buffer.Reserve();
                                    secondsLow.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
                                    Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
                                    flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
                                    WriteValue(almanacPage, buffer.AdvanceSlice(IntConstants.Get(37)));
                                    reserved.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(buffer.AdvanceSlice(IntConstants.Get(10)));
                                    EncodeWord(buffer, scratch);
                                    EncodeInto(reserved.Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                    buffer.CarryOverPrevious();
                                }
                            }
                        }
                        break;
                    }
                // For any other subframe number, only a StringTable message is logged. Only the
                // header word is written, unlike the other cases, which add nine slots.
                default:
                    RLLogger.GetLogger().LogMessage(StringTable.Get("", 57841));
                    break;
            }

            // The counters advance after every subframe, and subframeNumber wraps modulo
            // IntConstants.Get(19).
            subframeCounter += IntConstants.Get(1);
            subframeNumber = subframeCounter % IntConstants.Get(19) + IntConstants.Get(1);
            // A wrap marks a new frame. frameCounter moves on, which changes frameTime and the
            // time field of the next subframe, and each page counter steps within its own cycle.
            if (subframeNumber == IntConstants.Get(1))
            {
                frameCounter += IntConstants.Get(1);
                // The step uses the same modulo as the seeding above, so each counter stays within
                // its cycle. For example, a cycle of 5 with an offset of 1 would run 4, 5, 1, 2.
                pageNumber = pageNumber % IntConstants.Get(7) + IntConstants.Get(1);
                integrityPage = integrityPage % IntConstants.Get(16) + IntConstants.Get(1);
                almanacPage = almanacPage % IntConstants.Get(181) + IntConstants.Get(1);
            }
        }

        // Turns the offsets from frameStart into symbol indices. For example, offsets of 3 s and 9
        // s at 0.25 s per symbol give indices 12 and 36, so 24 symbols are returned and the 12
        // written before the start are dropped.
        int firstSample = (int)(startOffset / SampleInterval);
        // Truncating division means an end that falls inside a symbol leaves that symbol out.
        int lastSample = (int)(endOffset / SampleInterval);
        Memory<byte> memory = buffer.Memory;
        return memory.Slice(firstSample, lastSample - firstSample);
    }

    /// <summary>
    /// Writes a page with no entry fields: the seconds bits, a flag bit, the page number and two
    /// more single-bit fields, then an encoded EmptyCodeBuffer word and seven carried slots, nine
    /// slots in all.
    /// </summary>
    private protected sealed override void WriteSubframe2(SlidingBuffer buffer, in int pageNumber, in ReadOnlySpan<byte> secondsOfWeek, AlmanacEntry entry, in Span<byte> scratch)
    {
        buffer.Reserve();
        secondsOfWeek.CopyTo(buffer.AdvanceSlice(IntConstants.Get(40)));
        Span<byte> flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
        flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
        WriteValue(pageNumber, buffer.AdvanceSlice(IntConstants.Get(37)));
        // Each single-bit field is taken with its own AdvanceSlice, so the fields sit one after
        // another directly behind the page number.
        flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
        flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
        flagBit = buffer.AdvanceSlice(IntConstants.Get(1));
        flagBit[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
        EncodeWord(buffer, scratch);
        // The padding word is encoded straight into the slot returned by Reserve, so no EncodeWord
        // follows it.
        EncodeInto(SatelliteSignalSource.EmptyCodeBuffer.AsSpan().Slice(IntConstants.Get(2), IntConstants.Get(50)), buffer.Reserve());
        buffer.CarryOverPrevious();
        buffer.CarryOverPrevious();
        buffer.CarryOverPrevious();
        buffer.CarryOverPrevious();
        buffer.CarryOverPrevious();
        buffer.CarryOverPrevious();
        buffer.CarryOverPrevious();
    }

    /// <summary>
    /// Converts an integer to a bit span of the given length through Code.Dec2Bin. value and length
    /// are local copies, so the ref parameters of Dec2Bin cannot change the caller's variables.
    /// </summary>
    private static ReadOnlySpan<byte> ToBits(long value, int length)
    {
        return Code.Dec2Bin(ref value, ref length);
    }

    /// <summary>
    /// Floating-point form of ToBits. Callers scale the value first, so Dec2Bin receives the
    /// already-scaled number.
    /// </summary>
    private static ReadOnlySpan<byte> ToBits(double value, int length)
    {
        return Code.Dec2Bin(ref value, ref length);
    }

    /// <summary>
    /// Writes value as bits straight into bits, whose length sets the field width. It is used for
    /// fields that fit inside the current word and need no split.
    /// </summary>
    private static void WriteValue(long value, Span<byte> bits)
    {
        Code.Dec2Bin(ref value, ref bits);
    }

    /// <summary>
    /// Floating-point form of WriteValue. As with ToBits, the value passed by ref is a local copy.
    /// </summary>
    private static void WriteValue(double value, Span<byte> bits)
    {
        Code.Dec2Bin(ref value, ref bits);
    }

    /// <summary>
    /// Closes a data word: the raw bits in buffer.OffsetWindow are BCH-encoded with interleaving
    /// into buffer.Window. Copying them to scratch first gives the encoder a source separate from
    /// the buffer it writes into, and scratch is reused for every word.
    /// </summary>
    private static void EncodeWord(SlidingBuffer buffer, Span<byte> scratch)
    {
        Span<byte> bits = buffer.OffsetWindow;
        bits.CopyTo(scratch);
        ReadOnlySpan<byte> source = scratch;
        Span<byte> target = buffer.Window;
        BCH.EncodeInterleaved_15_11_1(ref source, ref target);
    }

    /// <summary>
    /// Encodes a finished source, such as a filler code, straight into target without using the
    /// buffer windows. It is used for whole padding words.
    /// </summary>
    private static void EncodeInto(ReadOnlySpan<byte> source, Span<byte> target)
    {
        BCH.EncodeInterleaved_15_11_1(ref source, ref target);
    }
}
