/*
 * Builds a latitude/longitude grid of ionospheric points for one provider and evaluates a delay at
 * any location by interpolating between the grid points that the provider's band masks mark
 * present. The constructor loads the provider's bands and reads each band's mask bit by bit
 * against a fixed band layout into a (latitude, longitude) lookup, then adds fill points between
 * sparse ±85° points. CalculateDelay fetches or creates a per-time delay cache under a lock, asks
 * SelectPoints for three or four surrounding points by latitude tier, and passes their zenith
 * delays to Interpolate. Interpolate blends them bilinearly, with a dedicated polar formula, or
 * over a triangle. The static GridPoints table and the mask readers walk each band in the same
 * order, so bit k of a band's mask matches GridPoints[band][k].
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;

/// <summary>
/// Each instance is built for one provider and keeps immutable point data after construction; only
/// the per-time delay caches change afterwards, and those changes are guarded by delayModelsLock.
/// </summary>
internal class IonosphericGridModel
{
    /// <summary>
    /// Shared by all instances and filled once by CreateGridPoints: eleven arrays, indexed by band
    /// number, of the grid positions in mask-bit order.
    /// </summary>
    private static readonly Geodetic[][] gridPoints = CreateGridPoints();

    /// <summary>
    /// One IonoGrid per mask entry of the provider, in the order the mask table lists them, which
    /// need not match the band number.
    /// </summary>
    private readonly IonoGrid[] bands;
    /// <summary>
    /// True when the provider supplies band 9; SelectPoints then uses the denser 5° rows up to 60°
    /// and the polar-band search up to 75° in the northern hemisphere.
    /// </summary>
    private readonly bool hasNorthPolarBand;
    /// <summary>
    /// Southern counterpart of hasNorthPolarBand, set only when band 10 is present.
    /// </summary>
    private readonly bool hasSouthPolarBand;
    /// <summary>
    /// Lookup of every present grid point keyed by (latitude, longitude) in whole degrees; GetPoint
    /// returns null for any key not here, which is how the selectors detect a missing corner.
    /// </summary>
    private readonly Dictionary<(int, int), SearchRange> pointsByKey;
    /// <summary>
    /// Sum of the RowCount values of all loaded bands, computed once in the constructor.
    /// </summary>
    private readonly int totalCount;

    /// <summary>
    /// Delay caches keyed by evaluation time, created with a size argument of 2; every read and
    /// write goes through delayModelsLock.
    /// </summary>
    private readonly FixedSizeDictionary<GnssTime, IonosphereDelayCache> delayModels = new FixedSizeDictionary<GnssTime, IonosphereDelayCache>(2);
    private readonly SyncLock delayModelsLock = new SyncLock("SSE.IonosphericModels.GpsLgm+GridIonosphereImplementation.BigIonoModels_Lock", IntConstants.ewj(179));

    /// <summary>
    /// Each entry pairs a band number with that band's mask as one byte per grid position;
    /// ReadPoint treats an entry equal to 1 as a present point.
    /// </summary>
    private static readonly (int, byte[])[] waasBandMasks =
    {
        (0, Code.BinaryStringToBits("1010100000100110110110000101100010001100110011101000110001111").ToArray()),
        (1, Code.BinaryStringToBits("11010101011111110000000000001010001011100010001100001000101111").ToArray()),
        (2, Code.BinaryStringToBits("100011001000110111100000111001000100011011100010001110111011").ToArray()),
        (3, Code.BinaryStringToBits("1011001010111111100100110100100111100111101110000011100110011").ToArray()),
        (9, Code.BinaryStringToBits("11001100001111101010110000100101000110101011100101011111111").ToArray()),
    };
    private static readonly (int, byte[])[] egnosBandMasks =
    {
        (3, Code.BinaryStringToBits("10001100111100001110000011010010011011100100100111101011").ToArray()),
        (4, Code.BinaryStringToBits("1110001111001111101010011101011001101100001111011110101111").ToArray()),
        (5, Code.BinaryStringToBits("1010100100111000111000110110101111111011101011110011101011").ToArray()),
        (6, Code.BinaryStringToBits("1101011010000010100111010110100101001001010000000000000001").ToArray()),
        (9, Code.BinaryStringToBits("11001100001111101010110000100101000110101011100101011111111").ToArray()),
    };
    private static readonly (int, byte[])[] msasBandMasks =
    {
        (7, Code.BinaryStringToBits("111011011101100000101011010110100001010000110100001000010100101").ToArray()),
        (8, Code.BinaryStringToBits("0101101011010000101000011010000100001010000111100110110111").ToArray()),
    };
    private static readonly (int, byte[])[] gaganBandMasks =
    {
        (5, Code.BinaryStringToBits("100100000100110000110010001110101011110010001100111001").ToArray()),
        (6, Code.BinaryStringToBits("111011011101100000101011010110100001010000110110111100111").ToArray()),
        (7, Code.BinaryStringToBits("0101101011010000101000011010000100001010000111100110110111").ToArray()),
    };
    private static readonly (int, byte[])[] bdsbasBandMasks =
    {
        (6, Code.BinaryStringToBits("010110101101000010100001101000010000101000011110011011011").ToArray()),
        (7, Code.BinaryStringToBits("100101100110101111001010100100000110100110111101110011").ToArray()),
        (8, Code.BinaryStringToBits("0101101011010000101000011010000100001010000111100110110111").ToArray()),
    };
    private static readonly (int, byte[])[] kassBandMasks =
    {
        (7, Code.BinaryStringToBits("010110101101000010100001101000010000101000011110011011011").ToArray()),
        (8, Code.BinaryStringToBits("111011011101100000101011010110100001010000110110111100111").ToArray()),
    };
    private static readonly (int, byte[])[] asbasBandMasks =
    {
        (3, Code.BinaryStringToBits("110101110110010000100000010101110111100011011100111001").ToArray()),
        (4, Code.BinaryStringToBits("100011101000010010010010110010100111010011101010100011").ToArray()),
        (5, Code.BinaryStringToBits("1110010110001000101010111100001011000110100110100100101101").ToArray()),
        (6, Code.BinaryStringToBits("1000010100010101110000000110010001000000101110101001001111").ToArray()),
    };
    private static readonly (int, byte[])[] spanBandMasks =
    {
        (0, Code.BinaryStringToBits("10111011110110000000000010100101110000010101100110100001").ToArray()),
        (6, Code.BinaryStringToBits("110111110100100001011010100101110000000110011011000001").ToArray()),
        (7, Code.BinaryStringToBits("10100000100100001101100011100110101100010011110111011111111").ToArray()),
        (8, Code.BinaryStringToBits("111100010001011000110110101010011011001110000111100010101").ToArray()),
    };
    private static readonly (int, byte[])[] ukSbasBandMasks =
    {
        (3, Code.BinaryStringToBits("100000101000001111001100110010000101001011110110010").ToArray()),
        (4, Code.BinaryStringToBits("1100011000101100100101010101001110110101011111100011011").ToArray()),
        (5, Code.BinaryStringToBits("0010001100010010111101000111000111000111010010100000010011").ToArray()),
        (9, Code.BinaryStringToBits("00100011001110011110110101011101100011010101101010000").ToArray()),
    };
    /// <summary>
    /// Provider-to-mask-table lookup; the constructor indexes it directly, so a provider without an
    /// entry throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Opcode, (int, byte[])[]> bandMasksByProvider = new Dictionary<Opcode, (int, byte[])[]>
    {
        { Opcode.Waas, waasBandMasks },
        { Opcode.Egnos, egnosBandMasks },
        { Opcode.Msas, msasBandMasks },
        { Opcode.Gagan, gaganBandMasks },
        { Opcode.Bdsbas, bdsbasBandMasks },
        { Opcode.Kass, kassBandMasks },
        { Opcode.Asbas, asbasBandMasks },
        { Opcode.Span, spanBandMasks },
        { Opcode.UkSbas, ukSbasBandMasks },
    };

    /// <summary>
    /// Per-provider ReceiverConfig arrays; this class only stores the chosen array and exposes it
    /// through Regions.
    /// </summary>
    private static readonly ReceiverConfig[] waasRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, 75, -170, 50, -35),
        new ReceiverConfig(ByteOrder.LittleEndian, 50, -140, 20, -115),
        new ReceiverConfig(ByteOrder.BigEndian, 50, -115, 20, -75),
        new ReceiverConfig(ByteOrder.LittleEndian, 50, -45, 20, -75),
        new ReceiverConfig(ByteOrder.BigEndian, IntConstants.ewj(51), IntConstants.ewj(240), IntConstants.ewj(46), IntConstants.ewj(241)),
    };
    private static readonly ReceiverConfig[] egnosRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, IntConstants.ewj(242), -40, 20, 40),
    };
    private static readonly ReceiverConfig[] msasRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, 50, 125, 25, 150),
    };
    private static readonly ReceiverConfig[] gaganRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, 40, 65, 5, 95),
    };
    private static readonly ReceiverConfig[] bdsbasRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, 55, 75, IntConstants.ewj(45), 135),
    };
    private static readonly ReceiverConfig[] kassRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, IntConstants.ewj(182), IntConstants.ewj(243), 30, IntConstants.ewj(244)),
    };
    private static readonly ReceiverConfig[] asbasRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, 25, -30, 5, 5),
        new ReceiverConfig(ByteOrder.LittleEndian, 5, -20, -20, 5),
        new ReceiverConfig(ByteOrder.BigEndian, 25, 5, -40, 45),
        new ReceiverConfig(ByteOrder.LittleEndian, 0, 70, 25, 45),
        new ReceiverConfig(ByteOrder.BigEndian, 0, 45, -25, 75),
    };
    private static readonly ReceiverConfig[] spanRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, IntConstants.ewj(245), 110, IntConstants.ewj(246), 135),
        new ReceiverConfig(ByteOrder.BigEndian, -10, 135, -45, 160),
        new ReceiverConfig(ByteOrder.LittleEndian, -15, 160, -30, 175),
        new ReceiverConfig(ByteOrder.BigEndian, -30, 160, -50, -175),
    };
    private static readonly ReceiverConfig[] ukSbasRegions =
    {
        new ReceiverConfig(ByteOrder.BigEndian, 65, -15, 45, 5),
    };
    /// <summary>
    /// Provider-to-region lookup, read once in the constructor after the bands and point map are
    /// built.
    /// </summary>
    private static readonly Dictionary<Opcode, ReceiverConfig[]> regionsByProvider = new Dictionary<Opcode, ReceiverConfig[]>
    {
        { Opcode.Waas, waasRegions },
        { Opcode.Egnos, egnosRegions },
        { Opcode.Msas, msasRegions },
        { Opcode.Gagan, gaganRegions },
        { Opcode.Bdsbas, bdsbasRegions },
        { Opcode.Kass, kassRegions },
        { Opcode.Asbas, asbasRegions },
        { Opcode.Span, spanRegions },
        { Opcode.UkSbas, ukSbasRegions },
    };

    private readonly ReceiverConfig[] regions;

    /// <summary>
    /// Loads the provider's bands, records whether each polar band is present, totals the row
    /// counts and builds the point map; any band number other than 0 to 10 makes BuildPointMap
    /// throw NotSupportedException.
    /// </summary>
    public IonosphericGridModel(Opcode provider)
    {
        var masks = bandMasksByProvider[provider];
        bands = new IonoGrid[masks.Length];
        for (var i = 0; i < masks.Length; i++)
        {
            var (bandIndex, mask) = masks[i];
            // Bands 9 and 10 are the only row-based bands; their presence changes which latitude
            // tiers SelectPoints uses.
            if (bandIndex == 9)
            {
                hasNorthPolarBand = true;
            }
            if (bandIndex == 10)
            {
                hasSouthPolarBand = true;
            }
            // bandIndex is passed as an in argument because the constructor parameter is declared
            // in.
            var band = new IonoGrid(in bandIndex, mask);
            bands[i] = band;
            totalCount += band.RowCount;
        }
        // Must run after the loop so every band and its mask is available to BuildPointMap.
        pointsByKey = BuildPointMap(bands);
        regions = regionsByProvider[provider];
    }

    /// <summary>
    /// Returns the shared array itself, so a caller that writes into it changes the grid for every
    /// instance.
    /// </summary>
    public static Geodetic[][] GridPoints
    {
        [DebuggerStepThrough]
        get
        {
            return gridPoints;
        }
    }

    public IonoGrid[] Bands
    {
        [DebuggerStepThrough]
        get
        {
            return bands;
        }
    }

    /// <summary>
    /// Returns the static array chosen for the provider, shared with every other instance of that
    /// provider.
    /// </summary>
    public ReceiverConfig[] Regions
    {
        [DebuggerStepThrough]
        get
        {
            return regions;
        }
    }

    public int TotalCount
    {
        [DebuggerStepThrough]
        get
        {
            return totalCount;
        }
    }

    /// <summary>
    /// Lays out the eleven bands in the same order that BuildPointMap reads their masks. Bands 0 to
    /// 8 each cover eight meridians 5° apart across 40° of longitude. A Step meridian holds 23
    /// points (-55 to 55 in 5° steps), a Centre meridian adds ±65 and ±75 for 27, and an EdgeStart
    /// or EdgeEnd meridian adds -85 first or 85 last for 28. Band 0 therefore holds 28 + 4×23 +
    /// 3×27 = 201 points.
    /// </summary>
    private static Geodetic[][] CreateGridPoints()
    {
        var result = new Geodetic[11][];

        var band = new Geodetic[201];
        result[0] = band;
        var index = 0;
        FillRowEdgeEnd(band, -180, ref index);
        FillRowStep(band, -175, ref index);
        FillRowCentre(band, -170, ref index);
        FillRowStep(band, -165, ref index);
        FillRowCentre(band, -160, ref index);
        FillRowStep(band, -155, ref index);
        FillRowCentre(band, -150, ref index);
        FillRowStep(band, -145, ref index);

        band = new Geodetic[201];
        result[1] = band;
        index = 0;
        FillRowEdgeStart(band, -140, ref index);
        FillRowStep(band, -135, ref index);
        FillRowCentre(band, -130, ref index);
        FillRowStep(band, -125, ref index);
        FillRowCentre(band, -120, ref index);
        FillRowStep(band, -115, ref index);
        FillRowCentre(band, -110, ref index);
        FillRowStep(band, -105, ref index);

        band = new Geodetic[201];
        result[2] = band;
        index = 0;
        FillRowCentre(band, -100, ref index);
        FillRowStep(band, -95, ref index);
        FillRowEdgeEnd(band, -90, ref index);
        FillRowStep(band, -85, ref index);
        FillRowCentre(band, -80, ref index);
        FillRowStep(band, -75, ref index);
        FillRowCentre(band, -70, ref index);
        FillRowStep(band, -65, ref index);

        band = new Geodetic[201];
        result[3] = band;
        index = 0;
        FillRowCentre(band, -60, ref index);
        FillRowStep(band, -55, ref index);
        FillRowEdgeStart(band, -50, ref index);
        FillRowStep(band, -45, ref index);
        FillRowCentre(band, -40, ref index);
        FillRowStep(band, -35, ref index);
        FillRowCentre(band, -30, ref index);
        FillRowStep(band, -25, ref index);

        band = new Geodetic[201];
        result[4] = band;
        index = 0;
        FillRowCentre(band, -20, ref index);
        FillRowStep(band, -15, ref index);
        FillRowCentre(band, -10, ref index);
        FillRowStep(band, -5, ref index);
        FillRowEdgeEnd(band, 0, ref index);
        FillRowStep(band, 5, ref index);
        FillRowCentre(band, 10, ref index);
        FillRowStep(band, 15, ref index);

        band = new Geodetic[201];
        result[5] = band;
        index = 0;
        FillRowCentre(band, 20, ref index);
        FillRowStep(band, 25, ref index);
        FillRowCentre(band, 30, ref index);
        FillRowStep(band, 35, ref index);
        FillRowEdgeStart(band, 40, ref index);
        FillRowStep(band, 45, ref index);
        FillRowCentre(band, 50, ref index);
        FillRowStep(band, 55, ref index);

        band = new Geodetic[201];
        result[6] = band;
        index = 0;
        FillRowCentre(band, 60, ref index);
        FillRowStep(band, 65, ref index);
        FillRowCentre(band, 70, ref index);
        FillRowStep(band, 75, ref index);
        FillRowCentre(band, 80, ref index);
        FillRowStep(band, 85, ref index);
        FillRowEdgeEnd(band, 90, ref index);
        FillRowStep(band, 95, ref index);

        band = new Geodetic[201];
        result[7] = band;
        index = 0;
        FillRowCentre(band, 100, ref index);
        FillRowStep(band, 105, ref index);
        FillRowCentre(band, 110, ref index);
        FillRowStep(band, 115, ref index);
        FillRowCentre(band, 120, ref index);
        FillRowStep(band, 125, ref index);
        FillRowEdgeStart(band, 130, ref index);
        FillRowStep(band, 135, ref index);

        // Band 8 has no edge meridian, so it holds 4×27 + 4×23 = 200 points instead of 201.
        band = new Geodetic[200];
        result[8] = band;
        index = 0;
        FillRowCentre(band, 140, ref index);
        FillRowStep(band, 145, ref index);
        FillRowCentre(band, 150, ref index);
        FillRowStep(band, 155, ref index);
        FillRowCentre(band, 160, ref index);
        FillRowStep(band, 165, ref index);
        FillRowCentre(band, 170, ref index);
        FillRowStep(band, 175, ref index);

        // Band 9 is laid out by latitude rows rather than meridians: 72 points at 60° (5°
        // spacing), 36 each at 65°, 70° and 75° (10° spacing) and 12 at 85° (30° spacing), 192 in
        // all.
        band = new Geodetic[192];
        result[9] = band;
        index = 0;
        FillRowWide(band, 60, ref index);
        FillRowNarrow(band, 65, ref index);
        FillRowNarrow(band, 70, ref index);
        FillRowNarrow(band, 75, ref index);
        FillRowSpaced(band, 85, ref index);

        band = new Geodetic[192];
        result[10] = band;
        index = 0;
        // Band 10 mirrors band 9 in the south, except that its -85° row starts at -170 instead of
        // -180.
        FillRowWide(band, -60, ref index);
        FillRowNarrow(band, -65, ref index);
        FillRowNarrow(band, -70, ref index);
        FillRowNarrow(band, -75, ref index);
        FillRowSpacedWide(band, -85, ref index);

        return result;
    }

    /// <summary>
    /// Walks each band's mask with a running bit position, using the same meridian and row sequence
    /// as CreateGridPoints, and records every position whose mask entry is 1. The bit counter
    /// restarts at 0 for each band. Points keyed identically by two bands keep the later band's
    /// entry in the map, while both are appended to the list. The polar fill step then runs over
    /// the collected list.
    /// </summary>
    private static Dictionary<(int, int), SearchRange> BuildPointMap(IonoGrid[] grids)
    {
        var points = new List<SearchRange>();
        var map = new Dictionary<(int, int), SearchRange>();
        for (var i = 0; i < grids.Length; i++)
        {
            var bandIndex = grids[i].GridIndex;
            // The array returned by GridMaskBytes must hold an entry for each position read for
            // that band, since ReadPoint indexes it without a bounds check of its own.
            var mask = grids[i].GridMaskBytes;
            var bit = 0;
            switch (bandIndex)
            {
                case 0:
                    ReadMeridianEdgeEnd(-180, ref bit, mask, map, points);
                    ReadMeridianStep(-175, ref bit, mask, map, points);
                    ReadMeridianCentre(-170, ref bit, mask, map, points);
                    ReadMeridianStep(-165, ref bit, mask, map, points);
                    ReadMeridianCentre(-160, ref bit, mask, map, points);
                    ReadMeridianStep(-155, ref bit, mask, map, points);
                    ReadMeridianCentre(-150, ref bit, mask, map, points);
                    ReadMeridianStep(-145, ref bit, mask, map, points);
                    break;
                case 1:
                    ReadMeridianEdgeStart(-140, ref bit, mask, map, points);
                    ReadMeridianStep(-135, ref bit, mask, map, points);
                    ReadMeridianCentre(-130, ref bit, mask, map, points);
                    ReadMeridianStep(-125, ref bit, mask, map, points);
                    ReadMeridianCentre(-120, ref bit, mask, map, points);
                    ReadMeridianStep(-115, ref bit, mask, map, points);
                    ReadMeridianCentre(-110, ref bit, mask, map, points);
                    ReadMeridianStep(-105, ref bit, mask, map, points);
                    break;
                case 2:
                    ReadMeridianCentre(-100, ref bit, mask, map, points);
                    ReadMeridianStep(-95, ref bit, mask, map, points);
                    ReadMeridianEdgeEnd(-90, ref bit, mask, map, points);
                    ReadMeridianStep(-85, ref bit, mask, map, points);
                    ReadMeridianCentre(-80, ref bit, mask, map, points);
                    ReadMeridianStep(-75, ref bit, mask, map, points);
                    ReadMeridianCentre(-70, ref bit, mask, map, points);
                    ReadMeridianStep(-65, ref bit, mask, map, points);
                    break;
                case 3:
                    ReadMeridianCentre(-60, ref bit, mask, map, points);
                    ReadMeridianStep(-55, ref bit, mask, map, points);
                    ReadMeridianEdgeStart(-50, ref bit, mask, map, points);
                    ReadMeridianStep(-45, ref bit, mask, map, points);
                    ReadMeridianCentre(-40, ref bit, mask, map, points);
                    ReadMeridianStep(-35, ref bit, mask, map, points);
                    ReadMeridianCentre(-30, ref bit, mask, map, points);
                    ReadMeridianStep(-25, ref bit, mask, map, points);
                    break;
                case 4:
                    ReadMeridianCentre(-20, ref bit, mask, map, points);
                    ReadMeridianStep(-15, ref bit, mask, map, points);
                    ReadMeridianCentre(-10, ref bit, mask, map, points);
                    ReadMeridianStep(-5, ref bit, mask, map, points);
                    ReadMeridianEdgeEnd(0, ref bit, mask, map, points);
                    ReadMeridianStep(5, ref bit, mask, map, points);
                    ReadMeridianCentre(10, ref bit, mask, map, points);
                    ReadMeridianStep(15, ref bit, mask, map, points);
                    break;
                case 5:
                    ReadMeridianCentre(20, ref bit, mask, map, points);
                    ReadMeridianStep(25, ref bit, mask, map, points);
                    ReadMeridianCentre(30, ref bit, mask, map, points);
                    ReadMeridianStep(35, ref bit, mask, map, points);
                    ReadMeridianEdgeStart(40, ref bit, mask, map, points);
                    ReadMeridianStep(45, ref bit, mask, map, points);
                    ReadMeridianCentre(50, ref bit, mask, map, points);
                    ReadMeridianStep(55, ref bit, mask, map, points);
                    break;
                case 6:
                    ReadMeridianCentre(60, ref bit, mask, map, points);
                    ReadMeridianStep(65, ref bit, mask, map, points);
                    ReadMeridianCentre(70, ref bit, mask, map, points);
                    ReadMeridianStep(75, ref bit, mask, map, points);
                    ReadMeridianCentre(80, ref bit, mask, map, points);
                    ReadMeridianStep(85, ref bit, mask, map, points);
                    ReadMeridianEdgeEnd(90, ref bit, mask, map, points);
                    ReadMeridianStep(95, ref bit, mask, map, points);
                    break;
                case 7:
                    ReadMeridianCentre(100, ref bit, mask, map, points);
                    ReadMeridianStep(105, ref bit, mask, map, points);
                    ReadMeridianCentre(110, ref bit, mask, map, points);
                    ReadMeridianStep(115, ref bit, mask, map, points);
                    ReadMeridianCentre(120, ref bit, mask, map, points);
                    ReadMeridianStep(125, ref bit, mask, map, points);
                    ReadMeridianEdgeStart(130, ref bit, mask, map, points);
                    ReadMeridianStep(135, ref bit, mask, map, points);
                    break;
                case 8:
                    ReadMeridianCentre(140, ref bit, mask, map, points);
                    ReadMeridianStep(145, ref bit, mask, map, points);
                    ReadMeridianCentre(150, ref bit, mask, map, points);
                    ReadMeridianStep(155, ref bit, mask, map, points);
                    ReadMeridianCentre(160, ref bit, mask, map, points);
                    ReadMeridianStep(165, ref bit, mask, map, points);
                    ReadMeridianCentre(170, ref bit, mask, map, points);
                    ReadMeridianStep(175, ref bit, mask, map, points);
                    break;
                case 9:
                    ReadRowWide(60, ref bit, mask, map, points);
                    ReadRowNarrow(65, ref bit, mask, map, points);
                    ReadRowNarrow(70, ref bit, mask, map, points);
                    ReadRowNarrow(75, ref bit, mask, map, points);
                    ReadRowSpaced(85, ref bit, mask, map, points);
                    break;
                case 10:
                    ReadRowWide(-60, ref bit, mask, map, points);
                    ReadRowNarrow(-65, ref bit, mask, map, points);
                    ReadRowNarrow(-70, ref bit, mask, map, points);
                    ReadRowNarrow(-75, ref bit, mask, map, points);
                    ReadRowSpacedWide(-85, ref bit, mask, map, points);
                    break;
                default:
                    // Only band numbers 0 to 10 have a layout; any other value stops construction.
                    throw new NotSupportedException($"Unknown SV {bandIndex}.");
            }
        }
        // Needs the complete list of mask-read points, because fill decisions look up neighbours
        // from every band.
        AddPolarFillPoints(points, map);
        return map;
    }

    private static void AddPolarFillPoints(List<SearchRange> points, Dictionary<(int, int), SearchRange> map)
    {
        foreach (var point in points)
        {
            var latitude = point.Start;
            // Start carries the latitude and End the longitude of a point; only the 85° and -85°
            // rows are filled.
            if (!(latitude == -85 || latitude == 85))
            {
                continue;
            }
            var longitude = point.End;
            // A neighbour 30° east gets two fill points between them, at +10 and +20; longitudes
            // at or above 360 are wrapped down by 360.
            var nextLongitude = longitude + 30;
            if (nextLongitude >= 360)
            {
                nextLongitude -= 360;
            }
            var fillCount = 2;
            // If no point exists 30° east, the code falls back to a neighbour 90° east and fills
            // the eight 10° positions between them, +10 through +80.
            if (!map.TryGetValue((latitude, nextLongitude), out var neighbour))
            {
                var farLongitude = longitude + 90;
                if (farLongitude >= 360)
                {
                    farLongitude -= 360;
                }
                map.TryGetValue((latitude, farLongitude), out neighbour);
                fillCount = 8;
            }
            // With neither neighbour present the point stays isolated and no fill is added.
            if (neighbour is null)
            {
                continue;
            }
            var previous = point;
            // Each fill steps 10° from the previous one, so the loop produces consecutive
            // longitudes rather than all offsets from the start point.
            for (var i = 0; i < fillCount; i++)
            {
                var fillLongitude = previous.End + 10;
                if (fillLongitude >= 360)
                {
                    fillLongitude -= 360;
                }
                var fill = new SearchRange(latitude, fillLongitude, true);
                // The indexer replaces any entry already stored under the same key, including a
                // mask-read point at that position.
                map[(latitude, fillLongitude)] = fill;
                previous = fill;
            }
        }
    }

    /// <summary>
    /// Calculates the ionospheric delay at a given location and time from the grid.
    /// </summary>
    /// <param name="time">The time the model is being evaluated for.</param>
    /// <param name="latitude">The latitude the model is being evaluated for.</param>
    /// <param name="longitude">The longitude the model is being evaluated for.</param>
    /// <param name="model">The model to evaluate.</param>
    /// <param name="modelType">The model's type.</param>
    public double CalculateDelay(in GnssTime time, in double latitude, in double longitude, IonosphericModel model, in uint modelType)
    {
        // Only one model type value is handled; every other value throws
        // ArgumentOutOfRangeException.
        if ((int)modelType == IntConstants.ewj(35))
        {
            IonosphereDelayCache delayModel;
            // The cache is looked up or created inside the lock so concurrent callers for the same
            // time share one cache, but GetZenithDelay below runs outside the lock.
            using (delayModelsLock.Lock())
            {
                if (!delayModels.TryGetValue(time, out delayModel))
                {
                    delayModel = new IonosphereDelayCache(time, model, modelType);
                    delayModels[time] = delayModel;
                }
            }
            // Each selected point's latitude (Start) and longitude (End) are passed to
            // GetZenithDelay, and the pairs go to Interpolate. If SelectPoints returns no points,
            // Interpolate throws ArgumentException.
            return Interpolate(in latitude, longitude, (from point in SelectPoints(in latitude, in longitude) select (point, delayModel.GetZenithDelay(point.Start, point.End))).ToArray());
        }
        throw new ArgumentOutOfRangeException(nameof(modelType), $"Unknown delay model {modelType}.");
    }

    /// <summary>
    /// Interpolates the delay at the reference position from the surrounding grid points.
    /// </summary>
    /// <param name="latitude">The latitude coordinate of the reference position.</param>
    /// <param name="longitude">The longitude coordinate of the reference position.</param>
    /// <param name="values">The grid points surrounding the reference position with their delays.</param>
    private static double Interpolate(in double latitude, double longitude, (SearchRange, double)[] values)
    {
        // Four points are treated either as the four fixed polar points, when all lie at ±85°, or
        // as the corners of a latitude/longitude rectangle.
        if (values.Length == 4)
        {
            // Polar case: the points are sorted by longitude, and the first one within 90° west of
            // the target longitude becomes the first corner. The others follow eastward, wrapping
            // through index & 3.
            if (values.All(static v => Math.Abs(v.Item1.Start) == 85))
            {
                var sorted = new List<(double, double)>();
                foreach (var (pointLongitude, delay) in values.Select(static v => (v.Item1.End, v.Item2)).OrderBy(static v => v.Item1))
                {
                    sorted.Add((pointLongitude, delay));
                }
                var points = sorted.ToArray();
                // For the north points -180, -90, 0, 90 and a longitude of 45, the match is 0 at
                // index 2, giving first 0, second 90, third -180 and fourth -90. A longitude of
                // 100 matches 90 at index 3.
                var index = points.IndexOf(p => p.Item1 <= longitude && p.Item1 > longitude - 90.0);
                if (index < 0)
                {
                    // When no point matches, the largest-longitude point is used as the first
                    // corner.
                    index = 3;
                }
                var (firstLongitude, firstDelay) = points[index++];
                index &= 3;
                var secondDelay = points[index++].Item2;
                index &= 3;
                var thirdDelay = points[index++].Item2;
                index &= 3;
                var fourthDelay = points[index].Item2;
                // y is 0 at 85° and 0.5 at 90°, the pole itself.
                var y = (Math.Abs(latitude) - 85.0) * 0.1;
                var longitudeOffset = longitude - firstLongitude;
                if (longitudeOffset < 0.0)
                {
                    longitudeOffset += 360.0;
                }
                // The longitude fraction is compressed toward the centre as y grows. For latitude
                // 87.5 and an offset of 45°, y = 0.25 and x = 0.5×0.5 + 0.25 = 0.5.
                var x = longitudeOffset * (1.0 / 90.0) * (1.0 - y - y) + y;
                // Continuing that example, the weights are 0.125 on third, 0.125 on fourth, 0.375
                // on first and 0.375 on second, which sum to 1.
                return x * y * thirdDelay + (1.0 - x) * y * fourthDelay + (1.0 - x) * (1.0 - y) * firstDelay + x * (1.0 - y) * secondDelay;
            }
            // Here eastLongitude takes the smallest longitude and westLongitude the largest; the
            // blend below measures its longitude fraction from eastLongitude.
            var eastLongitude = values.Min(static v => v.Item1.End);
            var westLongitude = values.Max(static v => v.Item1.End);
            // A spread over 180° means the cell straddles the 0/360 wrap. With longitudes 0 and
            // 355, the swap makes eastLongitude 355, and a target of 357 then gives an offset of 2
            // and a span of 0 − 355 + 360 = 5.
            if (westLongitude - eastLongitude > 180)
            {
                var swap = westLongitude;
                westLongitude = eastLongitude;
                eastLongitude = swap;
            }
            var southLatitude = values.Min(static v => v.Item1.Start);
            var northLatitude = values.Max(static v => v.Item1.Start);
            // First throws InvalidOperationException unless each of the four latitude/longitude
            // combinations is present, so the points must form a rectangle.
            var northWest = values.First(v => v.Item1.Start == northLatitude && v.Item1.End == westLongitude).Item2;
            var northEast = values.First(v => v.Item1.Start == northLatitude && v.Item1.End == eastLongitude).Item2;
            var southEast = values.First(v => v.Item1.Start == southLatitude && v.Item1.End == eastLongitude).Item2;
            var southWest = values.First(v => v.Item1.Start == southLatitude && v.Item1.End == westLongitude).Item2;
            double offsetLongitude = longitude - eastLongitude;
            if (offsetLongitude < 0.0)
            {
                offsetLongitude += 360.0;
            }
            var offsetLatitude = latitude - southLatitude;
            var longitudeSpan = westLongitude - eastLongitude;
            if (longitudeSpan < 0)
            {
                longitudeSpan += 360;
            }
            var latitudeSpan = northLatitude - southLatitude;
            var xWeight = offsetLongitude / longitudeSpan;
            var yWeight = offsetLatitude / latitudeSpan;
            // For a cell from 30 to 35 latitude and 10 to 15 longitude, a target of (32, 12) gives
            // both weights 0.4: 0.16 on northWest, 0.24 on northEast, 0.36 on southEast and 0.24
            // on southWest.
            return xWeight * yWeight * northWest + (1.0 - xWeight) * yWeight * northEast + (1.0 - xWeight) * (1.0 - yWeight) * southEast + xWeight * (1.0 - yWeight) * southWest;
        }
        // Three points form a right triangle taken from a rectangle cell with one corner absent;
        // FirstOrDefault yields a tuple whose Item1 is null for the absent corner.
        if (values.Length == 3)
        {
            var westLongitude = values.Min(static v => v.Item1.End);
            var eastLongitude = values.Max(static v => v.Item1.End);
            if (eastLongitude - westLongitude > 180)
            {
                var swap = eastLongitude;
                eastLongitude = westLongitude;
                westLongitude = swap;
            }
            var southLatitude = values.Min(static v => v.Item1.Start);
            var northLatitude = values.Max(static v => v.Item1.Start);
            var longitudeSpan = eastLongitude - westLongitude;
            if (longitudeSpan < 0)
            {
                longitudeSpan += 360;
            }
            var latitudeSpan = northLatitude - southLatitude;
            var northEast = values.FirstOrDefault(v => v.Item1.Start == northLatitude && v.Item1.End == eastLongitude);
            var northWest = values.FirstOrDefault(v => v.Item1.Start == northLatitude && v.Item1.End == westLongitude);
            var southWest = values.FirstOrDefault(v => v.Item1.Start == southLatitude && v.Item1.End == westLongitude);
            var southEast = values.FirstOrDefault(v => v.Item1.Start == southLatitude && v.Item1.End == eastLongitude);
            double latitudeNeighbourDelay, cornerDelay, longitudeNeighbourDelay;
            SearchRange corner;
            // The corner used is the one opposite the absent point, with its latitude neighbour
            // and longitude neighbour. For example, if northEast is absent, southWest is the
            // corner, northWest the latitude neighbour and southEast the longitude neighbour.
            if (northEast.Item1 is null)
            {
                latitudeNeighbourDelay = northWest.Item2;
                cornerDelay = southWest.Item2;
                longitudeNeighbourDelay = southEast.Item2;
                corner = southWest.Item1;
            }
            else if (northWest.Item1 is null)
            {
                latitudeNeighbourDelay = northEast.Item2;
                cornerDelay = southEast.Item2;
                longitudeNeighbourDelay = southWest.Item2;
                corner = southEast.Item1;
            }
            else if (southWest.Item1 is null)
            {
                latitudeNeighbourDelay = southEast.Item2;
                cornerDelay = northEast.Item2;
                longitudeNeighbourDelay = northWest.Item2;
                corner = northEast.Item1;
            }
            else
            {
                latitudeNeighbourDelay = southWest.Item2;
                cornerDelay = northWest.Item2;
                longitudeNeighbourDelay = northEast.Item2;
                corner = northWest.Item1;
            }
            // The longitude offset from the corner is folded into the range -180 to 180 before its
            // magnitude is taken, so the weight does not depend on which side of the wrap the
            // corner lies.
            double offsetLongitude = longitude - corner.End;
            if (offsetLongitude < -180.0)
            {
                offsetLongitude += 360.0;
            }
            if (offsetLongitude > 180.0)
            {
                offsetLongitude -= 360.0;
            }
            offsetLongitude = Math.Abs(offsetLongitude);
            var offsetLatitude = Math.Abs(latitude - corner.Start);
            var xWeight = offsetLongitude / longitudeSpan;
            var yWeight = offsetLatitude / latitudeSpan;
            // Linear weights over the triangle: with a corner at (30, 10), 5° spans and a target
            // of (31, 11), both weights are 0.2, giving 0.2 on each neighbour and 0.6 on the
            // corner.
            return yWeight * latitudeNeighbourDelay + (1.0 - xWeight - yWeight) * cornerDelay + xWeight * longitudeNeighbourDelay;
        }
        // Any point count other than three or four, including the empty result of a failed
        // selection, ends here.
        throw new ArgumentException(null, "values");
    }

    /// <summary>
    /// Chooses the search by absolute latitude. Up to 55°, or up to 60° when the hemisphere's polar
    /// band exists, a 5° search runs with 10° fallbacks. Up to 75°, it uses the polar-band search
    /// with fallbacks, or else a sparse 10° cell-only search. Up to 85° it uses the edge search
    /// between the 75° and 85° rows, and beyond that the four fixed polar points.
    /// </summary>
    private SearchRange[] SelectPoints(in double latitude, in double longitude)
    {
        // A latitude of exactly 0 counts as northern here.
        var hasPolarBand = latitude >= 0.0 ? hasNorthPolarBand : hasSouthPolarBand;
        var absLatitude = Math.Abs(latitude);
        if (absLatitude <= 55.0 || absLatitude <= 60.0 & hasPolarBand)
        {
            var points = SelectMidLatitudePoints(in latitude, in longitude, in hasPolarBand);
            // Fewer than three points cannot be interpolated, so the wider 10° searches are tried.
            if (points.Length < 3)
            {
                points = SelectMidLatitudeFallbackPoints(in latitude, in longitude);
            }
            return points;
        }
        if (absLatitude <= 75.0)
        {
            if (hasPolarBand)
            {
                var points = SelectHighLatitudePoints(in latitude, in longitude);
                if (points.Length < 3)
                {
                    points = SelectHighLatitudeFallbackPoints(in latitude, in longitude);
                }
                return points;
            }
            // Without a polar band, high latitudes accept only full four-point cells, with no
            // triangle and no fallback.
            return SelectSparseHighLatitudePoints(in latitude, in longitude);
        }
        if (absLatitude <= 85.0)
        {
            // Exactly ±85 also lands here rather than in SelectPolarPoints.
            return SelectPolarEdgePoints(in latitude, in longitude);
        }
        return SelectPolarPoints(in latitude);
    }

    /// <summary>
    /// 5° cells whose latitude is clamped between -5 and 55, or 60 with a polar band; FindCell
    /// applies these limits to the absolute latitude before restoring the sign.
    /// </summary>
    private SearchRange[] SelectMidLatitudePoints(in double latitude, in double longitude, in bool hasPolarBand)
    {
        var maxLatitude = hasPolarBand ? 60 : 55;
        return FindCell(latitude, longitude, 5, 5, -5, maxLatitude);
    }

    /// <summary>
    /// Uses 5° latitude and 10° longitude steps, matching the 65°, 70° and 75° rows of the polar
    /// band, with latitudes clamped to 60..75.
    /// </summary>
    private SearchRange[] SelectHighLatitudePoints(in double latitude, in double longitude)
    {
        return FindCell(latitude, longitude, 5, 10, 60, 75);
    }

    private SearchRange[] SelectSparseHighLatitudePoints(in double latitude, in double longitude)
    {
        return FindCell(latitude, longitude, 10, 10, 55, 75, true);
    }

    /// <summary>
    /// Forms a quadrilateral from the 75° row and the 85° row on the 10° meridians either side of
    /// the target; both points on the target's own meridian must exist, or the result is empty.
    /// </summary>
    private SearchRange[] SelectPolarEdgePoints(in double latitude, in double longitude)
    {
        int polarLatitude, edgeLatitude;
        if (latitude > 0.0)
        {
            polarLatitude = 85;
            edgeLatitude = 75;
        }
        else
        {
            polarLatitude = -85;
            edgeLatitude = -75;
        }
        // The (int) cast truncates toward zero, so 37.4 gives 30 and -12 gives -10.
        var longitudeIndex = (int)longitude / 10 * 10;
        if (longitudeIndex >= 360)
        {
            longitudeIndex -= 360;
        }
        var nextLongitude = longitudeIndex + 10;
        if (nextLongitude >= 360)
        {
            nextLongitude -= 360;
        }
        var previousLongitude = longitudeIndex - 10;
        if (previousLongitude < 0)
        {
            previousLongitude += 360;
        }
        var edge = GetPoint(in edgeLatitude, in longitudeIndex);
        if (edge is null)
        {
            return Array.Empty<SearchRange>();
        }
        var polar = GetPoint(in polarLatitude, in longitudeIndex);
        if (polar is null)
        {
            return Array.Empty<SearchRange>();
        }
        SearchRange[] result = Array.Empty<SearchRange>();
        var filledCount = 0;
        var nextEdge = GetPoint(in edgeLatitude, in nextLongitude);
        if (nextEdge is not null)
        {
            var nextPolar = GetPoint(in polarLatitude, in nextLongitude);
            if (nextPolar is not null)
            {
                // filledCount counts how many of this cell's 85° points are fill entries, for
                // comparison with the previous cell.
                if (polar.IsInclusive)
                {
                    filledCount++;
                }
                if (nextPolar.IsInclusive)
                {
                    filledCount++;
                }
                // Corner order runs edge, polar, next polar, next edge; since not all four lie at
                // ±85, Interpolate treats this as a rectangle.
                result = new[] { edge, polar, nextPolar, nextEdge };
            }
        }
        // Only a target exactly on a 10° meridian can also belong to the cell to the west, so only
        // then is that cell considered.
        if (longitude == longitudeIndex)
        {
            var previousEdge = GetPoint(in edgeLatitude, in previousLongitude);
            if (previousEdge is not null)
            {
                var previousPolar = GetPoint(in polarLatitude, in previousLongitude);
                if (previousPolar is not null)
                {
                    var previousFilledCount = 0;
                    if (previousPolar.IsInclusive)
                    {
                        previousFilledCount++;
                    }
                    if (polar.IsInclusive)
                    {
                        previousFilledCount++;
                    }
                    // The western cell wins when no eastern cell exists or when it contains fewer
                    // fill points; on a tie the eastern cell stays.
                    if (result.Length == 0 || previousFilledCount < filledCount)
                    {
                        result = new[] { previousEdge, previousPolar, polar, edge };
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Tries four 10° grids in a fixed order: latitude offset by half a step, aligned, both offset,
    /// and longitude offset. Any full four-point cell beats every triangle, and among triangles the
    /// same order decides. No latitude limits are applied here.
    /// </summary>
    private SearchRange[] SelectMidLatitudeFallbackPoints(in double latitude, in double longitude)
    {
        var first = FindCell(latitude, longitude, 10, 10, offsetLatitude: true);
        if (first.Length == 4)
        {
            return first;
        }
        var second = FindCell(latitude, longitude, 10, 10);
        if (second.Length == 4)
        {
            return second;
        }
        var third = FindCell(latitude, longitude, 10, 10, offsetLatitude: true, offsetLongitude: true);
        if (third.Length == 4)
        {
            return third;
        }
        var fourth = FindCell(latitude, longitude, 10, 10, offsetLongitude: true);
        if (fourth.Length == 4)
        {
            return fourth;
        }
        if (first.Length == 3)
        {
            return first;
        }
        if (second.Length == 3)
        {
            return second;
        }
        if (third.Length == 3)
        {
            return third;
        }
        if (fourth.Length == 3)
        {
            return fourth;
        }
        return Array.Empty<SearchRange>();
    }

    /// <summary>
    /// Two 10° attempts for high latitudes with a polar band: aligned first, then shifted half a
    /// step in latitude, again preferring any four-point result over a triangle.
    /// </summary>
    private SearchRange[] SelectHighLatitudeFallbackPoints(in double latitude, in double longitude)
    {
        var first = FindCell(latitude, longitude, 10, 10);
        if (first.Length == 4)
        {
            return first;
        }
        var second = FindCell(latitude, longitude, 10, 10, offsetLatitude: true);
        if (second.Length == 4)
        {
            return second;
        }
        if (first.Length == 3)
        {
            return first;
        }
        if (second.Length == 3)
        {
            return second;
        }
        return Array.Empty<SearchRange>();
    }

    /// <summary>
    /// Returns the four 85° points spaced 90° apart for the hemisphere, but only when all four
    /// exist in the map; otherwise it returns an empty array.
    /// </summary>
    private SearchRange[] SelectPolarPoints(in double latitude)
    {
        SearchRange?[] points;
        if (latitude > 0.0)
        {
            points = new[]
            {
                GetPoint(85, -180),
                GetPoint(85, -90),
                GetPoint(85, 0),
                GetPoint(85, 90),
            };
        }
        else
        {
            points = new[]
            {
                GetPoint(-85, -140),
                GetPoint(-85, -50),
                GetPoint(-85, 40),
                GetPoint(-85, 130),
            };
        }
        if (points.All(static p => p is not null))
        {
            return points.Select(static p => p!).ToArray();
        }
        return Array.Empty<SearchRange>();
    }

    /// <summary>
    /// Searches the cell that holds the target and its neighbours for a full four-point cell, then
    /// for a triangle that contains the target. It tries cells in the same order both times:
    /// above-right, below-right, then the left-side cells. A cell below is tried only when the
    /// target lies exactly on the index latitude, and a left cell only when it lies exactly on the
    /// index longitude. With cellOnly set, no triangle is tried.
    /// </summary>
    private SearchRange[] FindCell(double latitude, double longitude, int latitudeStep, int longitudeStep, in int? minLatitude = default, in int? maxLatitude = default, in bool offsetLatitude = false, in bool offsetLongitude = false, in bool cellOnly = false)
    {
        // Works on the absolute latitude so that "upper" always means farther from the equator;
        // the sign is restored further down.
        var latitudeIndex = (int)Math.Abs(latitude) / latitudeStep * latitudeStep;
        // The offset moves the index half a step toward the target's side: with |latitude| 33 and
        // step 10, the index 30 has remainder 3 < 5, so it becomes 25 and the cell spans 25 to 35.
        if (offsetLatitude)
        {
            var half = latitudeStep >> 1;
            if (Math.Abs(latitude) - latitudeIndex >= half)
            {
                latitudeIndex += half;
            }
            else
            {
                latitudeIndex -= half;
            }
        }
        // Clamping can collapse a neighbour onto the index itself. With step 5, a maximum of 75
        // and latitude 75, upper becomes 75, so hasUpper is false and no cell above is tried.
        var upperLatitude = latitudeIndex + latitudeStep;
        if (maxLatitude.HasValue && upperLatitude > maxLatitude.Value)
        {
            upperLatitude = maxLatitude.Value;
        }
        var lowerLatitude = latitudeIndex - latitudeStep;
        if (minLatitude.HasValue && lowerLatitude < minLatitude.Value)
        {
            lowerLatitude = minLatitude.Value;
        }
        var hasUpper = upperLatitude > latitudeIndex;
        var hasLower = lowerLatitude < latitudeIndex;
        // Negating after the comparisons keeps hasUpper and hasLower hemisphere-neutral, while the
        // map keys below use signed latitudes.
        if (latitude < 0.0)
        {
            latitudeIndex = -latitudeIndex;
            upperLatitude = -upperLatitude;
            lowerLatitude = -lowerLatitude;
        }
        // As in SelectPolarEdgePoints, truncation toward zero means a negative longitude such as
        // -12 with step 5 indexes -10, with the next longitude at -5.
        var longitudeIndex = (int)longitude / longitudeStep * longitudeStep;
        if (offsetLongitude)
        {
            var half = longitudeStep >> 1;
            if (longitude - longitudeIndex >= half)
            {
                longitudeIndex += half;
            }
            else
            {
                longitudeIndex -= half;
            }
        }
        // Longitudes at or above 360 are wrapped down, and the previous longitude is wrapped up
        // when negative.
        if (longitudeIndex >= 360)
        {
            longitudeIndex -= 360;
        }
        var nextLongitude = longitudeIndex + longitudeStep;
        if (nextLongitude >= 360)
        {
            nextLongitude -= 360;
        }
        var previousLongitude = longitudeIndex - longitudeStep;
        if (previousLongitude < 0)
        {
            previousLongitude += 360;
        }
        // If the centre point is missing, no four-point cell is possible, so the code moves
        // straight to the triangle search.
        var centre = GetPoint(in latitudeIndex, in longitudeIndex);
        SearchRange? right = null;
        SearchRange? left = null;
        SearchRange? up = null;
        SearchRange? upRight = null;
        SearchRange? upLeft = null;
        SearchRange? down = null;
        SearchRange? downRight = null;
        SearchRange? downLeft = null;
        if (centre is not null)
        {
            if (hasUpper)
            {
                right = GetPoint(in latitudeIndex, in nextLongitude);
                up = GetPoint(in upperLatitude, in longitudeIndex);
                upRight = GetPoint(in upperLatitude, in nextLongitude);
                if (up is not null && upRight is not null && right is not null)
                {
                    return new[] { centre, up, upRight, right };
                }
            }
            // The non-short-circuit & is fine here because both sides are plain booleans.
            if (latitude == latitudeIndex & hasLower)
            {
                down = GetPoint(in lowerLatitude, in longitudeIndex);
                downRight = GetPoint(in lowerLatitude, in nextLongitude);
                if (right is null)
                {
                    right = GetPoint(in latitudeIndex, in nextLongitude);
                }
                if (down is not null && right is not null && downRight is not null)
                {
                    return new[] { down, centre, right, downRight };
                }
            }
            if (longitude == longitudeIndex)
            {
                left = GetPoint(in latitudeIndex, in previousLongitude);
                if (left is not null)
                {
                    if (hasUpper && up is not null)
                    {
                        upLeft = GetPoint(in upperLatitude, in previousLongitude);
                        if (upLeft is not null)
                        {
                            return new[] { left, upLeft, up, centre };
                        }
                    }
                    if (latitude == latitudeIndex & hasLower && down is not null)
                    {
                        downLeft = GetPoint(in lowerLatitude, in previousLongitude);
                        if (downLeft is not null)
                        {
                            return new[] { downLeft, left, centre, down };
                        }
                    }
                }
            }
        }
        // Neighbours already fetched during the four-point search are reused below, and only the
        // ones still null are looked up.
        if (cellOnly)
        {
            return Array.Empty<SearchRange>();
        }
        if (right is null)
        {
            right = GetPoint(in latitudeIndex, in nextLongitude);
        }
        if (hasUpper)
        {
            if (up is null)
            {
                up = GetPoint(in upperLatitude, in longitudeIndex);
            }
            if (upRight is null)
            {
                upRight = GetPoint(in upperLatitude, in nextLongitude);
            }
            // Corner order passed to TryTriangle is the same as the four-point order of the
            // matching cell, which TryTriangle relies on to pick its reference corner.
            var triangle = TryTriangle(centre, up, upRight, right);
            if (triangle.Length != 0)
            {
                return triangle;
            }
        }
        if (down is null)
        {
            down = GetPoint(in lowerLatitude, in longitudeIndex);
        }
        if (downRight is null)
        {
            downRight = GetPoint(in lowerLatitude, in nextLongitude);
        }
        // Below-cell triangles need the target exactly on the index latitude, as with the
        // four-point case.
        if (latitude == latitudeIndex & hasLower)
        {
            var triangle = TryTriangle(down, centre, right, downRight);
            if (triangle.Length != 0)
            {
                return triangle;
            }
        }
        if (longitude == longitudeIndex)
        {
            if (left is null)
            {
                left = GetPoint(in latitudeIndex, in previousLongitude);
            }
            if (left is not null)
            {
                if (upLeft is null)
                {
                    upLeft = GetPoint(in upperLatitude, in previousLongitude);
                }
                if (hasUpper)
                {
                    var triangle = TryTriangle(left, upLeft, up, centre);
                    if (triangle.Length != 0)
                    {
                        return triangle;
                    }
                }
                if (latitude == latitudeIndex & hasLower)
                {
                    if (downLeft is null)
                    {
                        downLeft = GetPoint(in lowerLatitude, in previousLongitude);
                    }
                    var triangle = TryTriangle(downLeft, left, centre, down);
                    if (triangle.Length != 0)
                    {
                        return triangle;
                    }
                }
            }
        }
        return Array.Empty<SearchRange>();

        // Accepts a cell only when exactly three of its four corners exist and the target falls
        // inside the triangle they form. The reference corner takes its latitude from first, or
        // from fourth if first is absent, and its longitude from second, or from first. xWeight
        // and yWeight are the target's fractional offsets from that corner, using the enclosing
        // method's steps.
        SearchRange[] TryTriangle(SearchRange? first, SearchRange? second, SearchRange? third, SearchRange? fourth)
        {
            var corners = new[] { first, second, third, fourth };
            // Four present corners were already handled as a full cell, and two or fewer cannot
            // form a triangle.
            if (corners.Count(static p => p is not null) == 3)
            {
                var cornerLatitude = first?.Start ?? fourth?.Start ?? 0;
                var cornerLongitude = second?.End ?? first?.End ?? 0;
                double longitudeOffset = longitude - cornerLongitude;
                if (longitudeOffset < 0.0)
                {
                    longitudeOffset += 360.0;
                }
                if (longitudeOffset >= 360.0)
                {
                    longitudeOffset -= 360.0;
                }
                var xWeight = Math.Abs(longitudeOffset / longitudeStep);
                var yWeight = Math.Abs((latitude - cornerLatitude) / latitudeStep);
                if (third is null)
                {
                    // With the third corner absent, the target must satisfy x + y ≤ 1. For
                    // example, x = 0.3 and y = 0.2 gives 0.5, so the triangle of first, second and
                    // fourth is returned.
                    if (yWeight + xWeight <= 1.0)
                    {
                        return new[] { first!, second!, fourth! };
                    }
                }
                else if (fourth is null)
                {
                    // With the fourth corner absent, the test reduces to x ≤ y.
                    if (1.0 - yWeight + xWeight <= 1.0)
                    {
                        return new[] { first!, second!, third };
                    }
                }
                else if (second is null)
                {
                    // With the second corner absent, the test reduces to y ≤ x.
                    if (1.0 - xWeight + yWeight <= 1.0)
                    {
                        return new[] { first!, third, fourth };
                    }
                }
                else if (1.0 - xWeight + (1.0 - yWeight) <= 1.0)
                {
                    // With the first corner absent, the remaining triangle needs x + y ≥ 1, since
                    // (1 − x) + (1 − y) ≤ 1.
                    return new[] { second, third, fourth };
                }
            }
            return Array.Empty<SearchRange>();
        }
    }

    /// <summary>
    /// Looks up a point by whole-degree latitude and longitude and returns null when the key is
    /// absent.
    /// </summary>
    private SearchRange? GetPoint(in int latitude, in int longitude)
    {
        pointsByKey.TryGetValue((latitude, longitude), out var result);
        return result;
    }

    /// <summary>
    /// Writes -85 ahead of a Centre meridian, 28 points in all; its order must match
    /// ReadMeridianEdgeStart.
    /// </summary>
    internal static void FillRowEdgeStart(Geodetic[] points, in int longitude, ref int index)
    {
        points[index++] = Geodetic.FromDegrees(-85.0, longitude, 0.0);
        FillRowCentre(points, in longitude, ref index);
    }

    /// <summary>
    /// Writes a Centre meridian followed by 85, 28 points; its order must match
    /// ReadMeridianEdgeEnd.
    /// </summary>
    internal static void FillRowEdgeEnd(Geodetic[] points, in int longitude, ref int index)
    {
        FillRowCentre(points, in longitude, ref index);
        points[index++] = Geodetic.FromDegrees(85.0, longitude, 0.0);
    }

    /// <summary>
    /// Writes -75, -65, the 23 Step latitudes, then 65 and 75, for 27 points on one meridian.
    /// </summary>
    internal static void FillRowCentre(Geodetic[] points, in int longitude, ref int index)
    {
        points[index++] = Geodetic.FromDegrees(-75.0, longitude, 0.0);
        points[index++] = Geodetic.FromDegrees(-65.0, longitude, 0.0);
        FillRowStep(points, in longitude, ref index);
        points[index++] = Geodetic.FromDegrees(65.0, longitude, 0.0);
        points[index++] = Geodetic.FromDegrees(75.0, longitude, 0.0);
    }

    /// <summary>
    /// Writes 23 latitudes from -55 to 55 in 5° steps on one meridian.
    /// </summary>
    internal static void FillRowStep(Geodetic[] points, in int longitude, ref int index)
    {
        for (var latitude = -55; latitude <= 55; latitude += 5)
        {
            points[index++] = Geodetic.FromDegrees(latitude, longitude, 0.0);
        }
    }

    /// <summary>
    /// Writes 72 longitudes from -180 to 175 in 5° steps along one latitude.
    /// </summary>
    internal static void FillRowWide(Geodetic[] points, in int latitude, ref int index)
    {
        for (var longitude = -180; longitude <= 175; longitude += 5)
        {
            points[index++] = Geodetic.FromDegrees(latitude, longitude, 0.0);
        }
    }

    /// <summary>
    /// Writes 36 longitudes from -180 to 170 in 10° steps.
    /// </summary>
    internal static void FillRowNarrow(Geodetic[] points, in int latitude, ref int index)
    {
        for (var longitude = -180; longitude <= 170; longitude += 10)
        {
            points[index++] = Geodetic.FromDegrees(latitude, longitude, 0.0);
        }
    }

    /// <summary>
    /// Writes 12 longitudes from -180 to 150 in 30° steps.
    /// </summary>
    internal static void FillRowSpaced(Geodetic[] points, in int latitude, ref int index)
    {
        for (var longitude = -180; longitude <= 150; longitude += 30)
        {
            points[index++] = Geodetic.FromDegrees(latitude, longitude, 0.0);
        }
    }

    /// <summary>
    /// Writes 12 longitudes from -170 to 160 in 30° steps, offset 10° from FillRowSpaced.
    /// </summary>
    internal static void FillRowSpacedWide(Geodetic[] points, in int latitude, ref int index)
    {
        for (var longitude = -170; longitude <= 160; longitude += 30)
        {
            points[index++] = Geodetic.FromDegrees(latitude, longitude, 0.0);
        }
    }

    /// <summary>
    /// Consumes one mask position on every call, present or not, which keeps the bit counter
    /// aligned with the fixed layout.
    /// </summary>
    private static void ReadPoint(int latitude, int longitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        // Only an entry exactly equal to 1 adds a point; the map indexer replaces any earlier
        // point with the same key.
        if (mask[bit++] == 1)
        {
            var point = new SearchRange(latitude, longitude, false);
            map[(latitude, longitude)] = point;
            points.Add(point);
        }
    }

    /// <summary>
    /// Reads -85, then a Centre meridian, mirroring FillRowEdgeStart.
    /// </summary>
    private static void ReadMeridianEdgeStart(in int longitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        ReadPoint(-85, longitude, ref bit, mask, map, points);
        ReadMeridianCentre(in longitude, ref bit, mask, map, points);
    }

    /// <summary>
    /// Reads a Centre meridian, then 85, mirroring FillRowEdgeEnd.
    /// </summary>
    private static void ReadMeridianEdgeEnd(in int longitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        ReadMeridianCentre(in longitude, ref bit, mask, map, points);
        ReadPoint(85, longitude, ref bit, mask, map, points);
    }

    /// <summary>
    /// Reads 27 positions in the FillRowCentre order: -75, -65, the Step latitudes, 65, 75.
    /// </summary>
    private static void ReadMeridianCentre(in int longitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        ReadPoint(-75, longitude, ref bit, mask, map, points);
        ReadPoint(-65, longitude, ref bit, mask, map, points);
        ReadMeridianStep(in longitude, ref bit, mask, map, points);
        ReadPoint(65, longitude, ref bit, mask, map, points);
        ReadPoint(75, longitude, ref bit, mask, map, points);
    }

    /// <summary>
    /// Reads the 23 latitudes from -55 to 55, mirroring FillRowStep.
    /// </summary>
    private static void ReadMeridianStep(in int longitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        for (var latitude = -55; latitude <= 55; latitude += 5)
        {
            ReadPoint(latitude, longitude, ref bit, mask, map, points);
        }
    }

    /// <summary>
    /// Reads 72 positions along one latitude, mirroring FillRowWide.
    /// </summary>
    private static void ReadRowWide(in int latitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        for (var longitude = -180; longitude <= 175; longitude += 5)
        {
            ReadPoint(latitude, longitude, ref bit, mask, map, points);
        }
    }

    /// <summary>
    /// Reads 36 positions at 10° spacing, mirroring FillRowNarrow.
    /// </summary>
    private static void ReadRowNarrow(in int latitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        for (var longitude = -180; longitude <= 170; longitude += 10)
        {
            ReadPoint(latitude, longitude, ref bit, mask, map, points);
        }
    }

    /// <summary>
    /// Reads 12 positions from -180 at 30° spacing; these are the 85° points that
    /// AddPolarFillPoints later fills between.
    /// </summary>
    private static void ReadRowSpaced(in int latitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        for (var longitude = -180; longitude <= 150; longitude += 30)
        {
            ReadPoint(latitude, longitude, ref bit, mask, map, points);
        }
    }

    /// <summary>
    /// Reads 12 positions from -170 at 30° spacing, mirroring FillRowSpacedWide for the -85° row.
    /// </summary>
    private static void ReadRowSpacedWide(in int latitude, ref int bit, byte[] mask, Dictionary<(int, int), SearchRange> map, List<SearchRange> points)
    {
        for (var longitude = -170; longitude <= 160; longitude += 30)
        {
            ReadPoint(latitude, longitude, ref bit, mask, map, points);
        }
    }
}
