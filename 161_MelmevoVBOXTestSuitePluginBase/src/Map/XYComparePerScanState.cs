/*
 * Bundles the mutable state that one XY-compare scan accumulates: record buffers, the previous
 * reference position and heading, counters, lists of fresh points with their times and lags, and
 * the resolved time-of-day channels.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    internal class XYComparePerScanState
    {
        public List<GNSSGroupChannelsRecord> RecentRecords { get; } = new();
        public List<ChannelsRecord> HeldRecords { get; } = new();
        public double? PrevRefLat { get; set; }
        public double? PrevRefLon { get; set; }
        public double? PrevFreshD { get; set; }
        public double? LastGoodHeading { get; set; }
        public int RecordCount { get; set; }
        public int FreshCount { get; set; }

        public List<LatLongAndXY> FreshPoints { get; } = new();

        public List<double> FreshUtcTimes { get; } = new();

        public List<double> FreshLagSeconds { get; } = new();

        public MelmevoChannel? GnssTodChannel { get; set; }
        public MelmevoChannel? ImuTodChannel { get; set; }

        public bool DynamicLagChannelsResolved { get; set; }

        public int? LastDynamicLagRows { get; set; }

        /// <summary>
        /// Returns every member to its initial value, including the cached channels, the
        /// DynamicLagChannelsResolved flag and LastDynamicLagRows, so a reused instance starts out
        /// like a new one.
        /// </summary>
        public void Reset()
        {
            RecentRecords.Clear();
            HeldRecords.Clear();
            PrevRefLat = null;
            PrevRefLon = null;
            PrevFreshD = null;
            LastGoodHeading = null;
            RecordCount = 0;
            FreshCount = 0;
            FreshPoints.Clear();
            FreshUtcTimes.Clear();
            FreshLagSeconds.Clear();
            GnssTodChannel = null;
            ImuTodChannel = null;
            DynamicLagChannelsResolved = false;
            LastDynamicLagRows = null;
        }
    }
}
