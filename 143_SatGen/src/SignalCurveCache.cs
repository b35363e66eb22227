/*
 * Builds and caches per-band scintillation series. Each series is one shared array of Gaussian
 * noise, rotated by an offset fixed for the band and scaled by an S4 value read from a
 * power-versus-S4 table. GetCachedSeries is the only method callable from outside the class. It
 * picks a table and a matching cache family from the band and the signal types present,
 * interpolates S4 for the requested power with InterpolatePowerLut, and stores the built buffer
 * keyed by band and exact power. The noise array, the per-band offsets, the offset counter and the
 * four cache families are static state shared by every caller. Every access to them in
 * GetCachedSeries happens under one lock, and the static constructor fills the tables before any
 * call can read them.
 */
#nullable enable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Gnss;
using Melmevo.Gnss.LabSat;
using Melmevo.Gnss.SatGen;
using Melmevo.Kinematics;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;

/// <summary>
/// Helper for generating scintillation effects
/// </summary>
internal static class SignalCurveCache
{
    /// <summary>
    /// Array of Gaussian noise samples
    /// </summary>
    private static readonly double[] GaussianNoiseReset = Enumerable.Range(IntConstants.ewj(2), IntConstants.ewj(34)).Select(i => IntConstants.ewm(23) * RandomProvider.GaussianNoise()).ToArray(IntConstants.ewj(34));

    /// <summary>
    /// Indices into the scintillation arrays
    /// </summary>
    private static readonly Dictionary<FrequencyBand, int> ScintillationArrayIndices = [];

    private const int PowerFactorL1Index = 158;

    /// <summary>
    /// Next start offset into the noise array
    /// </summary>
    private static int PowerFactorL1 = 0;

    /// <summary>
    /// Scintillation cache for L1 carrier
    /// </summary>
    private static readonly Dictionary<FrequencyBand, FixedSizeDictionary<double, PooledBuffer<double>>> CacheForL1Carrier = [];

    /// <summary>
    /// Scintillation cache for L5 carrier
    /// </summary>
    private static readonly Dictionary<FrequencyBand, FixedSizeDictionary<double, PooledBuffer<double>>> CacheForL5Carrier = [];

    /// <summary>
    /// Scintillation cache for L1 carrier when there is a L1CA signal
    /// </summary>
    private static readonly Dictionary<FrequencyBand, FixedSizeDictionary<double, PooledBuffer<double>>> CacheForL1CarrierWhenThereIsL1CA = [];

    /// <summary>
    /// Scintillation cache for L1 carrier when there is a L5 signal
    /// </summary>
    private static readonly Dictionary<FrequencyBand, FixedSizeDictionary<double, PooledBuffer<double>>> CacheForL1CarrierWhenThereIsL5 = [];

    /// <summary>
    /// Lock for synchronizing access to the cache
    /// </summary>
    private static readonly SyncLock Lock = new(StringTable.exa("", 57768), IntConstants.ewj(6));

    /// <summary>
    /// Look up tables for power factor calculation
    /// </summary>
    private static readonly Dictionary<FrequencyBand, (double S4, double Power)[]> PowerFactorTableForL1 = [];

    /// <summary>
    /// Look up tables for power factor calculation
    /// </summary>
    private static readonly Dictionary<FrequencyBand, (double S4, double Power)[]> PowerFactorTableForL5 = [];

    /// <summary>
    /// Look up tables for power factor calculation when there is a L1CA signal
    /// </summary>
    private static readonly Dictionary<FrequencyBand, (double S4, double Power)[]> PowerFactorTableForL1WhenThereIsL1CA = [];

    /// <summary>
    /// Look up tables for power factor calculation when there is a L5 signal
    /// </summary>
    private static readonly Dictionary<FrequencyBand, (double S4, double Power)[]> PowerFactorTableWhenThereIsL5 = [];

    public const int TableLimit = 102394;

    /// <summary>
    /// Interpolates a look up table of power vs S4
    /// </summary>
    /// <param name="f">Power at which to look up</param>
    /// <param name="ts">Look up table to interpolate</param>
    /// <returns>S4 for the look up table at the given power</returns>
    private static double InterpolatePowerLut(in double f, (double S4, double Power)[] ts)
    {
        int idx;
        // The scan starts at 1 because each step pairs row idx with row idx - 1. The first row
        // whose Power exceeds f ends the scan, so rows must be in ascending Power for that pair to
        // bracket f. If f is below row 0's Power, rows 0 and 1 are still used, and the result is a
        // straight-line extrapolation from them.
        for (idx = 1; idx < ts.Length; idx++)
        {
            var powerIdxA = ts[idx].Power;

            // The comparison is strict. When f equals a row's Power exactly, the scan moves on,
            // and the next row brackets f with f at the lower end, so the result is exactly that
            // row's S4.
            if (f < powerIdxA)
            {
                var S4A = ts[idx].S4;
                var powerIdxB = ts[idx - 1].Power;
                var S4B = ts[idx - 1].S4;

                // This is linear interpolation of S4 between the two rows. For example, with
                // made-up rows (S4 0.3, Power 2) and (S4 0.5, Power 4) and f = 3, the result is (3
                // - 2) / (4 - 2) * (0.5 - 0.3) + 0.3 = 0.4.
                return (f - powerIdxB) / (powerIdxA - powerIdxB) * (S4A - S4B) + S4B;
            }
        }

        // This is reached when no row's Power exceeds f, when the table has fewer than two rows,
        // or when f is NaN, because every comparison with NaN is false. The value is the same
        // constant that every table ends on and that GetCachedSeries uses as its cut-off.
        return IntConstants.ewm(3);
    }

    /// <summary>
    /// Gets the scintillation at a given power
    /// </summary>
    /// <param name="f">Power at which to calculate scintillation</param>
    /// <param name="signals">The signals to generate with</param>
    /// <returns>A vector of scintillation corrections to apply for each individual time-iteration</returns>
    public static PooledBuffer<double> GetCachedSeries(FrequencyBand band, in double f, IEnumerable<Signal> signals)
    {
        // Powers at or above this cut-off get an empty buffer, with no table lookup, no caching
        // and no lock taken. The cut-off equals the Power in each table's final row, so any f that
        // passes is below that row, and with ascending rows the scan in InterpolatePowerLut finds
        // a bracketing pair.
        if (f >= IntConstants.ewm(3))
        {
            return PooledBuffer<double>.Empty;
        }

        // The using declaration holds the lock until the method returns, including when a
        // dictionary indexer throws. As a result, the plain dictionaries, the offset counter and
        // the per-band indices are changed by only one caller at a time.
        using var _ = ((BasicLock)Lock).Lock();

        // This is the default choice. The indexer throws KeyNotFoundException for a band that the
        // static constructor gave no PowerFactorTableForL1 entry, and it does so before any cache
        // is touched. Every switch below replaces the table and the cache family together, because
        // the inner cache is keyed only by power. Pairing them keeps series built from different
        // tables in separate caches.
        var lut = PowerFactorTableForL1[band];
        var cache = CacheForL1Carrier;
        // The types are expanded once into an array because the conditions below test membership
        // many times.
        var signalTypes = Signal.ExpandToIndividualTypes(signals.Select(s => s.SignalType)).ToArray();

        // Because && binds tighter than ||, this reads as two alternatives. The first is band
        // ewj(20) with type ewj(21) or ewj(22) present, and either neither ewj(23) nor ewj(24)
        // present, or ewj(25) present without ewj(1). The second is band ewj(26) with type ewj(27)
        // or ewj(28) present. Both alternatives name a band that has a
        // PowerFactorTableForL1WhenThereIsL1CA entry, so the lookup below does not throw.
        if ((int)band == IntConstants.ewj(20)
            && (signalTypes.Contains((SignalType)IntConstants.ewj(21)) || signalTypes.Contains((SignalType)IntConstants.ewj(22)))
            && (!signalTypes.Contains((SignalType)IntConstants.ewj(23)) && !signalTypes.Contains((SignalType)IntConstants.ewj(24))
                || signalTypes.Contains((SignalType)IntConstants.ewj(25)) && !signalTypes.Contains((SignalType)IntConstants.ewj(1)))
            || (int)band == IntConstants.ewj(26)
            && (signalTypes.Contains((SignalType)IntConstants.ewj(27)) || signalTypes.Contains((SignalType)IntConstants.ewj(28))))
        {
            lut = PowerFactorTableForL1WhenThereIsL1CA[band];
            cache = CacheForL1CarrierWhenThereIsL1CA;
        }

        // The two checks that follow run after the one above and overwrite its choice when they
        // match. They require opposite things of type ewj(31): absent in this one and present in
        // the next. So at most one of them applies, and whichever matches decides the final table.
        if ((int)band == IntConstants.ewj(20))
        {
            if (signalTypes.Contains((SignalType)IntConstants.ewj(29)) || signalTypes.Contains((SignalType)IntConstants.ewj(30)))
            {
                // If any of ewj(23), ewj(24) or ewj(31) is present, the choice made above is kept.
                if (!signalTypes.Contains((SignalType)IntConstants.ewj(23)) && !signalTypes.Contains((SignalType)IntConstants.ewj(24)) && !signalTypes.Contains((SignalType)IntConstants.ewj(31)))
                {
                    // Only band ewj(20) has an entry in this table, and the enclosing check
                    // guarantees that band.
                    lut = PowerFactorTableWhenThereIsL5[band];
                    cache = CacheForL1CarrierWhenThereIsL5;
                }
            }
        }

        // This check is chosen when type ewj(31) is present and neither ewj(23) nor ewj(24) is. It
        // comes last, so it wins over the L1CA choice even when that condition also matched. Only
        // band ewj(20) has a PowerFactorTableForL5 entry, and the check tests for that band first.
        if ((int)band == IntConstants.ewj(20) && signalTypes.Contains((SignalType)IntConstants.ewj(31)) && !signalTypes.Contains((SignalType)IntConstants.ewj(23)) && !signalTypes.Contains((SignalType)IntConstants.ewj(24)))
        {
            lut = PowerFactorTableForL5[band];
            cache = CacheForL5Carrier;
        }

        // Each cache family keeps one inner dictionary per band, created on the first miss for
        // that band.
        if (!cache.TryGetValue(band, out var band_cache))
        {
            band_cache = new(IntConstants.ewj(32));
            cache.Add(band, band_cache);
        }

        // The key is the exact double, so powers that differ only in the last bit produce and
        // store separate buffers.
        if (!band_cache.TryGetValue(f, out var cached))
        {
            // The noise offset is held per band, not per table. The same band therefore uses the
            // same offset in all four cache families, and every series for one band is the same
            // noise sequence scaled by a different S4. No code in this class removes entries, so a
            // band keeps its first offset.
            if (!ScintillationArrayIndices.TryGetValue(band, out var index))
            {
                index = PowerFactorL1;
                ScintillationArrayIndices.Add(band, index);
                // Each newly seen band moves the next offset on by ewj(33), wrapping back by the
                // noise array length. Bands seen in turn therefore get differently rotated views
                // of the same noise.
                PowerFactorL1 += IntConstants.ewj(33);
                if (PowerFactorL1 >= IntConstants.ewj(34))
                {
                    PowerFactorL1 -= IntConstants.ewj(34);
                }
            }
            Span<double> span;
            // S4 comes from the table chosen above and multiplies every sample, so a larger S4
            // gives a proportionally larger series.
            var s4 = InterpolatePowerLut(in f, lut);
            // The buffer length equals the noise array length, giving one value per noise sample.
            int length = IntConstants.ewj(34);
            cached = new PooledBuffer<double>(in length);
            span = cached.AsSpan();
            for (int i = 0; i < IntConstants.ewj(34); ++i)
            {
                // j runs from index to the end of the noise array and then wraps to the start, so
                // the buffer is the noise rotated left by index. For example, with a made-up
                // length of 5 and index 3, the buffer is noise[3], noise[4], noise[0], noise[1],
                // noise[2], each multiplied by s4.
                var j = i + index;

                if (j >= IntConstants.ewj(34))
                {
                    j -= IntConstants.ewj(34);
                }

                span[i] = GaussianNoiseReset[j] * s4;
            }
            // The buffer is stored before returning, so a later call with the same band, table
            // choice and power gets it without regenerating.
            band_cache.Add(f, cached);
        }

        // This is either the buffer just built or the one already cached for this band, table
        // choice and power.
        return cached;
    }

    /// <summary>
    /// Runs once, before the class is first used, and fills the lookup tables, each keyed by band.
    /// Every row is (S4, Power), and InterpolatePowerLut expects rows ordered by ascending Power.
    /// Every table ends on the row (ewm(3), ewm(3)), which matches the cut-off in GetCachedSeries
    /// and the fallback in InterpolatePowerLut. PowerFactorTableForL1 holds the default for each
    /// band. The other three tables have entries only for the bands that the signal-type checks in
    /// GetCachedSeries name.
    /// </summary>
    static SignalCurveCache()
    {
        // This is the default table for band ewj(35), read whenever GetCachedSeries keeps its
        // default choice for that band.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(35)] =
            [
                (IntConstants.ewm(22), IntConstants.ewm(90)),
                (IntConstants.ewm(91), IntConstants.ewm(92)),
                (IntConstants.ewm(29), IntConstants.ewm(93)),
                (IntConstants.ewm(94), IntConstants.ewm(95)),
                (IntConstants.ewm(96), IntConstants.ewm(97)),
                (IntConstants.ewm(98), IntConstants.ewm(99)),
                (IntConstants.ewm(100), IntConstants.ewm(101)),
                (IntConstants.ewm(34), IntConstants.ewm(102)),
                (IntConstants.ewm(103), IntConstants.ewm(104)),
                (IntConstants.ewm(105), IntConstants.ewm(106)),
                (IntConstants.ewm(107), IntConstants.ewm(108)),
                (IntConstants.ewm(109), IntConstants.ewm(110)),
                (IntConstants.ewm(26), IntConstants.ewm(111)),
                (IntConstants.ewm(112), IntConstants.ewm(113)),
                (IntConstants.ewm(114), IntConstants.ewm(115)),
                (IntConstants.ewm(116), IntConstants.ewm(117)),
                (IntConstants.ewm(25), IntConstants.ewm(21)),
                (IntConstants.ewm(118), IntConstants.ewm(119)),
                (IntConstants.ewm(9), IntConstants.ewm(120)),
                (IntConstants.ewm(121), IntConstants.ewm(122)),
                (IntConstants.ewm(123), IntConstants.ewm(124)),
                (IntConstants.ewm(125), IntConstants.ewm(126)),
                (IntConstants.ewm(127), IntConstants.ewm(128)),
                (IntConstants.ewm(31), IntConstants.ewm(129)),
                (IntConstants.ewm(130), IntConstants.ewm(30)),
                (IntConstants.ewm(131), IntConstants.ewm(132)),
                (IntConstants.ewm(133), IntConstants.ewm(14)),
                (IntConstants.ewm(134), IntConstants.ewm(135)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(56). A power below its first row's Power is
        // extrapolated from its first two rows, as with every table here.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(56)] =
            [
                (IntConstants.ewm(136), IntConstants.ewm(137)),
                (IntConstants.ewm(138), IntConstants.ewm(139)),
                (IntConstants.ewm(140), IntConstants.ewm(141)),
                (IntConstants.ewm(142), IntConstants.ewm(143)),
                (IntConstants.ewm(144), IntConstants.ewm(145)),
                (IntConstants.ewm(22), IntConstants.ewm(146)),
                (IntConstants.ewm(91), IntConstants.ewm(147)),
                (IntConstants.ewm(29), IntConstants.ewm(148)),
                (IntConstants.ewm(94), IntConstants.ewm(149)),
                (IntConstants.ewm(96), IntConstants.ewm(150)),
                (IntConstants.ewm(98), IntConstants.ewm(151)),
                (IntConstants.ewm(100), IntConstants.ewm(152)),
                (IntConstants.ewm(34), IntConstants.ewm(153)),
                (IntConstants.ewm(103), IntConstants.ewm(154)),
                (IntConstants.ewm(155), IntConstants.ewm(156)),
                (IntConstants.ewm(107), IntConstants.ewm(157)),
                (IntConstants.ewm(109), IntConstants.ewm(90)),
                (IntConstants.ewm(26), IntConstants.ewm(93)),
                (IntConstants.ewm(112), IntConstants.ewm(97)),
                (IntConstants.ewm(114), IntConstants.ewm(158)),
                (IntConstants.ewm(0), IntConstants.ewm(159)),
                (IntConstants.ewm(116), IntConstants.ewm(160)),
                (IntConstants.ewm(161), IntConstants.ewm(162)),
                (IntConstants.ewm(25), IntConstants.ewm(163)),
                (IntConstants.ewm(118), IntConstants.ewm(164)),
                (IntConstants.ewm(9), IntConstants.ewm(165)),
                (IntConstants.ewm(121), IntConstants.ewm(106)),
                (IntConstants.ewm(123), IntConstants.ewm(166)),
                (IntConstants.ewm(125), IntConstants.ewm(167)),
                (IntConstants.ewm(127), IntConstants.ewm(168)),
                (IntConstants.ewm(31), IntConstants.ewm(169)),
                (IntConstants.ewm(130), IntConstants.ewm(170)),
                (IntConstants.ewm(131), IntConstants.ewm(171)),
                (IntConstants.ewm(133), IntConstants.ewm(128)),
                (IntConstants.ewm(134), IntConstants.ewm(172)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(20). For this band, GetCachedSeries may instead
        // pick the L1CA, WhenThereIsL5 or ForL5 table, depending on which signal types are
        // present.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(20)] =
            [
                (IntConstants.ewm(136), IntConstants.ewm(173)),
                (IntConstants.ewm(140), IntConstants.ewm(145)),
                (IntConstants.ewm(142), IntConstants.ewm(174)),
                (IntConstants.ewm(144), IntConstants.ewm(175)),
                (IntConstants.ewm(22), IntConstants.ewm(146)),
                (IntConstants.ewm(91), IntConstants.ewm(176)),
                (IntConstants.ewm(29), IntConstants.ewm(177)),
                (IntConstants.ewm(94), IntConstants.ewm(178)),
                (IntConstants.ewm(96), IntConstants.ewm(150)),
                (IntConstants.ewm(98), IntConstants.ewm(151)),
                (IntConstants.ewm(100), IntConstants.ewm(179)),
                (IntConstants.ewm(34), IntConstants.ewm(180)),
                (IntConstants.ewm(103), IntConstants.ewm(181)),
                (IntConstants.ewm(155), IntConstants.ewm(182)),
                (IntConstants.ewm(107), IntConstants.ewm(183)),
                (IntConstants.ewm(109), IntConstants.ewm(184)),
                (IntConstants.ewm(26), IntConstants.ewm(93)),
                (IntConstants.ewm(112), IntConstants.ewm(97)),
                (IntConstants.ewm(114), IntConstants.ewm(158)),
                (IntConstants.ewm(0), IntConstants.ewm(159)),
                (IntConstants.ewm(116), IntConstants.ewm(160)),
                (IntConstants.ewm(161), IntConstants.ewm(185)),
                (IntConstants.ewm(25), IntConstants.ewm(186)),
                (IntConstants.ewm(118), IntConstants.ewm(187)),
                (IntConstants.ewm(9), IntConstants.ewm(188)),
                (IntConstants.ewm(121), IntConstants.ewm(166)),
                (IntConstants.ewm(123), IntConstants.ewm(110)),
                (IntConstants.ewm(125), IntConstants.ewm(189)),
                (IntConstants.ewm(127), IntConstants.ewm(190)),
                (IntConstants.ewm(31), IntConstants.ewm(191)),
                (IntConstants.ewm(130), IntConstants.ewm(192)),
                (IntConstants.ewm(131), IntConstants.ewm(193)),
                (IntConstants.ewm(133), IntConstants.ewm(194)),
                (IntConstants.ewm(134), IntConstants.ewm(195)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(63). It ends on the shared cut-off row, so any
        // power below the cut-off lies inside or below its range.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(63)] =
            [
                (IntConstants.ewm(29), IntConstants.ewm(196)),
                (IntConstants.ewm(96), IntConstants.ewm(197)),
                (IntConstants.ewm(198), IntConstants.ewm(199)),
                (IntConstants.ewm(34), IntConstants.ewm(200)),
                (IntConstants.ewm(201), IntConstants.ewm(179)),
                (IntConstants.ewm(26), IntConstants.ewm(202)),
                (IntConstants.ewm(203), IntConstants.ewm(184)),
                (IntConstants.ewm(116), IntConstants.ewm(204)),
                (IntConstants.ewm(25), IntConstants.ewm(158)),
                (IntConstants.ewm(9), IntConstants.ewm(205)),
                (IntConstants.ewm(121), IntConstants.ewm(206)),
                (IntConstants.ewm(123), IntConstants.ewm(207)),
                (IntConstants.ewm(125), IntConstants.ewm(208)),
                (IntConstants.ewm(127), IntConstants.ewm(209)),
                (IntConstants.ewm(31), IntConstants.ewm(210)),
                (IntConstants.ewm(130), IntConstants.ewm(211)),
                (IntConstants.ewm(131), IntConstants.ewm(212)),
                (IntConstants.ewm(133), IntConstants.ewm(129)),
                (IntConstants.ewm(134), IntConstants.ewm(213)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(64). Its rows are read in order, so a row
        // inserted out of ascending Power would change which pair brackets a given power.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(64)] =
            [
                (IntConstants.ewm(138), IntConstants.ewm(214)),
                (IntConstants.ewm(142), IntConstants.ewm(215)),
                (IntConstants.ewm(22), IntConstants.ewm(216)),
                (IntConstants.ewm(29), IntConstants.ewm(217)),
                (IntConstants.ewm(94), IntConstants.ewm(218)),
                (IntConstants.ewm(96), IntConstants.ewm(219)),
                (IntConstants.ewm(98), IntConstants.ewm(151)),
                (IntConstants.ewm(100), IntConstants.ewm(220)),
                (IntConstants.ewm(34), IntConstants.ewm(221)),
                (IntConstants.ewm(105), IntConstants.ewm(222)),
                (IntConstants.ewm(107), IntConstants.ewm(223)),
                (IntConstants.ewm(109), IntConstants.ewm(204)),
                (IntConstants.ewm(26), IntConstants.ewm(224)),
                (IntConstants.ewm(112), IntConstants.ewm(225)),
                (IntConstants.ewm(114), IntConstants.ewm(226)),
                (IntConstants.ewm(116), IntConstants.ewm(227)),
                (IntConstants.ewm(25), IntConstants.ewm(228)),
                (IntConstants.ewm(118), IntConstants.ewm(229)),
                (IntConstants.ewm(9), IntConstants.ewm(167)),
                (IntConstants.ewm(121), IntConstants.ewm(113)),
                (IntConstants.ewm(123), IntConstants.ewm(189)),
                (IntConstants.ewm(125), IntConstants.ewm(190)),
                (IntConstants.ewm(127), IntConstants.ewm(230)),
                (IntConstants.ewm(31), IntConstants.ewm(120)),
                (IntConstants.ewm(130), IntConstants.ewm(124)),
                (IntConstants.ewm(131), IntConstants.ewm(128)),
                (IntConstants.ewm(133), IntConstants.ewm(14)),
                (IntConstants.ewm(134), IntConstants.ewm(195)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(65), ending on the shared cut-off row like the
        // others.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(65)] =
            [
                (IntConstants.ewm(138), IntConstants.ewm(231)),
                (IntConstants.ewm(142), IntConstants.ewm(232)),
                (IntConstants.ewm(22), IntConstants.ewm(233)),
                (IntConstants.ewm(29), IntConstants.ewm(234)),
                (IntConstants.ewm(94), IntConstants.ewm(235)),
                (IntConstants.ewm(96), IntConstants.ewm(236)),
                (IntConstants.ewm(98), IntConstants.ewm(217)),
                (IntConstants.ewm(100), IntConstants.ewm(237)),
                (IntConstants.ewm(34), IntConstants.ewm(219)),
                (IntConstants.ewm(105), IntConstants.ewm(179)),
                (IntConstants.ewm(107), IntConstants.ewm(238)),
                (IntConstants.ewm(109), IntConstants.ewm(182)),
                (IntConstants.ewm(26), IntConstants.ewm(239)),
                (IntConstants.ewm(112), IntConstants.ewm(240)),
                (IntConstants.ewm(114), IntConstants.ewm(93)),
                (IntConstants.ewm(116), IntConstants.ewm(241)),
                (IntConstants.ewm(25), IntConstants.ewm(242)),
                (IntConstants.ewm(118), IntConstants.ewm(243)),
                (IntConstants.ewm(9), IntConstants.ewm(163)),
                (IntConstants.ewm(121), IntConstants.ewm(206)),
                (IntConstants.ewm(123), IntConstants.ewm(228)),
                (IntConstants.ewm(125), IntConstants.ewm(244)),
                (IntConstants.ewm(127), IntConstants.ewm(167)),
                (IntConstants.ewm(31), IntConstants.ewm(209)),
                (IntConstants.ewm(130), IntConstants.ewm(21)),
                (IntConstants.ewm(131), IntConstants.ewm(211)),
                (IntConstants.ewm(133), IntConstants.ewm(126)),
                (IntConstants.ewm(134), IntConstants.ewm(245)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(66). As with every table, a power equal to a
        // row's Power returns that row's S4 exactly.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(66)] =
            [
                (IntConstants.ewm(96), IntConstants.ewm(246)),
                (IntConstants.ewm(198), IntConstants.ewm(247)),
                (IntConstants.ewm(34), IntConstants.ewm(248)),
                (IntConstants.ewm(201), IntConstants.ewm(159)),
                (IntConstants.ewm(249), IntConstants.ewm(185)),
                (IntConstants.ewm(26), IntConstants.ewm(250)),
                (IntConstants.ewm(251), IntConstants.ewm(207)),
                (IntConstants.ewm(112), IntConstants.ewm(229)),
                (IntConstants.ewm(252), IntConstants.ewm(253)),
                (IntConstants.ewm(0), IntConstants.ewm(167)),
                (IntConstants.ewm(254), IntConstants.ewm(168)),
                (IntConstants.ewm(25), IntConstants.ewm(115)),
                (IntConstants.ewm(9), IntConstants.ewm(255)),
                (IntConstants.ewm(121), IntConstants.ewm(256)),
                (IntConstants.ewm(123), IntConstants.ewm(257)),
                (IntConstants.ewm(125), IntConstants.ewm(192)),
                (IntConstants.ewm(127), IntConstants.ewm(258)),
                (IntConstants.ewm(31), IntConstants.ewm(126)),
                (IntConstants.ewm(130), IntConstants.ewm(129)),
                (IntConstants.ewm(131), IntConstants.ewm(132)),
                (IntConstants.ewm(2), IntConstants.ewm(14)),
                (IntConstants.ewm(134), IntConstants.ewm(135)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(26). GetCachedSeries switches to
        // PowerFactorTableForL1WhenThereIsL1CA for this band when type ewj(27) or ewj(28) is
        // present. Its rows are the same as PowerFactorTableWhenThereIsL5 for band ewj(20), but
        // held as a separate array, so editing one leaves the other unchanged.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(26)] =
            [
                (IntConstants.ewm(96), IntConstants.ewm(259)),
                (IntConstants.ewm(198), IntConstants.ewm(153)),
                (IntConstants.ewm(34), IntConstants.ewm(183)),
                (IntConstants.ewm(155), IntConstants.ewm(246)),
                (IntConstants.ewm(249), IntConstants.ewm(95)),
                (IntConstants.ewm(26), IntConstants.ewm(99)),
                (IntConstants.ewm(112), IntConstants.ewm(159)),
                (IntConstants.ewm(252), IntConstants.ewm(260)),
                (IntConstants.ewm(0), IntConstants.ewm(250)),
                (IntConstants.ewm(254), IntConstants.ewm(261)),
                (IntConstants.ewm(25), IntConstants.ewm(229)),
                (IntConstants.ewm(118), IntConstants.ewm(262)),
                (IntConstants.ewm(9), IntConstants.ewm(111)),
                (IntConstants.ewm(121), IntConstants.ewm(189)),
                (IntConstants.ewm(123), IntConstants.ewm(263)),
                (IntConstants.ewm(125), IntConstants.ewm(170)),
                (IntConstants.ewm(127), IntConstants.ewm(257)),
                (IntConstants.ewm(31), IntConstants.ewm(171)),
                (IntConstants.ewm(130), IntConstants.ewm(124)),
                (IntConstants.ewm(131), IntConstants.ewm(264)),
                (IntConstants.ewm(133), IntConstants.ewm(132)),
                (IntConstants.ewm(134), IntConstants.ewm(195)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(67), ending on the shared cut-off row.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(67)] =
            [
                (IntConstants.ewm(22), IntConstants.ewm(233)),
                (IntConstants.ewm(29), IntConstants.ewm(265)),
                (IntConstants.ewm(96), IntConstants.ewm(266)),
                (IntConstants.ewm(198), IntConstants.ewm(178)),
                (IntConstants.ewm(34), IntConstants.ewm(267)),
                (IntConstants.ewm(201), IntConstants.ewm(221)),
                (IntConstants.ewm(26), IntConstants.ewm(222)),
                (IntConstants.ewm(203), IntConstants.ewm(92)),
                (IntConstants.ewm(116), IntConstants.ewm(241)),
                (IntConstants.ewm(25), IntConstants.ewm(101)),
                (IntConstants.ewm(9), IntConstants.ewm(104)),
                (IntConstants.ewm(121), IntConstants.ewm(268)),
                (IntConstants.ewm(123), IntConstants.ewm(166)),
                (IntConstants.ewm(125), IntConstants.ewm(269)),
                (IntConstants.ewm(127), IntConstants.ewm(169)),
                (IntConstants.ewm(31), IntConstants.ewm(270)),
                (IntConstants.ewm(130), IntConstants.ewm(271)),
                (IntConstants.ewm(131), IntConstants.ewm(126)),
                (IntConstants.ewm(133), IntConstants.ewm(272)),
                (IntConstants.ewm(134), IntConstants.ewm(245)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // This is the default table for band ewj(68). Its rows are the same as
        // PowerFactorTableForL5 for band ewj(20), held as a separate array, so editing one leaves
        // the other unchanged.
        PowerFactorTableForL1[(FrequencyBand)IntConstants.ewj(68)] =
            [
                (IntConstants.ewm(273), IntConstants.ewm(221)),
                (IntConstants.ewm(98), IntConstants.ewm(156)),
                (IntConstants.ewm(100), IntConstants.ewm(274)),
                (IntConstants.ewm(34), IntConstants.ewm(275)),
                (IntConstants.ewm(105), IntConstants.ewm(247)),
                (IntConstants.ewm(107), IntConstants.ewm(276)),
                (IntConstants.ewm(277), IntConstants.ewm(226)),
                (IntConstants.ewm(112), IntConstants.ewm(104)),
                (IntConstants.ewm(0), IntConstants.ewm(188)),
                (IntConstants.ewm(25), IntConstants.ewm(269)),
                (IntConstants.ewm(121), IntConstants.ewm(278)),
                (IntConstants.ewm(127), IntConstants.ewm(279)),
                (IntConstants.ewm(131), IntConstants.ewm(132)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // Used for band ewj(20) when the first signal-type check in GetCachedSeries matches,
        // unless the ForL5 or WhenThereIsL5 check replaces it.
        PowerFactorTableForL1WhenThereIsL1CA[(FrequencyBand)IntConstants.ewj(20)] =
            [
                (IntConstants.ewm(138), IntConstants.ewm(175)),
                (IntConstants.ewm(142), IntConstants.ewm(280)),
                (IntConstants.ewm(22), IntConstants.ewm(281)),
                (IntConstants.ewm(29), IntConstants.ewm(282)),
                (IntConstants.ewm(96), IntConstants.ewm(283)),
                (IntConstants.ewm(198), IntConstants.ewm(154)),
                (IntConstants.ewm(34), IntConstants.ewm(157)),
                (IntConstants.ewm(201), IntConstants.ewm(275)),
                (IntConstants.ewm(26), IntConstants.ewm(284)),
                (IntConstants.ewm(203), IntConstants.ewm(160)),
                (IntConstants.ewm(116), IntConstants.ewm(227)),
                (IntConstants.ewm(25), IntConstants.ewm(207)),
                (IntConstants.ewm(9), IntConstants.ewm(285)),
                (IntConstants.ewm(121), IntConstants.ewm(286)),
                (IntConstants.ewm(123), IntConstants.ewm(21)),
                (IntConstants.ewm(125), IntConstants.ewm(230)),
                (IntConstants.ewm(127), IntConstants.ewm(211)),
                (IntConstants.ewm(31), IntConstants.ewm(287)),
                (IntConstants.ewm(130), IntConstants.ewm(288)),
                (IntConstants.ewm(131), IntConstants.ewm(289)),
                (IntConstants.ewm(133), IntConstants.ewm(245)),
                (IntConstants.ewm(134), IntConstants.ewm(195)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // Used for band ewj(26) when type ewj(27) or ewj(28) is present. No later check names this
        // band, so this choice stays.
        PowerFactorTableForL1WhenThereIsL1CA[(FrequencyBand)IntConstants.ewj(26)] =
            [
                (IntConstants.ewm(138), IntConstants.ewm(233)),
                (IntConstants.ewm(142), IntConstants.ewm(290)),
                (IntConstants.ewm(22), IntConstants.ewm(216)),
                (IntConstants.ewm(29), IntConstants.ewm(199)),
                (IntConstants.ewm(96), IntConstants.ewm(291)),
                (IntConstants.ewm(198), IntConstants.ewm(238)),
                (IntConstants.ewm(34), IntConstants.ewm(292)),
                (IntConstants.ewm(201), IntConstants.ewm(293)),
                (IntConstants.ewm(26), IntConstants.ewm(294)),
                (IntConstants.ewm(203), IntConstants.ewm(242)),
                (IntConstants.ewm(116), IntConstants.ewm(186)),
                (IntConstants.ewm(25), IntConstants.ewm(106)),
                (IntConstants.ewm(9), IntConstants.ewm(208)),
                (IntConstants.ewm(121), IntConstants.ewm(295)),
                (IntConstants.ewm(123), IntConstants.ewm(263)),
                (IntConstants.ewm(125), IntConstants.ewm(170)),
                (IntConstants.ewm(127), IntConstants.ewm(296)),
                (IntConstants.ewm(31), IntConstants.ewm(122)),
                (IntConstants.ewm(130), IntConstants.ewm(126)),
                (IntConstants.ewm(131), IntConstants.ewm(297)),
                (IntConstants.ewm(133), IntConstants.ewm(298)),
                (IntConstants.ewm(134), IntConstants.ewm(172)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // Used for band ewj(20) when ewj(29) or ewj(30) is present and none of ewj(23), ewj(24) or
        // ewj(31) is. Its rows match the default table for band ewj(26).
        PowerFactorTableWhenThereIsL5[(FrequencyBand)IntConstants.ewj(20)] =
            [
                (IntConstants.ewm(96), IntConstants.ewm(259)),
                (IntConstants.ewm(198), IntConstants.ewm(153)),
                (IntConstants.ewm(34), IntConstants.ewm(183)),
                (IntConstants.ewm(155), IntConstants.ewm(246)),
                (IntConstants.ewm(249), IntConstants.ewm(95)),
                (IntConstants.ewm(26), IntConstants.ewm(99)),
                (IntConstants.ewm(112), IntConstants.ewm(159)),
                (IntConstants.ewm(252), IntConstants.ewm(260)),
                (IntConstants.ewm(0), IntConstants.ewm(250)),
                (IntConstants.ewm(254), IntConstants.ewm(261)),
                (IntConstants.ewm(25), IntConstants.ewm(229)),
                (IntConstants.ewm(118), IntConstants.ewm(262)),
                (IntConstants.ewm(9), IntConstants.ewm(111)),
                (IntConstants.ewm(121), IntConstants.ewm(189)),
                (IntConstants.ewm(123), IntConstants.ewm(263)),
                (IntConstants.ewm(125), IntConstants.ewm(170)),
                (IntConstants.ewm(127), IntConstants.ewm(257)),
                (IntConstants.ewm(31), IntConstants.ewm(171)),
                (IntConstants.ewm(130), IntConstants.ewm(124)),
                (IntConstants.ewm(131), IntConstants.ewm(264)),
                (IntConstants.ewm(133), IntConstants.ewm(132)),
                (IntConstants.ewm(134), IntConstants.ewm(195)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];

        // Used for band ewj(20) when ewj(31) is present and neither ewj(23) nor ewj(24) is. Its
        // rows match the default table for band ewj(68).
        PowerFactorTableForL5[(FrequencyBand)IntConstants.ewj(20)] =
            [
                (IntConstants.ewm(273), IntConstants.ewm(221)),
                (IntConstants.ewm(98), IntConstants.ewm(156)),
                (IntConstants.ewm(100), IntConstants.ewm(274)),
                (IntConstants.ewm(34), IntConstants.ewm(275)),
                (IntConstants.ewm(105), IntConstants.ewm(247)),
                (IntConstants.ewm(107), IntConstants.ewm(276)),
                (IntConstants.ewm(277), IntConstants.ewm(226)),
                (IntConstants.ewm(112), IntConstants.ewm(104)),
                (IntConstants.ewm(0), IntConstants.ewm(188)),
                (IntConstants.ewm(25), IntConstants.ewm(269)),
                (IntConstants.ewm(121), IntConstants.ewm(278)),
                (IntConstants.ewm(127), IntConstants.ewm(279)),
                (IntConstants.ewm(131), IntConstants.ewm(132)),
                (IntConstants.ewm(3), IntConstants.ewm(3)),
            ];
    }
}
