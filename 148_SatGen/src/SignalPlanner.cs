/*
 * Works out which GNSS signals each output device may offer per constellation, given the user's
 * current per-constellation selection. FilterSignalsForDevice starts from the device's offered
 * lists and calls SelectPrimarySignals to trim the selection to the device's channel count. It
 * then narrows the offered lists by frequency band, by channel-plan feasibility on three LabSat
 * models, and by a GPS-to-QZSS L1 rule. Selections are SignalType flag sets joined with bitwise
 * OR, while offered lists are per-constellation lists whose None entry survives every filter.
 * GetFrequencyBand(s) map signals to bands through Signal.AllSignals, and GetDefaultSignals
 * returns fixed per-device tables.
 */
#pragma warning disable IDE0060 // Remove unused parameters

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

internal static partial class SignalPlanner
{
    /// <summary>
    /// Returns the offered lists after filtering, keyed by constellation. The second argument is
    /// the user's selection, one flag set per constellation.
    /// </summary>
    public static System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>> FilterSignalsForDevice(global::Melmevo.SatGen.Core.OutputDevice outputDevice, System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, Melmevo.Gnss.SignalType> devicePerConstellationSupportedSignalTypes)
    {
        // This dictionary is changed in place by the filters below and is wrapped for return at
        // the end.
        var deviceSupportedSignals = GetDeviceSignalsSupportedByRAPS(outputDevice);
        // The read-only wrapper is a view over deviceSupportedSignals, not a copy.
        // SelectPrimarySignals runs before any filter changes it, so it sees the unfiltered lists.
        var constellationSupportedSignals = SelectPrimarySignals(outputDevice, devicePerConstellationSupportedSignalTypes, new System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>>(deviceSupportedSignals));

        // Bands already taken by the trimmed selection. They are in Signal.AllSignals order, with
        // duplicates removed.
        var frequencyBands = GetFrequencyBands(constellationSupportedSignals);
        var frequencyBandLimit = frequencyBands.Length;
        var maximumChannelCount = OutputFileManager.GetMaxChannels(outputDevice);
        // Once the selection fills every channel, only signals on bands already in use stay
        // offered, because a new band would need a channel the device lacks. For example, with 2
        // channels and bands A and B in use, a signal on band C is dropped.
        if (frequencyBandLimit >= maximumChannelCount)
        {
            // Keys are snapshotted into an array because the loop reassigns values for those same
            // keys.
            var keys = deviceSupportedSignals.Keys.ToArray(deviceSupportedSignals.Count);

            for (var i = 0; i < keys.Length; i++)
                deviceSupportedSignals[keys[i]] = deviceSupportedSignals[keys[i]].Where(st => (st == SignalType.None) || frequencyBands.Contains(GetFrequencyBand(st))).ToArray();
        }
        // These three devices also go through a channel-plan check. It tests whether each
        // unselected signal could be added to the current selection.
        if (outputDevice is global::Melmevo.SatGen.Core.OutputDevice.LabSat4 or global::Melmevo.SatGen.Core.OutputDevice.LabSatW or global::Melmevo.SatGen.Core.OutputDevice.LabSat3WAlpha)
        {
            // Every offered signal across all constellations, ignoring the None placeholders.
            var availableSignalTypes = deviceSupportedSignals.Values.SelectMany(list => list).Where(st => st != SignalType.None).ToArray();
            // The union of the user's selection across all constellations as one flag set.
            var combinedSignalType = Signal.GetCombinedSignalTypes(devicePerConstellationSupportedSignalTypes.Values);
            // A signal whose flags are not all inside the union is not yet selected, so it is a
            // candidate for the feasibility check. Signals already selected are never removed
            // here.
            var signalTypesToRemove = availableSignalTypes.Where(st => (st & combinedSignalType) != st).ToArray();
            var itemsToRemove = new List<SignalType>();
            foreach (var item in signalTypesToRemove)
            {
                if (outputDevice == OutputDevice.LabSatW)
                {
                    // Asks for a one-bit channel plan for the current selection plus this signal.
                    // A MaxQuantization of None means no plan fits, so the signal is withdrawn
                    // from the offer.
                    if (LabSat4RTOutput.GetChannelPlan(new[] { combinedSignalType, item }, Quantization.OneBit).MaxQuantization == Quantization.None) itemsToRemove.Add(item);
                }
                else if (outputDevice == OutputDevice.LabSat4)
                {
                    // Same test as above, using the LabSat4 channel planner.
                    if (LabSat4Output.GetChannelPlan(new[] { combinedSignalType, item }, Quantization.OneBit).MaxQuantization == Quantization.None)
                    {
                        itemsToRemove.Add(item);
                        continue;
                    }
                }
                else if (outputDevice == OutputDevice.LabSat3WAlpha)
                {
                    // Same test, using the LabSat3w channel planner.
                    if (LabSat3wOutput.GetChannelPlan(new[] { combinedSignalType, item }, Quantization.OneBit).MaxQuantization == Quantization.None) itemsToRemove.Add(item);
                }
            }

            // Skipped when every candidate fits, which leaves the lists as they are.
            if (itemsToRemove.Count != 0)
            {
                var keyArray = deviceSupportedSignals.Keys.ToArray(deviceSupportedSignals.Count);
                for (int i = 0; i < keyArray.Length; i++)
                {
                    // Rebuilds each list without the infeasible signals and keeps None so the "no
                    // signal" choice stays available.
                    deviceSupportedSignals[keyArray[i]] = deviceSupportedSignals[keyArray[i]].Where(st => (st == SignalType.None) || !itemsToRemove.Contains(st)).ToArray();
                }
            }
        }
        // Applies to every device. When the user has a GPS entry that lacks GPS L1 C/A, QZSS L1
        // C/A is taken off the QZSS offer. Nothing changes if the GPS entry is absent or the
        // device offers no QZSS list.
        if (devicePerConstellationSupportedSignalTypes.TryGetValue(ConstellationType.GPS, out var value) && !value.HasFlag(SignalType.MT_GPS_L1_CA) && deviceSupportedSignals.TryGetValue(ConstellationType.QZSS, out var value2))
        {
            var list = value2.ToList();
            // List.Remove does nothing when QZSS L1 C/A is not present.
            list.Remove(SignalType.MT_QZSS_L1CA);
            deviceSupportedSignals[ConstellationType.QZSS] = list;
        }
        return new System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>>(deviceSupportedSignals);
    }

    /// <summary>
    /// Greedily trims the user's selection so the distinct frequency bands used never exceed the
    /// device's channel count. A signal is kept only if the user selected it and the device offers
    /// it.
    /// </summary>
    public static System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, Melmevo.Gnss.SignalType> SelectPrimarySignals(Melmevo.SatGen.Core.OutputDevice outputDevice, System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, Melmevo.Gnss.SignalType> devicePerConstellationSupportedSignalTypes, System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>> constellationSupportedSignals)
    {
        // An empty selection comes back as the same instance, with no entry per constellation.
        if (devicePerConstellationSupportedSignalTypes.Count == 0)    return devicePerConstellationSupportedSignalTypes;
        var maximumChannelCount = OutputFileManager.GetMaxChannels(outputDevice);
        var dictionary = new Dictionary<ConstellationType, SignalType>();
        // Bands claimed so far. They are shared across constellations, so the order of
        // GetConstellationTypes decides which constellation wins a contested channel.
        var frequencyBands = new List<FrequencyBand>();
        foreach (var constellationType in SatellitesService.GetConstellationTypes())
        {
            // A constellation the device does not list is treated as offering only None.
            if (!constellationSupportedSignals.TryGetValue(constellationType, out var value)) value = new SingleItemCollection<SignalType>(SignalType.None);
            if (!devicePerConstellationSupportedSignalTypes.TryGetValue(constellationType, out var value2)) value2 = SignalType.None;
            var candidate = SignalType.None;
            // Walks the signals in Signal.UserSignalTypes order, so earlier signals claim bands
            // first within a constellation.
            foreach (var item in Signal.UserSignalTypes[constellationType].Where(st => value2.HasFlag(st) && value.Contains(st)))
            {
                var frequencyBand = GetFrequencyBand(item);
                var flag = frequencyBands.Contains(frequencyBand);
                // Accepts a signal on a band already claimed at no extra cost, or on a new band
                // while channels remain. For example, with 2 channels, GPS signals on bands A and
                // B are both kept. A Galileo signal on A is kept, but one on C is dropped.
                if (flag || frequencyBands.Count < maximumChannelCount)
                {
                    candidate |= item;
                    if (!flag) frequencyBands.Add(frequencyBand);
                }
            }
            // Every constellation gets an entry, which is None when nothing fit or nothing was
            // requested.
            dictionary.Add(constellationType, candidate);
        }
        // Fallback for when nothing survives the trim, so the result is not left entirely empty.
        if (dictionary.Values.All(st => st == SignalType.None))
        {
            // Fires only when the device offers GPS L1 C/A and no other real signal anywhere.
            if (constellationSupportedSignals.Values.SelectMany(st => st).All(st => st == SignalType.None || st == SignalType.MT_GPS_L1_CA) && constellationSupportedSignals.Values.SelectMany(st => st).Any(st => st == SignalType.MT_GPS_L1_CA))
            {
                // Picks the first constellation whose list has a real signal. Under the condition
                // above, that signal can only be GPS L1 C/A.
                var key = constellationSupportedSignals.First(kvp => kvp.Value.Any(st => st != SignalType.None)).Key;
                // Overwrites the None entry for that constellation with the single offered signal.
                dictionary[key] = constellationSupportedSignals[key].First(st => st != SignalType.None);
            }
        }
        return new System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, Melmevo.Gnss.SignalType>(dictionary);
    }

    private static FrequencyBand[] GetFrequencyBands(ReadOnlyDictionary<ConstellationType, SignalType> constellationSupportedSignals)
    {
        // An empty selection yields no bands. Otherwise all constellations' flags are merged into
        // one set before mapping to bands.
        return constellationSupportedSignals.Count != 0 ? GetFrequencyBands(Signal.GetCombinedSignalTypes(constellationSupportedSignals.Values)) : Array.Empty<FrequencyBand>();
    }

    private static FrequencyBand[] GetFrequencyBands(SignalType signalTypes)
    {
        var isSignalTypeSelected = new Func<Signal, bool>(signal => signalTypes.HasFlag(signal.SignalType));
        // Collects the band of every catalogue signal whose flag is inside the set, without
        // duplicates.
        return Signal.AllSignals.Where(isSignalTypeSelected).Select(s => s.FrequencyBand).Distinct().ToArray();
    }

    /// <summary>
    /// Meant for a single signal type. For a combined set, only the band of the first matching
    /// catalogue entry is returned.
    /// </summary>
    private static FrequencyBand GetFrequencyBand(SignalType signalType)
    {
        var isSignalTypeSelected = new Func<Signal, bool>(signal => signalType.HasFlag(signal.SignalType));
        var first = Signal.AllSignals.FirstOrDefault(isSignalTypeSelected);
        // Falls back to FrequencyBand.None when no catalogue signal matches.
        return first?.FrequencyBand ?? FrequencyBand.None;
    }

    public static System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>> GetAllSignals()
    {
        return global::Melmevo.SatGen.Core.SignalsHelper.GetAllSignals();
    }

    /// <summary>
    /// Returns the built-in offer table for a device. Each list has None first, followed by the
    /// device's signals.
    /// </summary>
    public static System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>> GetDefaultSignals(Melmevo.SatGen.Core.OutputDevice outputDevice)
    {
        // Devices without a case below, such as LabSat4, get this empty dictionary.
        var dictionary = new Dictionary<ConstellationType, IReadOnlyList<SignalType>>();
        switch (outputDevice)
        {
            // Offers GPS L1 C/A only; every other constellation has just None.
            case OutputDevice.MultipleTest:
                dictionary = new Dictionary<ConstellationType, IReadOnlyList<SignalType>>
                {
                    {
                        ConstellationType.GPS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GPS_L1_CA
                        }
                    },
                    {
                        ConstellationType.GLONASS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.Galileo,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.BeiDou,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.SBAS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.QZSS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    }
                };
                break;
            // These three devices offer the L1-band open signal for GPS, GLONASS, Galileo, BeiDou
            // and QZSS, with no SBAS.
            case OutputDevice.MultipleTestAlpha:
            case OutputDevice.MultipleTestBeta:
            case OutputDevice.MultipleTestMini:
                dictionary = new Dictionary<ConstellationType, IReadOnlyList<SignalType>>
                {
                    {
                        ConstellationType.GPS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GPS_L1_CA
                        }
                    },
                    {
                        ConstellationType.GLONASS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GLONASS_L1OF
                        }
                    },
                    {
                        ConstellationType.Galileo,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GAL_E1
                        }
                    },
                    {
                        ConstellationType.BeiDou,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_BDS_B1I
                        }
                    },
                    {
                        ConstellationType.SBAS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.QZSS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_QZSS_L1CA
                        }
                    }
                };
                break;
            // Widest table here, covering multiple GPS, GLONASS, Galileo, BeiDou, SBAS and QZSS
            // signals.
            case OutputDevice.MultipleTestLegacy:
            case OutputDevice.LabSatW:
            case OutputDevice.LabSat3WAlpha:
                dictionary = new Dictionary<ConstellationType, IReadOnlyList<SignalType>>
                {
                    {
                        ConstellationType.GPS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GPS_L1_CA,
                            SignalType.MT_GPS_L2C,
                            SignalType.MT_GPS_L5,
                            SignalType.MT_GPS_L1C,
                            SignalType.MT_GPS_L1_P,
                            SignalType.MT_GPS_L2_P,
                            SignalType.MT_GPS_L1_M,
                            SignalType.MT_GPS_L2_M
                        }
                    },
                    {
                        ConstellationType.GLONASS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GLONASS_L1OF,
                            SignalType.MT_GLONASS_L2OF,
                            SignalType.MT_GLONASS_L1SF,
                            SignalType.MT_GLONASS_L2SF
                        }
                    },
                    {
                        ConstellationType.Galileo,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_GAL_E1,
                            SignalType.MT_GAL_E5a,
                            SignalType.MT_GAL_E5b,
                            SignalType.MT_GAL_E6,
                            SignalType.MT_GAL_E5AltBOC,
                            SignalType.MT_GAL_E1_PRS
                        }
                    },
                    {
                        ConstellationType.BeiDou,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_BDS_B1I,
                            SignalType.MT_BDS_B1C
                        }
                    },
                    {
                        ConstellationType.SBAS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_SBAS_L1CA,
                            SignalType.MT_SBAS_L5
                        }
                    },
                    {
                        ConstellationType.QZSS,
                        new List<SignalType>
                        {
                            SignalType.None,
                            SignalType.MT_QZSS_L1CA
                        }
                    }
                };
                break;
            // Offers no real signal for any constellation, only the None placeholder.
            case OutputDevice.LabSatW4:
                dictionary = new Dictionary<ConstellationType, IReadOnlyList<SignalType>>
                {
                    {
                        ConstellationType.GPS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.GLONASS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.Galileo,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.BeiDou,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.SBAS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    },
                    {
                        ConstellationType.QZSS,
                        new List<SignalType>
                        {
                            SignalType.None
                        }
                    }
                };
                break;
        }
        // Wraps the chosen table without copying it, so callers cannot change the lists through
        // the dictionary interface.
        return new System.Collections.ObjectModel.ReadOnlyDictionary<Melmevo.Gnss.ConstellationType, System.Collections.Generic.IReadOnlyList<Melmevo.Gnss.SignalType>>(dictionary);
    }
}
