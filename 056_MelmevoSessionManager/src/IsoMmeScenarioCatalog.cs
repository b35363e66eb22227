/*
 * Holds a fixed table of IsoMME test scenarios keyed by code, each with its category and the type,
 * subtype and target strings it allows. It also derives, from a scenario's category or a target
 * name, the channel codes a recording must contain. The table is built once during static
 * initialization from shared string arrays. Get is the lookup the two scenario-based channel
 * methods go through, and it returns null for unknown codes, which they turn into fallback
 * results. GetTargetPrefix feeds GetRequiredTargetChannels, and GetChannelDescription turns a
 * channel code into a readable label, first from a fixed table and then by parsing fixed character
 * positions of target codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    public static class IsoMmeScenarioCatalog
    {
        /// <summary>
        /// Exposes the internal dictionary itself through a read-only interface; no copy is made
        /// per read.
        /// </summary>
        public static IReadOnlyDictionary<string, IsoMmeScenarioInfo> All => AllInternal;
        /// <summary>
        /// Builds a new list of codes on every read, so callers get a snapshot they can keep; its
        /// order follows the dictionary's key enumeration.
        /// </summary>
        public static IReadOnlyList<string> AllScenarios => AllInternal.Keys.ToList();

        /// <summary>
        /// Codes match exactly and case-sensitively, because the dictionary uses the default string
        /// comparer: "CCRs" returns its entry while "ccrs" returns null.
        /// </summary>
        public static IsoMmeScenarioInfo Get(string scenarioCode)
        {
            // Dictionary lookups throw on a null key, so null and empty codes are answered with
            // null here, before TryGetValue is reached.
            if (string.IsNullOrEmpty(scenarioCode)) return null;
            return AllInternal.TryGetValue(scenarioCode, out var info) ? info : null;
        }

        /// <summary>
        /// Runs once, from the AllInternal initializer. Each entry pairs a code with a category and
        /// three shared arrays, where a single "NOVALUE" element marks that the scenario has no
        /// distinct type, subtype or target.
        /// </summary>
        private static Dictionary<string, IsoMmeScenarioInfo> BuildCatalog()
        {
            var list = new List<IsoMmeScenarioInfo>
            {
                Scn("CCRs",       IsoMmeScenarioCategory.AebCarToCar,    AebFcwAesEssAcc, Novalue,    CarTargets),
                Scn("CCRm",       IsoMmeScenarioCategory.AebCarToCar,    AebAesAcc,       Novalue,    CarTargets),
                Scn("CCRb",       IsoMmeScenarioCategory.AebCarToCar,    AebAesAcc,       Novalue,    CarTargets),
                Scn("CCRcut-in",  IsoMmeScenarioCategory.AebCarToCar,    AcOnly,          Novalue,    CarTargets),
                Scn("CCRcut-out", IsoMmeScenarioCategory.AebCarToCar,    AcOnly,          Novalue,    CarTargets),
                Scn("CCFhos",     IsoMmeScenarioCategory.AebCarToCar,    AebAes,          Novalue,    CarTargets),
                Scn("CCFhol",     IsoMmeScenarioCategory.AebCarToCar,    AebAes,          StraightCurve, CarTargets),
                Scn("CCFtap",     IsoMmeScenarioCategory.AebCarToCar,    AebOnly,         Novalue,    CarTargets),
                Scn("CCCscp",     IsoMmeScenarioCategory.AebCarToCar,    AebOnly,         Novalue,    CarTargets),

                Scn("CMRs",       IsoMmeScenarioCategory.AebMotorcycle,  AebAesAcc,       Novalue,    MotorcycleTargets),
                Scn("CMRm",       IsoMmeScenarioCategory.AebMotorcycle,  AcOnly,          Novalue,    MotorcycleTargets),
                Scn("CMRb",       IsoMmeScenarioCategory.AebMotorcycle,  AebAesAcc,       Novalue,    MotorcycleTargets),
                Scn("CMRcut-in",  IsoMmeScenarioCategory.AebMotorcycle,  AcOnly,          Novalue,    MotorcycleTargets),
                Scn("CMRcut-out", IsoMmeScenarioCategory.AebMotorcycle,  AcOnly,          Novalue,    MotorcycleTargets),
                Scn("CMFtap",     IsoMmeScenarioCategory.AebMotorcycle,  AebOnly,         Novalue,    MotorcycleTargets),
                Scn("CMCscp",     IsoMmeScenarioCategory.AebMotorcycle,  AebOnly,         Novalue,    MotorcycleTargets),

                Scn("CPLA",       IsoMmeScenarioCategory.AebPedestrian,  AebFcwEssAcc,    DayNight,   PedestrianTargets),
                Scn("CPNA",       IsoMmeScenarioCategory.AebPedestrian,  AebOnly,         DayNight,   PedestrianTargets),
                Scn("CPFA",       IsoMmeScenarioCategory.AebPedestrian,  AebOnly,         DayNight,   PedestrianTargets),
                Scn("CPNCO",      IsoMmeScenarioCategory.AebPedestrian,  AebAesNov,       DayNight,   PedestrianTargets),
                Scn("CPTA",       IsoMmeScenarioCategory.AebPedestrian,  AebOnly,         TurnScenario, PedestrianTargets),
                Scn("CPMRCs",     IsoMmeScenarioCategory.AebPedestrian,  EmptyType,       Novalue,    PedestrianTargets),
                Scn("CPMRCm",     IsoMmeScenarioCategory.AebPedestrian,  EmptyType,       RearGap,    PedestrianTargets),
                Scn("CPMFC",      IsoMmeScenarioCategory.AebPedestrian,  EmptyType,       PmfcSubtype, PedestrianTargets),

                Scn("CBLA",       IsoMmeScenarioCategory.AebBicyclist,   AebFcwEssAcc,    Novalue,    BicyclistTargets),
                Scn("CBNA",       IsoMmeScenarioCategory.AebBicyclist,   AebOnly,         Novalue,    BicyclistTargets),
                Scn("CBFA",       IsoMmeScenarioCategory.AebBicyclist,   AebOnly,         Novalue,    BicyclistTargets),
                Scn("CBNAO",      IsoMmeScenarioCategory.AebBicyclist,   AebOnly,         NovalueOrRearGap, BicyclistTargets),
                Scn("CBTA",       IsoMmeScenarioCategory.AebBicyclist,   AebOnly,         TurnScenario, BicyclistTargets),

                Scn("ELK-RE",     IsoMmeScenarioCategory.LaneSupport,    EmptyType,       Novalue,    NoTarget),
                Scn("ELK-ON",     IsoMmeScenarioCategory.LaneSupport,    EmptyType,       Novalue,    NoTarget),
                Scn("ELK-OV",     IsoMmeScenarioCategory.LaneSupport,    EmptyType,       OvertakingKind, CarTargets),
                Scn("LDW",        IsoMmeScenarioCategory.LaneSupport,    LaneMarking,     LdwSwitch,  NoTarget),

                Scn("CBDA",       IsoMmeScenarioCategory.Dooring,        EmptyType,       DooringEvent, BicyclistTargets),
                Scn("DA-OT",      IsoMmeScenarioCategory.Assisted,       EmptyType,       NovalueOrRearGap, CarTargets),
                Scn("DA-CI",      IsoMmeScenarioCategory.Assisted,       LaneMarking,     Novalue,    CarTargets),
            };
            // ToDictionary throws on a repeated code, which would make the class's static
            // initialization fail, so every code in the list above must be unique.
            return list.ToDictionary(s => s.Code, s => s);
        }

        /// <summary>
        /// Stores the passed arrays by reference, so all scenarios built from the same field share
        /// one array instance.
        /// </summary>
        private static IsoMmeScenarioInfo Scn(string code,
            IsoMmeScenarioCategory cat,
            string[] types,
            string[] subtypes,
            string[] targets) =>
            new IsoMmeScenarioInfo
            {
                Code = code,
                Category = cat,
                AllowedTypes = types,
                AllowedSubtypes = subtypes,
                AllowedTargets = targets,
            };

        /// <summary>
        /// GetTargetPrefix maps each of these target names to a channel prefix, while the "NOVALUE"
        /// in NoTarget maps to null and so yields no target channels.
        /// </summary>
        private static readonly string[] CarTargets = new[] { "GVT", "RVT" };
        private static readonly string[] PedestrianTargets = new[] { "EPTa", "EPTc" };
        /// <summary>
        /// Only one bicyclist target exists, so the bicyclist scenarios and the dooring scenario
        /// CBDA accept just EBTa.
        /// </summary>
        private static readonly string[] BicyclistTargets = new[] { "EBTa" };
        private static readonly string[] MotorcycleTargets = new[] { "EMT", "RMT" };
        /// <summary>
        /// Used by ELK-RE, ELK-ON and LDW; ELK-OV in the same category allows car targets instead.
        /// </summary>
        private static readonly string[] NoTarget = new[] { "NOVALUE" };

        private static readonly string[] Novalue = new[] { "NOVALUE" };
        private static readonly string[] DayNight = new[] { "D", "N" };
        private static readonly string[] StraightCurve = new[] { "st", "cu" };
        private static readonly string[] TurnScenario = new[] { "fs", "ns", "fo", "no" };
        private static readonly string[] OvertakingKind = new[] { "U", "I" };
        private static readonly string[] LaneMarking = new[] { "RE", "SL", "DL" };
        private static readonly string[] LdwSwitch = new[] { "ON", "OFF" };
        private static readonly string[] DooringEvent = new[] { "i", "w", "r" };
        private static readonly string[] RearGap = new[] { "L1", "L2", "L3", "L4", "L5" };
        /// <summary>
        /// Used by CBNAO and DA-OT, which accept either no subtype or one of the five levels L1 to
        /// L5.
        /// </summary>
        private static readonly string[] NovalueOrRearGap = new[] { "NOVALUE", "L1", "L2", "L3", "L4", "L5" };
        private static readonly string[] PmfcSubtype = new[] { "D1", "D2" };
        private static readonly string[] AebFcwAesEssAcc = new[] { "AEB", "FCW", "AES", "ESS", "ACC" };
        private static readonly string[] AebAesAcc = new[] { "AEB", "AES", "ACC" };
        private static readonly string[] AcOnly = new[] { "ACC" };
        private static readonly string[] AebAes = new[] { "AEB", "AES" };
        private static readonly string[] AebFcwEssAcc = new[] { "AEB", "FCW", "ESS", "ACC" };
        private static readonly string[] AebOnly = new[] { "AEB" };
        private static readonly string[] AebAesNov = new[] { "AEB", "AES", "NOVALUE" };
        private static readonly string[] EmptyType = new[] { "NOVALUE" };

        /// <summary>
        /// Must stay below the array fields that BuildCatalog reads, because static initializers
        /// run in declaration order. If this line moved above them, BuildCatalog would see null
        /// arrays and every entry would store null sets.
        /// </summary>
        private static readonly Dictionary<string, IsoMmeScenarioInfo> AllInternal = BuildCatalog();

        // The 8 base VUT channels.
        private static readonly string[] BaseVutChannels = new[]
        {
            "10VEHC000000DSXP", "10VEHC000000DSYP",
            "10VEHC000000VEXP", "10VEHC000000VEYP",
            "10VEHC000000ACXP", "10VEHC000000ACYP",
            "10VEHC000000AVZP", "10VEHC000000ANZP",
        };

        // Additional VUT channels for AEB, assisted-driving and dooring scenarios.
        private static readonly string[] AebExtraVutChannels = new[]
        {
            "10STWL000000AV1P",   // steering wheel velocity
            "10STWL000000AN1P",   // steering wheel angle
            "10STWL000000MO1P",   // steering wheel moment
            "10PEAC000000DS0P",   // accelerator pedal position
            "10PEBR000000DS0P",   // brake pedal position
            "10PEBR000000FO0P",   // brake pedal force
            "10TURN000000EV00",   // turning-indicator status
            "10VEHC00DI00DSXP",   // relative dist VUT target X
            "10VEHC00DI00DSYP",   // relative dist VUT target Y
        };

        // Lane-support sub-scenarios (ELK-*, LDW) additionally need lateral-position channels.
        private static readonly string[] LssExtraVutChannels = new[]
        {
            "10VEHC00DI00DCYP",   // VUT lateral path error
            "11WHEL000000DSXP",   // front-left wheel pos X
            "11WHEL000000DSYP",   // front-left wheel pos Y
            "13WHEL000000DSXP",   // front-right wheel pos X
            "13WHEL000000DSYP",   // front-right wheel pos Y
        };

        /// <summary>
        /// Event sets returned by GetRequiredEventChannels: three for the AEB categories, five for
        /// lane support and four for dooring.
        /// </summary>
        private static readonly string[] AebEventChannels = new[] { "10TFCW000000EV00", "10TAEB000000EV00", "10TIMPFR0000EV00" };
        private static readonly string[] LssEventChannels = new[] { "10TLDW000000EV00", "10TLKA000000EV00", "10TECS000000EV00", "10TLCRFRLE00EV00", "10TLCRFRRI00EV00" };
        private static readonly string[] DooringEventChannels = new[] { "10TDOP000000EV00", "10TDOP010000EV00", "10TINF000000EV00", "10TWRN000000EV00" };

        // ---- IsoMME test-code -> friendly description table ----
        // Channels not in this dictionary are resolved by
        // GetChannelDescription()'s structural parser below.
        private static readonly Dictionary<string, string> DescriptionByCode = new Dictionary<string, string>
        {
            // ---- Event channels (MME) ----
            { "10TTTC000000TI00", "Time-to-collision" },
            { "10TFCW000000EV00", "FCW activation time" },
            { "10TAEB000000EV00", "AEB activation time" },
            { "10TIMPFR0000EV00", "Impact time" },
            { "10TECS000000EV00", "VUT curve entry time" },
            { "10TLDW000000EV00", "LDW activation time" },
            { "10TLKA000000EV00", "LKA activation time" },
            { "10TDOP000000EV00", "Driver door opening interface" },
            { "10TDOP010000EV00", "Door opens" },
            { "10TINF000000EV00", "Visual information signal" },
            { "10TWRN000000EV00", "Warning signal" },
            { "10TURN000000EV00", "Turning indicator" },

            // ---- VUT own motion ----
            { "10VEHC000000DSXP", "Position X VUT" },
            { "10VEHC000000DSYP", "Position Y VUT" },
            { "10VEHC000000VEXP", "Speed X VUT" },
            { "10VEHC000000VEYP", "Speed Y VUT" },
            { "10VEHC000000ACXP", "Acceleration X VUT" },
            { "10VEHC000000ACYP", "Acceleration Y VUT" },
            { "10VEHC000000AVZP", "Yaw velocity VUT" },
            { "10VEHC000000ANZP", "Yaw angle VUT" },
            { "10STWL000000AV1P", "Steering wheel velocity VUT" },
            { "10STWL000000AN1P", "Steering wheel angle VUT" },
            { "10STWL000000MO1P", "Steering wheel moment VUT" },
            { "10PEAC000000DS0P", "Accelerator pedal position" },
            { "10PEBR000000DS0P", "Brake pedal position" },
            { "10PEBR000000FO0P", "Brake pedal force" },

            // ---- VUT -> Target relatives ----
            { "10VEHC00DI00DSXP", "Relative distance VUT→Target X" },
            { "10VEHC00DI00DSYP", "Relative distance VUT→Target Y" },
            { "10VEHC00DI00DCYP", "VUT lateral path error" },

            // ---- Wheel-based lateral position ----
            { "11WHEL000000DSXP", "Front-left wheel position X" },
            { "11WHEL000000DSYP", "Front-left wheel position Y" },
            { "13WHEL000000DSXP", "Front-right wheel position X" },
            { "13WHEL000000DSYP", "Front-right wheel position Y" },
        };

        // TargetID prefix used in IsoMME channel names ("20<TID>...").
        public static string GetTargetPrefix(string nameTob2)
        {
            // A switch on a null string falls to default, so null, "NOVALUE" and any unknown name
            // all return null. GVT and RVT share one prefix, as do EMT and RMT.
            switch (nameTob2)
            {
                case "GVT":
                case "RVT":  return "20VEHC";
                case "EPTa": return "20PEDA";
                case "EPTc": return "20PEDC";
                case "EBTa": return "20CYCL";
                case "EMT":
                case "RMT":  return "20TWMB";
                default:     return null;
            }
        }

        // Per-physical-channel requirements.
        public static IReadOnlyList<string> GetRequiredVutChannels(string scenarioCode)
        {
            var info = Get(scenarioCode);
            // Null, empty and unknown codes get the shared 8-entry base array itself, not a copy.
            if (info == null) return BaseVutChannels;

            // Copies the base channels so that the additions below never touch the static array.
            var result = new List<string>(BaseVutChannels);
            // Resulting counts: the four AEB categories, Assisted and Dooring end with 8 + 9 = 17
            // channels, and LaneSupport with 8 + 9 + 5 = 22. A category with no case here keeps
            // only the 8 base channels.
            switch (info.Category)
            {
                case IsoMmeScenarioCategory.AebCarToCar:
                case IsoMmeScenarioCategory.AebMotorcycle:
                case IsoMmeScenarioCategory.AebPedestrian:
                case IsoMmeScenarioCategory.AebBicyclist:
                case IsoMmeScenarioCategory.Assisted:
                    result.AddRange(AebExtraVutChannels);
                    break;
                case IsoMmeScenarioCategory.LaneSupport:
                    result.AddRange(AebExtraVutChannels);
                    result.AddRange(LssExtraVutChannels);
                    break;
                case IsoMmeScenarioCategory.Dooring:
                    result.AddRange(AebExtraVutChannels);
                    break;
            }
            return result;
        }

        public static IReadOnlyList<string> GetRequiredEventChannels(string scenarioCode)
        {
            // Goes through Get, so null, empty and unknown codes end in the empty array.
            var info = Get(scenarioCode);
            if (info == null) return Array.Empty<string>();
            // Assisted scenarios fall to default and need no event channels, the same as unknown
            // codes. The other branches return the shared static arrays, not copies.
            switch (info.Category)
            {
                case IsoMmeScenarioCategory.AebCarToCar:
                case IsoMmeScenarioCategory.AebMotorcycle:
                case IsoMmeScenarioCategory.AebPedestrian:
                case IsoMmeScenarioCategory.AebBicyclist:    return AebEventChannels;
                case IsoMmeScenarioCategory.LaneSupport:     return LssEventChannels;
                case IsoMmeScenarioCategory.Dooring:         return DooringEventChannels;
                default:                                     return Array.Empty<string>();
            }
        }

        public static IReadOnlyList<string> GetRequiredTargetChannels(string nameTob2)
        {
            var pref = GetTargetPrefix(nameTob2);
            // Unknown names and "NOVALUE" have no prefix and produce an empty list.
            if (string.IsNullOrEmpty(pref)) return Array.Empty<string>();
            // For example, "EPTc" gives prefix "20PEDC" and eight 16-character codes such as
            // "20PEDC000000VEXP". Unlike the VUT base set, this set has only the X acceleration
            // and adds the "00DI00DCYP" lateral path error.
            return new[]
            {
                pref + "000000DSXP",
                pref + "000000DSYP",
                pref + "000000VEXP",
                pref + "000000VEYP",
                pref + "000000ACXP",
                pref + "000000AVZP",
                pref + "000000ANZP",
                pref + "00DI00DCYP",
            };
        }
        /// <summary>
        /// Returns null or empty input as is, and any code that is neither in DescriptionByCode nor
        /// a target code starting with "20" comes back unchanged. The lane-support events
        /// "10TLCRFRLE00EV00" and "10TLCRFRRI00EV00" are not in the table, so they are returned
        /// raw.
        /// </summary>
        public static string GetChannelDescription(string isoMmeCode)
        {
            if (string.IsNullOrEmpty(isoMmeCode)) return isoMmeCode;

            // 1) Direct dictionary hit.
            if (DescriptionByCode.TryGetValue(isoMmeCode, out var desc)) return desc;

            // 2) Structural parse: object code [1:6], parameter [13:14], type [15].
            if (isoMmeCode.Length >= 16 && isoMmeCode.StartsWith("20"))
            {
                // The length check above keeps these substrings in range, and characters past
                // index 14 are ignored. Both GVT and RVT targets use 20VEHC, so that prefix always
                // reads "GVT"; unknown object codes fall back to their raw six characters.
                var vboCode = isoMmeCode.Substring(0, 6);
                var prefix = vboCode switch
                {
                    "20VEHC" => "GVT",
                    "20PEDA" => "Pedestrian (adult)",
                    "20PEDC" => "Pedestrian (child)",
                    "20CYCL" => "Bicyclist",
                    "20TWMB" => "Motorcycle",
                    _ => vboCode,
                };
                // Worked example: "20PEDA000000VEXP" gives param "VE" and type "X", so the result
                // is "Speed X Pedestrian (adult)". "20TWMB000000AVZP" drops the axis and gives
                // "Yaw velocity Motorcycle". An unmapped parameter such as "XX" is used raw as the
                // label.
                var param = isoMmeCode.Substring(12, 2);
                var type = isoMmeCode.Substring(14, 1);
                var label = param switch
                {
                    "VE" => "Speed",
                    "AC" => "Acceleration",
                    "AN" => "Yaw angle",
                    "AV" => "Yaw velocity",
                    "DS" => "Position",
                    "DC" => "Lateral path error",
                    _    => param,
                };
                // Yaw rates/angles are axis-less; others are axis-typed.
                return label switch
                {
                    "Yaw angle" or "Yaw velocity" => $"{label} {prefix}",
                    _                              => $"{label} {type} {prefix}",
                };
            }
            // Reached by codes shorter than 16 characters or not starting with "20".
            return isoMmeCode;
        }
    }
}
