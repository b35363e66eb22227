/*
 * Holds one report row: a timestamp, four nullable cycle figures and up to ten named tyre values.
 * The tyre values are exposed as fixed numbered properties, so a report template can bind to slots
 * 1 to 10 without handling lists. Each numbered property indexes into two internal lists that
 * whoever builds the row must set. The HasN flags and names come from the names list, while the
 * values come from the values list, and each is checked separately.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    public class TxPhMovingAverageReportData : ReportDataBase
    {
        public TxPhMovingAverageReportData(ReportHeaderBase header) : base(header)
        {
        }

        public DateTime Datetime { get; set; }

        /// <summary>
        /// The four cycle figures are nullable so that a row can carry no value for any of them.
        /// </summary>
        public double? CycleTxPHFront { get; set; }

        public double? MachilinCycleTxPHFront { get; set; }

        public double? MACycleTxPHFront { get; set; }

        public double? MachilinMACycleTxPHFront { get; set; }

        /// <summary>
        /// The two lists run in parallel: value i belongs to name i. Set the values list before
        /// reading any BridgeStoreTyreValN, because those getters read Count without a null test.
        /// </summary>
        internal List<double?> BridgeStoneTyreVals { get; set; }
        internal List<string> BridgeStoneTyreNames { get; set; }

        /// <summary>
        /// True when the names list holds at least one entry. A null list gives false rather than
        /// throwing.
        /// </summary>
        public bool HasBridgeStoreTyre1 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 1;

        /// <summary>
        /// Name getters go through the Has flag, so a missing slot reads as an empty string.
        /// </summary>
        public string BridgeStoreTyreName1 => HasBridgeStoreTyre1 ? BridgeStoneTyreNames[0] : string.Empty;
        /// <summary>
        /// Value getters check the values list's own count, not the names list. With three names
        /// and two values, Name3 is set while Val3 is null, and a value without a name is still
        /// returned.
        /// </summary>
        public double? BridgeStoreTyreVal1 => BridgeStoneTyreVals.Count >= 1 ? BridgeStoneTyreVals[0] : new double?();

        public bool HasBridgeStoreTyre2 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 2;

        public string BridgeStoreTyreName2 => HasBridgeStoreTyre2 ? BridgeStoneTyreNames[1] : string.Empty;
        public double? BridgeStoreTyreVal2 => BridgeStoneTyreVals.Count >= 2 ? BridgeStoneTyreVals[1] : new double?();

        public bool HasBridgeStoreTyre3 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 3;

        public string BridgeStoreTyreName3 => HasBridgeStoreTyre3 ? BridgeStoneTyreNames[2] : string.Empty;
        public double? BridgeStoreTyreVal3 => BridgeStoneTyreVals.Count >= 3 ? BridgeStoneTyreVals[2] : new double?();

        public bool HasBridgeStoreTyre4 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 4;
        public string BridgeStoreTyreName4 => HasBridgeStoreTyre4 ? BridgeStoneTyreNames[3] : string.Empty;
        public double? BridgeStoreTyreVal4 => BridgeStoneTyreVals.Count >= 4 ? BridgeStoneTyreVals[3] : new double?();

        public bool HasBridgeStoreTyre5 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 5;
        public string BridgeStoreTyreName5 => HasBridgeStoreTyre5 ? BridgeStoneTyreNames[4] : string.Empty;
        public double? BridgeStoreTyreVal5 => BridgeStoneTyreVals.Count >= 5 ? BridgeStoneTyreVals[4] : new double?();

        public bool HasBridgeStoreTyre6 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 6;

        public string BridgeStoreTyreName6 => HasBridgeStoreTyre6 ? BridgeStoneTyreNames[5] : string.Empty;
        public double? BridgeStoreTyreVal6 => BridgeStoneTyreVals.Count >= 6 ? BridgeStoneTyreVals[5] : new double?();

        public bool HasBridgeStoreTyre7 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 7;
        public string BridgeStoreTyreName7 => HasBridgeStoreTyre7 ? BridgeStoneTyreNames[6] : string.Empty;
        public double? BridgeStoreTyreVal7 => BridgeStoneTyreVals.Count >= 7 ? BridgeStoneTyreVals[6] : new double?();

        public bool HasBridgeStoreTyre8 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 8;

        public string BridgeStoreTyreName8 => HasBridgeStoreTyre8 ? BridgeStoneTyreNames[7] : string.Empty;
        public double? BridgeStoreTyreVal8 => BridgeStoneTyreVals.Count >= 8 ? BridgeStoneTyreVals[7] : new double?();

        public bool HasBridgeStoreTyre9 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 9;

        public string BridgeStoreTyreName9 => HasBridgeStoreTyre9 ? BridgeStoneTyreNames[8] : string.Empty;
        public double? BridgeStoreTyreVal9 => BridgeStoneTyreVals.Count >= 9 ? BridgeStoneTyreVals[8] : new double?();

        public bool HasBridgeStoreTyre10 => BridgeStoneTyreNames != null && BridgeStoneTyreNames.Count >= 10;

        public string BridgeStoreTyreName10 => HasBridgeStoreTyre10 ? BridgeStoneTyreNames[9] : string.Empty;
        /// <summary>
        /// Slot 10 is the last one; entries past index 9 in either list are never exposed.
        /// </summary>
        public double? BridgeStoreTyreVal10 => BridgeStoneTyreVals.Count >= 10 ? BridgeStoneTyreVals[9] : new double?();

    }
}
