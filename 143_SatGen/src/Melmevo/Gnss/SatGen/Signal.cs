/*
 * Describes satellite signals as fixed records, apart from an enabled flag, and turns
 * flag-combined SignalType values into those records. Callers pass SignalType masks: the Expand
 * methods split each mask into the single types held in allSignalTypes, the Resolve methods map
 * each single type to its first match in the static allSignals table, and
 * GetDistinctFrequencyBands reduces the resulting signals to their bands. FindSatelliteSource and
 * FindSignalTypeForSource search the same table by PRN through each signal's EntryTable. Every
 * lookup scans arrays linearly in table order, so that order decides which entry wins when several
 * match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using Melmevo.DataTypes;
using Melmevo.Maths;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Represents a signal, transmitted by a satellite, that can be received by a GPS or GNSS receiver.
/// </summary>
[DebuggerDisplay("{signalType}  Freq={NominalFrequency}")]
public sealed partial class Signal
{
    /// <summary>
    /// Default <see cref="Signal"/> instances, readonly.
    /// </summary>
    private static readonly Signal[] allSignals;
    private readonly SignalType signalTypeValue;
    private readonly SignalType signalTypeValue2;
    private readonly uint frequencyTypeValue;

    private readonly BandId signalCode;
    private readonly FrequencyBand frequencyBand;
    private readonly ConstellationType constellationType;
    private readonly int chippingRate;
    private readonly int rateOnCarrier;
    private readonly int dataRate;
    private readonly int dataRateExtra;
    private readonly double nominalPowerPow2;
    /// <summary>
    /// Set only in the constructor, which swaps a null argument for an empty EntryTable, so Profile
    /// lookups on instances built there need no null check.
    /// </summary>
    private readonly EntryTable calculateEstimates;
    
    private readonly int[] codeTaps;
    /// <summary>
    /// The only mutable field; resolve methods hand out the shared allSignals instances themselves,
    /// so setting IsEnabled on one changes it for every caller holding that signal.
    /// </summary>
    private bool isEnabled;

    /// <summary>
    /// The stored power is the result of FastMath.GainToLevel, not the nominalPower argument
    /// itself; with the default 0 the level is whatever that call gives for 0.
    /// </summary>
    private Signal(SignalType signalType, ConstellationType constellation, FrequencyBand frequencyBand, BandId signalCode, in int chippingRate, in int rateOnCarrier, in int dataRate,
        in int dataRateEx, in double nominalPower = 0, EntryTable calcEst = null, SignalType secondarySignalType = 0, int[] codeTaps = null)
    {
        isEnabled = true;
        this.signalTypeValue = signalType;
        this.signalCode = signalCode;
        this.constellationType = constellation;
        this.frequencyBand = frequencyBand;
        // Keeps the raw numeric value of the band alongside the enum for callers that need the
        // code as an unsigned integer.
        this.frequencyTypeValue = (uint)frequencyBand;
        this.dataRate = dataRate;
        this.chippingRate = chippingRate; this.dataRateExtra = dataRateEx; this.rateOnCarrier = rateOnCarrier;
        this.nominalPowerPow2 = FastMath.GainToLevel(nominalPower);
        this.calculateEstimates = calcEst ?? new EntryTable();
        this.signalTypeValue2 = secondarySignalType;
        this.codeTaps = codeTaps;
    }

    /// <summary>
    /// Gets all signal types 
    /// </summary>
    public static IReadOnlyList<Signal> AllSignals => allSignals;

    /// <summary>
    /// All the signal types supported by each constellation type.
    /// </summary>
    public static ReadOnlyDictionary<ConstellationType, IReadOnlyList<SignalType>> UserSignalTypes => userSignalTypes;

    /// <summary>
    /// Gets the constellation type.
    /// </summary>
    public ConstellationType ConstellationType => constellationType;

    /// <summary>
    /// Gets the frequency band
    /// </summary>
    public FrequencyBand FrequencyBand => frequencyBand;

    /// <summary>
    /// Gets the signal type.
    /// </summary>
    public SignalType SignalType => signalTypeValue;

    internal BandId Provider => signalCode;

    internal uint FrequencyBandCode => frequencyTypeValue;

    /// <summary>
    /// ChipCount returns the dataRate argument and CodeLength returns dataRateEx, so the positional
    /// order of constructor arguments decides what these two report.
    /// </summary>
    internal int ChipCount => dataRate;

    internal int CodeLength => dataRateExtra;

    internal int ChipRate => chippingRate;

    internal int CarrierPeriod => rateOnCarrier;

    internal double GainLevel => nominalPowerPow2;

    internal int[] CodeTaps => codeTaps;

    internal bool IsEnabled { get => isEnabled; set => isEnabled = value; }

    internal EntryTable Profile => calculateEstimates;

    internal SignalType SecondarySignalType => signalTypeValue2;

    private const int FrequencyInHz = 1023000;
    private const int Frequency2 = 511000;
    private static readonly int bandCapacity;
    private static readonly SignalType[] allSignalTypes;

    private static readonly int signalTypeCapacity;
    private static readonly ReadOnlyDictionary<ConstellationType, IReadOnlyList<SignalType>> userSignalTypes;

    /// <summary>
    /// Wraps one mask in a one-element array; a combined mask still yields one Signal per single
    /// type it contains.
    /// </summary>
    internal static Signal[] ResolveSignal(SignalType
        signalType) => ResolveSignalsFromArray(new SignalType[] { signalType });

    /// <summary>
    /// The result has one slot per expanded single type, in expansion order, with duplicates kept:
    /// input [A|B, A] gives A, B, A. A type with no entry in allSignals leaves its slot null.
    /// </summary>
    internal static Signal[] ResolveSignalsFromEnumerable(IEnumerable<SignalType> signalTypes)
    {
        IReadOnlyList<SignalType> signalType = ExpandToIndividualTypes(signalTypes);
        var userEnabledSignals = new Signal[signalType.Count];
        for (int i = 0; i < signalType.Count; i++)
        {
            var signalTypeValue = signalType[i];
            var allSignal1 = allSignals;
            for (int j = 0; j < allSignal1.Length; j++)
            {
                var allSignal = allSignal1[j];
                // Break keeps the first table entry with this type, so a later duplicate in
                // allSignals is never returned.
                if (allSignal.SignalType == signalTypeValue)
                {
                    userEnabledSignals[i] = allSignal;
                    break;
                }
            }
        }
        return userEnabledSignals;
    }

    /// <summary>
    /// Same matching as ResolveSignalsFromEnumerable, for arrays; null slots and duplicates behave
    /// identically.
    /// </summary>
    internal static Signal[] ResolveSignalsFromArray(SignalType[] signalTypes)
    {
        IReadOnlyList<SignalType> signalTypeValue = ExpandArrayToIndividualTypes(signalTypes);
        var userEnabledSignals = new Signal[signalTypeValue.Count];
        for (int i = 0; i < signalTypeValue.Count; i++)
        {
            var signalType = signalTypeValue[i];
            var allSignals1 = allSignals;
            for (int j = 0; j < allSignals1.Length; j++)
            {
                var allSignal = allSignals1[j];
                if (allSignal.SignalType == signalType)
                {
                    userEnabledSignals[i] = allSignal;
                    break;
                }
            }
        }
        return userEnabledSignals;
    }

    /// <summary>
    /// Unlike the Expand methods, HasFlag requires every bit of a candidate to be set in the
    /// combined mask. The candidates come from all constellations in dictionary order, so a type
    /// listed under two constellations is added twice.
    /// </summary>
    internal static IReadOnlyList<SignalType> GetMatchingUserSignalTypes(SignalType[] signalTypes)
    {
        var list = new List<SignalType>();
        SignalType combinedSignalTypes = GetCombinedSignalTypes(signalTypes);
        foreach (var signalType in userSignalTypes.SelectMany(static kv => kv.Value))
        {
            if (combinedSignalTypes.HasFlag(signalType))
            {
                list.Add(signalType);
            }
        }
        return list;
    }

    /// <summary>
    /// Gets List of the individual signal types based on the input signal types
    /// </summary>
    /// <param name="signalType">The signal types.</param>
    /// <returns>List of signal type</returns>
    public static IReadOnlyList<SignalType> GetIndividualSignalTypes(SignalType signalType)
    {
        // A candidate matches if it shares any bit with the mask, so a multi-bit candidate is
        // included on partial overlap; a zero mask returns an empty list.
        var num = (ulong)signalType;
        var list = new List<SignalType>(signalTypeCapacity);
        var signalTypes = allSignalTypes;
        for (int i = 0; i < signalTypes.Length; i++)
        {
            var signalType1 = signalTypes[i];
            // Order of the result follows allSignalTypes, not the bit order of the input: for mask
            // B|A it is still A then B when A precedes B there.
            if ((num & (ulong)signalType1) != 0)
            {
                list.Add(signalType1);
            }
        }
        return list;
    }

    /// <summary>
    /// Concatenates each input's expansion without removing repeats; capacity is only an initial
    /// size and the list grows past it when inputs overlap.
    /// </summary>
    internal static IReadOnlyList<SignalType> ExpandToIndividualTypes(IEnumerable<SignalType> signalTypes)
    {
        var list = new List<SignalType>(signalTypeCapacity);
        foreach (var signalType in signalTypes)
        {
            var num = (ulong)signalType;
            var signalTypes1 = allSignalTypes;
            for (int j = 0; j < signalTypes1.Length; j++)
            {
                var signalType1 = signalTypes1[j];
                if ((num & (ulong)signalType1) != 0 )
                {
                    list.Add(signalType1);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Same any-bit test as ExpandToIndividualTypes, applied directly on the enum values rather
    /// than through ulong.
    /// </summary>
    internal static IReadOnlyList<SignalType> ExpandArrayToIndividualTypes(SignalType[] signalTypes)
    {
        var list = new List<SignalType>(signalTypeCapacity);
        for (int i = 0; i < signalTypes.Length; i++)
        {
            var num = signalTypes[i];
            foreach (var signalType in allSignalTypes)
            {
                if ((num & signalType) != 0)
                {
                    list.Add(signalType);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Combines signal types
    /// </summary>
    /// <param name="signalTypes"> The signal types.</param>
    /// <returns> Combined signal types</returns>
    public static SignalType GetCombinedSignalTypes(IEnumerable<SignalType> signalTypes)
    {
        // An empty sequence returns 0, which expands to an empty list downstream.
        SignalType signalType = 0;
        foreach (var signalTypeValue in signalTypes)
        {
            signalType |= signalTypeValue;
        }
        return signalType;
    }

    /// <summary>
    /// Returns the slot from the first signal in allSignals whose profile knows the PRN; a PRN in
    /// no profile throws rather than returning null.
    /// </summary>
    internal static ChannelSlot FindSatelliteSource(CodeLengthSymbol prn)
    {
        var allSignal = allSignals;
        int j;
        ChannelSlot channelSlot;
        for (j = 0; j < allSignal.Length; j++)
        {
            // FindBySource returns null on no match, which moves the scan to the next signal.
            channelSlot = allSignal[j].Profile.FindBySource(prn);
            if (channelSlot != null)
            {
                return channelSlot;
            }
        }
        throw new InvalidOperationException($"Prn: '{prn}' is not valid");
    }

    /// <summary>
    /// Uses the same scan order as FindSatelliteSource, so both report the same signal for a given
    /// PRN.
    /// </summary>
    internal static SignalType FindSignalTypeForSource(CodeLengthSymbol prn)
    {
        var allSignal = allSignals;
        int i;
        Signal signal;
        for (i = 0; i < allSignal.Length; i++)
        {
            signal = allSignal[i];
            if (signal.Profile.FindBySource(prn) != null)
            {
                return signal.SignalType;
            }
        }
        throw new InvalidOperationException($"Prn: '{prn}' is not valid");
    }

    internal static FrequencyBand[] GetDistinctFrequencyBands(IEnumerable<Signal> userEnabled)
    {
        var list = new List<FrequencyBand>(bandCapacity);
        // Skips the null slots that the Resolve methods leave for unmatched types.
        foreach (var signal in userEnabled.Where(static s => s != null))
        {
            var frequencyBand = signal.FrequencyBand;
            bool flag1 = false;
            // Linear check keeps bands in first-seen order with no repeats: signals on bands X, Y,
            // X give [X, Y].
            foreach (var frequencyBand1 in list)
            {
                if (frequencyBand1 == frequencyBand)
                {
                    flag1 = true;
                    break;
                }
            }
            if (!flag1)
            {
                list.Add(frequencyBand);
            }
        }
        return list.ToArray();
    }
}
