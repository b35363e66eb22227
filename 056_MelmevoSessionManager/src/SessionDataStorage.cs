/*
 * Holds one session's recorded data: samples keyed by a double time value, each with a list of
 * doubles, plus registries for four channel kinds and the per-session bookkeeping used while
 * samples are added. The constructor stores the key, log rate, online flag and duplicate-name
 * list, then derives the sample period from the log rate. A shared lock object is exposed for code
 * that touches the sample collection.
 */
using Melmevo.DataSource;
using System;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    public class SessionDataStorage
    {
        #region Internal Properties
        internal string Key { get; private set; }

        internal Dictionary<int, ChannelStorageInformation> ChannelList { get; set; } = new Dictionary<int, ChannelStorageInformation>();

        /// <summary>
        /// Each channel kind is kept as a lookup from channel to an int key beside an ordered list,
        /// and nothing here keeps the two in step.
        /// </summary>
        internal Dictionary<VBoxChannel, int> StandardChannelKeys { get; set; } = new Dictionary<VBoxChannel, int>();
        internal List<VBoxChannel> StandardChannelList { get; set; } = new List<VBoxChannel>();

        internal Dictionary<VBoxChannel2, int> StandardChannel2Keys { get; set; } = new Dictionary<VBoxChannel2, int>();
        internal List<VBoxChannel2> StandardChannel2List { get; set; } = new List<VBoxChannel2>();

        internal Dictionary<string, int> CanChannelKeys { get; set; } = new Dictionary<string, int>();
        internal List<string> CanChannelList { get; set; } = new List<string>();
        internal List<string> CanChannelUnits { get; set; } = new List<string>();

        internal Dictionary<string, int> CalcChannelKeys { get; set; } = new Dictionary<string, int>();
        internal List<string> CalcChannelList { get; set; } = new List<string>();

        /// <summary>
        /// Times are dictionary keys, so lookups need exact double equality, and each time holds at
        /// most one sample list.
        /// </summary>
        internal Dictionary<double, List<double>> Samples { get; set; } = new Dictionary<double, List<double>>();
        /// <summary>
        /// Live view of the sample keys, not a copy, so it changes as samples are added.
        /// </summary>
        internal Dictionary<double, List<double>>.KeyCollection UtcTimeCollection => this.Samples.Keys;

        internal List<double> UtcTimesUnfitForTest { get; set; } = new List<double>();
        internal List<string> DuplicateChannelNames { get; set; }

        internal int NoOfMidnightCrosses { get; set; } = 0;

        internal double LogRate { get; set; }
        /// <summary>
        /// Starting at double.MinValue lets any first real time compare as later.
        /// </summary>
        internal double PrevTime { get; set; } = double.MinValue;
        internal int Count => this.Samples.Count;

        #region Sample Adding Logistics
        internal int LastAddedKey { get; set; } = 0;

        /// <summary>
        /// NaN until set; every comparison against NaN is false.
        /// </summary>
        internal double FirstTime { get; set; } = double.NaN;

        internal double LastTime { get; set; } = double.NaN;
        internal bool IsOnline { get; set; }

        /// <summary>
        /// Stays 0 when the log rate is 0.
        /// </summary>
        internal double TimePeriodWith3decimalPlacePrecision { get; set; } = new double();
        internal object SampleCollectionLocker { get; } = new object();
        #endregion

        #endregion Internal Properties

        #region SessionDataStorage Constructor
        public SessionDataStorage(string key, double logRate, bool isOnline, List<string> duplicateChannelNames)
        {
            // The list is stored as given, not copied, and may be null.
            this.DuplicateChannelNames = duplicateChannelNames;
            this.IsOnline = isOnline;
            this.Key = key;
            this.LogRate = logRate;
            // Skipping a zero rate avoids 1/0, which would give infinity. For example, a rate of 3
            // gives Math.Round(0.3333…, 3) = 0.333.
            if (LogRate != 0)
            {
                this.TimePeriodWith3decimalPlacePrecision = Math.Round((1 / LogRate), 3);
            }
            this.Samples = new Dictionary<double, List<double>>();

            this.StandardChannelKeys = new Dictionary<VBoxChannel, int>();
            this.StandardChannel2Keys = new Dictionary<VBoxChannel2, int>();
            this.CanChannelKeys = new Dictionary<string, int>();
            this.CalcChannelKeys = new Dictionary<string, int>();
            this.ChannelList = new Dictionary<int, ChannelStorageInformation>();

            this.StandardChannelList = new List<VBoxChannel>();
            this.StandardChannel2List = new List<VBoxChannel2>();
            this.CalcChannelList = new List<string>();
            this.CanChannelList = new List<string>();
            this.CanChannelUnits = new List<string>();
        }
        #endregion
    }
}
