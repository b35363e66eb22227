using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The catalogue of signals (allSignals, allSignalTypes, userSignalTypes), which no file fills. Each signal
/// is given its carrier band and its chipping rate from the GNSS interface specifications, its passband
/// (ChipCount: the chipping rate for BPSK signals, the span of the main lobes for BOC signals) and its code
/// length in chips (CodeLength); CarrierPeriod is the carrier cycles per chip. GLONASS FDMA signals list their channel offsets (k = -7..+6) as CodeTaps. The power is
/// 0 dB relative (GainLevel 1). The satellite slot tables (EntryTable) need the hidden constants and are left
/// empty. The README lists these values.
/// </summary>
public sealed partial class Signal
{
    static Signal()
    {
        var signals = new List<Signal>
        {
            Create(SignalType.GpsL1CA, ConstellationType.GPS, FrequencyBand.L1, BandId.GpsCA, 1023000, 1023000, 1023),
            Create(SignalType.GpsL1P, ConstellationType.GPS, FrequencyBand.L1, BandId.GpsP, 10230000, 10230000, 10230),
            Create(SignalType.GpsL1M, ConstellationType.GPS, FrequencyBand.L1, BandId.GpsM, 5115000, 30690000, 5115),
            Create(SignalType.GpsL1C, ConstellationType.GPS, FrequencyBand.L1, BandId.GpsL1C, 1023000, 4092000, 10230),
            Create(SignalType.GpsL2P, ConstellationType.GPS, FrequencyBand.L2, BandId.GpsP, 10230000, 10230000, 10230),
            Create(SignalType.GpsL2M, ConstellationType.GPS, FrequencyBand.L2, BandId.GpsM, 5115000, 30690000, 5115),
            Create(SignalType.GpsL2C, ConstellationType.GPS, FrequencyBand.L2, BandId.GpsL2C, 1023000, 1023000, 10230),
            Create(SignalType.GpsL5I, ConstellationType.GPS, FrequencyBand.L5, BandId.GpsL5, 10230000, 10230000, 10230),
            Create(SignalType.GpsL5Q, ConstellationType.GPS, FrequencyBand.L5, BandId.GpsL5, 10230000, 10230000, 10230),

            Create(SignalType.G1_CA, ConstellationType.Glonass, FrequencyBand.G1, BandId.GlonassCA, Frequency2, 511000, 511, GlonassOffsets(562500)),
            Create(SignalType.G2_CA, ConstellationType.Glonass, FrequencyBand.G2, BandId.GlonassCA, Frequency2, 511000, 511, GlonassOffsets(437500)),
            Create(SignalType.MT_GLONASS_L1SF, ConstellationType.Glonass, FrequencyBand.G1, BandId.GlonassSF, 5110000, 5110000, 5110, GlonassOffsets(562500)),
            Create(SignalType.MT_GLONASS_L2SF, ConstellationType.Glonass, FrequencyBand.G2, BandId.GlonassSF, 5110000, 5110000, 5110, GlonassOffsets(437500)),
            Create(SignalType.G5_I, ConstellationType.Glonass, FrequencyBand.G3, BandId.GlonassL3, 10230000, 10230000, 10230),

            Create(SignalType.GalE1B, ConstellationType.Galileo, FrequencyBand.L1, BandId.GalileoE1, FrequencyInHz, 4092000, 4092),
            Create(SignalType.GalileoE1C, ConstellationType.Galileo, FrequencyBand.L1, BandId.GalileoE1, FrequencyInHz, 4092000, 4092),
            Create(SignalType.GalE5AI, ConstellationType.Galileo, FrequencyBand.L5, BandId.GalileoE5a, 10230000, 10230000, 10230),
            Create(SignalType.GalE5AQ, ConstellationType.Galileo, FrequencyBand.L5, BandId.GalileoE5a, 10230000, 10230000, 10230),
            Create(SignalType.GalE5BI, ConstellationType.Galileo, FrequencyBand.E5b, BandId.GalileoE5b, 10230000, 10230000, 10230),
            Create(SignalType.GalE5BQ, ConstellationType.Galileo, FrequencyBand.E5b, BandId.GalileoE5b, 10230000, 10230000, 10230),
            Create(SignalType.GalE6BC, ConstellationType.Galileo, FrequencyBand.E6, BandId.GalileoE6, 5115000, 5115000, 5115),
            Create(SignalType.MT_GAL_E1_PRS, ConstellationType.Galileo, FrequencyBand.L1, BandId.GalileoE1Prs, 2557500, 35805000, 2557),
            Create(SignalType.MT_GAL_E5AltBOC, ConstellationType.Galileo, FrequencyBand.E5, BandId.GalileoE5AltBoc, 10230000, 51150000, 10230),

            Create(SignalType.B1I, ConstellationType.BeiDou, FrequencyBand.B1I, BandId.BeiDouB1I, 2046000, 2046000, 2046),
            Create(SignalType.B2I, ConstellationType.BeiDou, FrequencyBand.E5b, BandId.BeiDouB2I, 2046000, 2046000, 2046),
            Create(SignalType.B3I, ConstellationType.BeiDou, FrequencyBand.B3I, BandId.BeiDouB3I, 10230000, 10230000, 10230),
            Create(SignalType.B1CI, ConstellationType.BeiDou, FrequencyBand.L1, BandId.BeiDouB1C, FrequencyInHz, 4092000, 10230),
            Create(SignalType.B1CQ, ConstellationType.BeiDou, FrequencyBand.L1, BandId.BeiDouB1C, FrequencyInHz, 4092000, 10230),
            Create(SignalType.B2aI, ConstellationType.BeiDou, FrequencyBand.L5, BandId.BeiDouB2a, 10230000, 10230000, 10230),
            Create(SignalType.B2aQ, ConstellationType.BeiDou, FrequencyBand.L5, BandId.BeiDouB2a, 10230000, 10230000, 10230),
            Create(SignalType.B2bI, ConstellationType.BeiDou, FrequencyBand.E5b, BandId.BeiDouB2b, 10230000, 10230000, 10230),
            Create(SignalType.BeiDouB1ID1, ConstellationType.BeiDou, FrequencyBand.B1I, BandId.BeiDouB1I, 2046000, 2046000, 2046),
            Create(SignalType.BeiDouB1ID2, ConstellationType.BeiDou, FrequencyBand.B1I, BandId.BeiDouB1I, 2046000, 2046000, 2046),
            Create(SignalType.BeiDouB2ID1, ConstellationType.BeiDou, FrequencyBand.E5b, BandId.BeiDouB2I, 2046000, 2046000, 2046),
            Create(SignalType.BeiDouB2ID2, ConstellationType.BeiDou, FrequencyBand.E5b, BandId.BeiDouB2I, 2046000, 2046000, 2046),

            Create(SignalType.NavicL5SPS, ConstellationType.NavIC, FrequencyBand.L5, BandId.NavicSps, FrequencyInHz, 1023000, 1023),
            Create(SignalType.NavicSSPS, ConstellationType.NavIC, FrequencyBand.S, BandId.NavicSps, FrequencyInHz, 1023000, 1023),

            Create(SignalType.QzsL1Ca, ConstellationType.QZSS, FrequencyBand.L1, BandId.QzssCA, FrequencyInHz, 1023000, 1023),
            Create(SignalType.QzsL1C, ConstellationType.QZSS, FrequencyBand.L1, BandId.QzssL1C, FrequencyInHz, 4092000, 10230),

            Create(SignalType.MT_SBAS_L1CA, ConstellationType.SBAS, FrequencyBand.L1, BandId.SbasL1, FrequencyInHz, 1023000, 1023),
            Create(SignalType.MT_SBAS_L5, ConstellationType.SBAS, FrequencyBand.L5, BandId.SbasL5, 10230000, 10230000, 10230),
        };

        allSignals = signals.ToArray();
        allSignalTypes = allSignals.Select(s => s.SignalType).ToArray();
        signalTypeCapacity = allSignalTypes.Length;
        bandCapacity = allSignals.Select(s => s.FrequencyBand).Distinct().Count();

        // The signals a user chooses, per constellation, in order of priority (SignalPlanner takes them in
        // this order). Signals made of two components (Galileo E1, E5a, E5b; BeiDou B1C, B2a; GPS L5) are
        // chosen whole.
        userSignalTypes = new ReadOnlyDictionary<ConstellationType, IReadOnlyList<SignalType>>(new Dictionary<ConstellationType, IReadOnlyList<SignalType>>
        {
            [ConstellationType.GPS] = new[] { SignalType.GpsL1CA, SignalType.GpsL1C, SignalType.GpsL1P, SignalType.GpsL2C, SignalType.GpsL2P, SignalType.GpsL5 },
            [ConstellationType.Glonass] = new[] { SignalType.G1_CA, SignalType.G2_CA, SignalType.G5_I },
            [ConstellationType.Galileo] = new[] { SignalType.MT_GAL_E1, SignalType.MT_GAL_E5a, SignalType.MT_GAL_E5b, SignalType.MT_GAL_E6 },
            [ConstellationType.BeiDou] = new[] { SignalType.B1I, SignalType.B1C, SignalType.B2I, SignalType.B2a, SignalType.B3I, SignalType.B2bI },
            [ConstellationType.NavIC] = new[] { SignalType.NavicL5SPS, SignalType.NavicSSPS },
            [ConstellationType.SBAS] = new[] { SignalType.MT_SBAS_L1CA, SignalType.MT_SBAS_L5 },
            [ConstellationType.QZSS] = new[] { SignalType.QzsL1Ca, SignalType.QzsL1C },
        });
    }

    private static Signal Create(SignalType signalType, ConstellationType constellation, FrequencyBand band, BandId code, int chippingRate, int passband, int codeLength, int[] offsets = null)
    {
        int carrierCyclesPerChip = (int)((uint)band / (uint)chippingRate);
        return new Signal(signalType, constellation, band, code, in chippingRate, in carrierCyclesPerChip, in passband, in codeLength, codeTaps: offsets);
    }

    /// <summary>The frequency offsets of the GLONASS FDMA channels k = -7..+6 for the given step in hertz.</summary>
    private static int[] GlonassOffsets(int step) => Enumerable.Range(-7, 14).Select(k => k * step).ToArray();
}
