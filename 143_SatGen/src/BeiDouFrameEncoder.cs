/*
 * Encodes BeiDou navigation message fields as bit sequences into a SlidingBuffer for derived
 * signal sources. Every writer claims the next bitCount elements with AdvanceSlice and fills them,
 * so fields land in exactly the order the methods and their lines run, and callers must invoke the
 * word writers in the frame layout's order. Scaled fields multiply an almanac value by a factor
 * before Code.Dec2Bin, and angles pass first through RADIAN_OVER_PI. The health and ephemeris
 * frame writers share SelectNextEntry, which walks a caller-owned index through a list of
 * satellite indices and skips any without an ephemeris at the given time.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

internal abstract class BeiDouFrameEncoder : SatelliteSignalSource
{
    /// <summary>
    /// Multiplier applied to every angle before its own scale factor: a constant divided by the
    /// reference datum's PI, so angles held in radians are re-expressed relative to PI.
    /// </summary>
    protected static readonly double RADIAN_OVER_PI;

    /// <summary>
    /// Per-orbit-type bit pattern copied into every orbit, health and ephemeris frame. Only the
    /// three OrbitType keys set in the static constructor exist, so any other Orbit value makes the
    /// indexer throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<OrbitType, byte[]> HEADER_BLOCK1_DATA;
    /// <summary>
    /// Per-orbit-type reference value that WriteHealthFrame subtracts from SqrtA squared, keyed by
    /// the same three orbit types as HEADER_BLOCK1_DATA.
    /// </summary>
    private static readonly Dictionary<OrbitType, double> HEADER_BLOCK1_DBL;

    static BeiDouFrameEncoder()
    {
        RADIAN_OVER_PI = IntConstants.GetDouble(9) / BeiDouConstellation.ReferenceDatum.PI;

        var headers = new Dictionary<OrbitType, byte[]>();

        // Each pattern is a zeroed array of the same length with individual elements set. The
        // third pattern sets both positions that the first and second patterns set one each.
        byte[] firstCode = new byte[IntConstants.GetInt(10)];
        firstCode[IntConstants.GetInt(1)] = (byte)IntConstants.GetInt(1);
        headers[(OrbitType)IntConstants.GetInt(10)] = firstCode;

        byte[] secondCode = new byte[IntConstants.GetInt(10)];
        secondCode[IntConstants.GetInt(2)] = (byte)IntConstants.GetInt(1);
        headers[(OrbitType)IntConstants.GetInt(15)] = secondCode;

        byte[] thirdCode = new byte[IntConstants.GetInt(10)];
        thirdCode[IntConstants.GetInt(2)] = (byte)IntConstants.GetInt(1);
        thirdCode[IntConstants.GetInt(1)] = (byte)IntConstants.GetInt(1);
        headers[(OrbitType)IntConstants.GetInt(1)] = thirdCode;

        HEADER_BLOCK1_DATA = headers;

        // The first two orbit types share one reference value and the third uses another.
        HEADER_BLOCK1_DBL = new Dictionary<OrbitType, double>()
        {
            [(OrbitType)IntConstants.GetInt(10)] = IntConstants.GetDouble(449),
            [(OrbitType)IntConstants.GetInt(15)] = IntConstants.GetDouble(449),
            [(OrbitType)IntConstants.GetInt(1)] = IntConstants.GetDouble(450)
        };
    }

    protected BeiDouFrameEncoder(Satellite satellite, BeiDouAlmanac almanac, in Range<GnssTime, GnssTimeSpan> range, SimulationParams simulationParams)
         : base(satellite, almanac, in range, simulationParams)
    { }

    /// <summary>
    /// Fills the next bitCount elements through the double overload of Dec2Bin. Because value is a
    /// by-value parameter, anything the ref call does to it stays local.
    /// </summary>
    private static void WriteScaled(SlidingBuffer buffer, double value, int bitCount)
    {
        Span<byte> bits = buffer.AdvanceSlice(bitCount);
        Code.Dec2Bin(ref value, ref bits);
    }

    /// <summary>
    /// Same as WriteScaled but uses the long overload of Dec2Bin, for fields that are already
    /// integers.
    /// </summary>
    private static void WriteInteger(SlidingBuffer buffer, long value, int bitCount)
    {
        Span<byte> bits = buffer.AdvanceSlice(bitCount);
        Code.Dec2Bin(ref value, ref bits);
    }

    /// <summary>
    /// Span.CopyTo throws ArgumentException if source is longer than bitCount. When it is shorter,
    /// the trailing elements of the slice are not written by this call.
    /// </summary>
    private static void WriteBits(SlidingBuffer buffer, ReadOnlySpan<byte> source, int bitCount)
    {
        source.CopyTo(buffer.AdvanceSlice(bitCount));
    }

    /// <summary>
    /// Tracked entries take their health bits from EmptyCodeBuffer and untracked ones from
    /// ConstantOneCode, both at the same offset and length, so the field differs only in which
    /// buffer it is sliced from.
    /// </summary>
    private static ReadOnlySpan<byte> GetHealthBits(AlmanacEntry entry)
    {
        return entry.IsTracked
            ? EmptyCodeBuffer.AsSpan(IntConstants.GetInt(2), IntConstants.GetInt(38))
            : ConstantOneCode.AsSpan(IntConstants.GetInt(2), IntConstants.GetInt(38));
    }

    /// <summary>
    /// Writes the first group of orbit fields for one entry: reference time, orbit pattern and
    /// DeltaA, then the mean-motion, anomaly, eccentricity and perigee fields. The two slots
    /// between them are filled from constants instead of entry data.
    /// </summary>
    protected static void WriteOrbitWords1(SlidingBuffer buffer, AlmanacEntry entry)
    {
        WriteScaled(buffer, entry.Toe * IntConstants.GetDouble(394), IntConstants.GetInt(39));
        WriteBits(buffer, HEADER_BLOCK1_DATA[entry.Orbit], IntConstants.GetInt(10));
        WriteScaled(buffer, entry.DeltaA * IntConstants.GetDouble(396), IntConstants.GetInt(54));
        WriteScaled(buffer, IntConstants.GetDouble(3) * IntConstants.GetDouble(382), IntConstants.GetInt(53));
        WriteScaled(buffer, entry.DeltaN * RADIAN_OVER_PI * IntConstants.GetDouble(397), IntConstants.GetInt(45));
        WriteScaled(buffer, IntConstants.GetDouble(3) * IntConstants.GetDouble(398), IntConstants.GetInt(51));
        WriteScaled(buffer, entry.M0 * RADIAN_OVER_PI * IntConstants.GetDouble(399), IntConstants.GetInt(60));
        WriteScaled(buffer, entry.Eccentricity * IntConstants.GetDouble(400), IntConstants.GetInt(60));
        WriteScaled(buffer, entry.Omega * RADIAN_OVER_PI * IntConstants.GetDouble(399), IntConstants.GetInt(60));
    }

    /// <summary>
    /// Writes node, inclination and their rates, then the six harmonic correction terms as
    /// sine/cosine pairs. Each pair shares a scale factor and bit width.
    /// </summary>
    protected static void WriteOrbitWords2(SlidingBuffer buffer, AlmanacEntry entry)
    {
        WriteScaled(buffer, entry.Omega0 * RADIAN_OVER_PI * IntConstants.GetDouble(399), IntConstants.GetInt(60));
        WriteScaled(buffer, entry.I0 * RADIAN_OVER_PI * IntConstants.GetDouble(399), IntConstants.GetInt(60));
        WriteScaled(buffer, entry.OmegaDot * RADIAN_OVER_PI * IntConstants.GetDouble(397), IntConstants.GetInt(47));
        WriteScaled(buffer, entry.IDot * RADIAN_OVER_PI * IntConstants.GetDouble(397), IntConstants.GetInt(43));
        WriteScaled(buffer, entry.Cis * IntConstants.GetDouble(389), IntConstants.GetInt(44));
        WriteScaled(buffer, entry.Cic * IntConstants.GetDouble(389), IntConstants.GetInt(44));
        WriteScaled(buffer, entry.Crs * IntConstants.GetDouble(402), IntConstants.GetInt(52));
        WriteScaled(buffer, entry.Crc * IntConstants.GetDouble(402), IntConstants.GetInt(52));
        WriteScaled(buffer, entry.Cus * IntConstants.GetDouble(389), IntConstants.GetInt(49));
        WriteScaled(buffer, entry.Cuc * IntConstants.GetDouble(389), IntConstants.GetInt(49));
    }

    /// <summary>
    /// Repeats Toe with the same scale and width as WriteOrbitWords1, followed by the three clock
    /// polynomial coefficients.
    /// </summary>
    protected static void WriteOrbitWords3(SlidingBuffer buffer, AlmanacEntry entry)
    {
        WriteScaled(buffer, entry.Toe * IntConstants.GetDouble(394), IntConstants.GetInt(39));
        WriteScaled(buffer, entry.Af0 * IntConstants.GetDouble(400), IntConstants.GetInt(53));
        WriteScaled(buffer, entry.Af1 * IntConstants.GetDouble(452), IntConstants.GetInt(50));
        WriteScaled(buffer, entry.Af2 * IntConstants.GetDouble(96), IntConstants.GetInt(39));
    }

    protected static void WriteClockWords(SlidingBuffer buffer, AlmanacEntry entry)
    {
        // Time of clock is derived from Toe minus a constant offset, not read from the entry.
        int toc = entry.Toe - IntConstants.GetInt(164);

        // Values below the lower bound wrap round by adding the constant that FramesPerWeek in
        // BeiDouNavigationSignal is also built from.
        if (toc < IntConstants.GetInt(2))
            toc += IntConstants.GetInt(249);

        WriteScaled(buffer, toc * IntConstants.GetDouble(394), IntConstants.GetInt(39));
        // The remaining three fields are written from the same fixed constant, not from entry
        // data.
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(19));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(15));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(15));
    }

    /// <summary>
    /// Writes nine fields from fixed positions of LookupTables.Values, independent of any entry.
    /// The fifth uses a different scale factor from the rest, and the first a different bit width.
    /// </summary>
    protected static void WriteAlmanacWords(SlidingBuffer buffer)
    {
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(2)] * IntConstants.GetDouble(138), IntConstants.GetInt(7));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(1)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(10)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(15)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(8)] * IntConstants.GetDouble(110), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(19)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(16)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(37)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
        WriteScaled(buffer, LookupTables.Values[IntConstants.GetInt(38)] * IntConstants.GetDouble(138), IntConstants.GetInt(38));
    }

    /// <summary>
    /// Writes the entry's UTC polynomial terms, then leap-second data derived from time and
    /// reference week data derived from the entry's validity start, so the two time sources can
    /// differ.
    /// </summary>
    protected void WriteSystemTimeWords(SlidingBuffer buffer, GnssTime time, AlmanacEntry entry)
    {
        WriteScaled(buffer, entry.UtcA0 * IntConstants.GetDouble(403), IntConstants.GetInt(44));
        WriteScaled(buffer, entry.UtcA1 * IntConstants.GetDouble(406), IntConstants.GetInt(41));
        WriteScaled(buffer, entry.UtcA2 * IntConstants.GetDouble(379), IntConstants.GetInt(37));

        BdsSubframeBuilder.GetLeapSecondInfo(in time, LeapSeconds, out int leapSeconds, out int futureLeapSeconds, out int leapWeek, out int leapDay);

        // The cast to Satellite throws InvalidCastException if the entry is not a Satellite. The
        // validity start is normalized with the same argument WriteWeekWords uses.
        GnssTime referenceTime = Almanac.NormalizeWeekTime(((Satellite)entry).ValidityRange.Start, IntConstants.GetInt(2));

        WriteInteger(buffer, leapSeconds, IntConstants.GetInt(38));
        WriteScaled(buffer, referenceTime.BeiDouSecondOfWeek * IntConstants.GetDouble(359), IntConstants.GetInt(44));
        WriteInteger(buffer, referenceTime.BeiDouWeek, IntConstants.GetInt(41));
        WriteInteger(buffer, leapWeek, IntConstants.GetInt(41));
        WriteInteger(buffer, leapDay, IntConstants.GetInt(15));
        WriteInteger(buffer, futureLeapSeconds, IntConstants.GetInt(38));
    }

    /// <summary>
    /// Writes the same normalized second of week as WriteSystemTimeWords, followed by six fields
    /// fixed to one constant.
    /// </summary>
    protected void WriteWeekWords(SlidingBuffer buffer, AlmanacEntry entry)
    {
        GnssTime referenceTime = Almanac.NormalizeWeekTime(((Satellite)entry).ValidityRange.Start, IntConstants.GetInt(2));

        WriteScaled(buffer, referenceTime.BeiDouSecondOfWeek * IntConstants.GetDouble(359), IntConstants.GetInt(44));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(49));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(43));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(49));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(43));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(59));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(47));
    }

    /// <summary>
    /// Writes a fixed leading field, the week and second of week of time as plain integers, and
    /// three fixed trailing fields. Unlike the reference-time fields elsewhere, this second of week
    /// is not scaled.
    /// </summary>
    protected static void WriteHeaderWords(SlidingBuffer buffer, GnssTime time)
    {
        WriteInteger(buffer, (uint)IntConstants.GetInt(2), IntConstants.GetInt(15));
        WriteInteger(buffer, time.BeiDouWeek, IntConstants.GetInt(41));
        WriteInteger(buffer, time.BeiDouSecondOfWeek, IntConstants.GetInt(44));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(44));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(41));
        WriteInteger(buffer, IntConstants.GetInt(2), IntConstants.GetInt(37));
    }

    /// <summary>
    /// Writes an almanac-style record for the next available entry and leaves index past it. The
    /// axis field is SqrtA squared minus the per-orbit reference, so a SqrtA of 10 with a reference
    /// of 90 gives 10 before scaling. The phase field sums M0 and Omega before conversion.
    /// </summary>
    protected void WriteHealthFrame(SlidingBuffer buffer, ref int index, int[] indices, in GnssTime time)
    {
        AlmanacEntry entry = SelectNextEntry(ref index, indices, time);

        WriteInteger(buffer, entry.Id, IntConstants.GetInt(16));
        WriteBits(buffer, HEADER_BLOCK1_DATA[entry.Orbit], IntConstants.GetInt(10));

        double referenceAxis = HEADER_BLOCK1_DBL[entry.Orbit];
        WriteScaled(buffer, (entry.SqrtA * entry.SqrtA - referenceAxis) * IntConstants.GetDouble(396), IntConstants.GetInt(38));
        WriteScaled(buffer, entry.Omega0 * RADIAN_OVER_PI * IntConstants.GetDouble(436), IntConstants.GetInt(37));
        WriteScaled(buffer, (entry.M0 + entry.Omega) * RADIAN_OVER_PI * IntConstants.GetDouble(436), IntConstants.GetInt(37));

        WriteBits(buffer, GetHealthBits(entry), IntConstants.GetInt(38));
    }

    /// <summary>
    /// Writes a reduced ephemeris for the next available entry and leaves index past it. It returns
    /// the entry so the caller can write further words from the same satellite.
    /// </summary>
    protected AlmanacEntry WriteEphemerisFrame(SlidingBuffer buffer, ref int index, int[] indices, in GnssTime time)
    {
        AlmanacEntry entry = SelectNextEntry(ref index, indices, time);

        WriteInteger(buffer, entry.Id, IntConstants.GetInt(16));
        WriteBits(buffer, HEADER_BLOCK1_DATA[entry.Orbit], IntConstants.GetInt(10));
        WriteInteger(buffer, entry.Week, IntConstants.GetInt(41));
        WriteScaled(buffer, entry.Toe * IntConstants.GetDouble(370), IntConstants.GetInt(38));
        WriteScaled(buffer, entry.Eccentricity * IntConstants.GetDouble(407), IntConstants.GetInt(39));

        // The first orbit type in HEADER_BLOCK1_DATA uses one offset and every other type another.
        // The inclination is written as this difference in PI-relative units, with no further
        // scale factor.
        double inclinationOffset = (int)entry.Orbit == IntConstants.GetInt(10) ? IntConstants.GetDouble(3) : IntConstants.GetDouble(131);
        WriteScaled(buffer, entry.I0 * RADIAN_OVER_PI - inclinationOffset, IntConstants.GetInt(39));

        WriteScaled(buffer, entry.SqrtA * IntConstants.GetDouble(379), IntConstants.GetInt(45));
        WriteScaled(buffer, entry.Omega0 * RADIAN_OVER_PI * IntConstants.GetDouble(409), IntConstants.GetInt(44));
        WriteScaled(buffer, entry.OmegaDot * RADIAN_OVER_PI * IntConstants.GetDouble(380), IntConstants.GetInt(39));
        WriteScaled(buffer, entry.Omega * RADIAN_OVER_PI * IntConstants.GetDouble(409), IntConstants.GetInt(44));
        WriteScaled(buffer, entry.M0 * RADIAN_OVER_PI * IntConstants.GetDouble(409), IntConstants.GetInt(44));
        WriteScaled(buffer, entry.Af0 * IntConstants.GetDouble(386), IntConstants.GetInt(39));
        WriteScaled(buffer, entry.Af1 * IntConstants.GetDouble(410), IntConstants.GetInt(7));

        WriteBits(buffer, GetHealthBits(entry), IntConstants.GetInt(38));

        return entry;
    }

    /// <summary>
    /// Tries indices[index] and, whatever the outcome, moves index one step, wrapping to the start
    /// position at the end of the array. Results that are not AlmanacEntry count as missing. The
    /// loop exits only once an entry is found, so callers must ensure some index has an ephemeris
    /// at time. On return, index points just past the returned entry.
    /// </summary>
    private AlmanacEntry SelectNextEntry(ref int index, int[] indices, GnssTime time)
    {
        AlmanacEntry entry;

        do
        {
            entry = Almanac.FindEphemeris(in indices[index], in time, LeapSeconds) as AlmanacEntry;

            if ((index += IntConstants.GetInt(1)) >= indices.Length)
                index = IntConstants.GetInt(2);
        }
        while (entry == null);

        return entry;
    }
}
