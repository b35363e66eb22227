using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// One moment of logged channel values, keyed by channel key. It is backed either by a vbb
    /// record position, by a live sample, or by a plain dictionary from a non-vbb source.
    /// </summary>
    public partial class ChannelsRecord
    {
        private int groupid;

        // Determine if session has no channels marked
        public bool HasData { get; set; } = true;

        // Sometimes GNSS groups will contain data, but won't be  singularly born to the GNSS group
        // e.g naughty test drivers having .vbd saved to the Imu groups
        public bool MixedGroupRecord { get; set; } = false;

        public bool DashboardOnlyData { get; internal set; } = false;

        /// <summary>
        /// Dictionary-backed record. Any source that is not non-vbb is marked as mixed-group.
        /// </summary>
        internal ChannelsRecord(Dictionary<string, double> data, bool nonvbb)
        {
            ChannelValues = data;
            MixedGroupRecord = !nonvbb;
            isNonVbb = nonvbb;
        }

        public ChannelsRecord(int channelGroupId)
        {
            ChannelValues = new Dictionary<string, double>();
            groupid = channelGroupId;
        }

        /// <summary>
        /// Live-sample record. ChannelValues stays empty and channel counts come from the sample
        /// instead.
        /// </summary>
        internal ChannelsRecord(Sample sample)
        {
            ChannelValues = new Dictionary<string, double>();
            Sample = sample;
            if (sample is VbbOnlineSample) { MixedGroupRecord = true; }
        }

        /// <summary>
        /// Builds a record from a group position pointer, a target time, the channel infos and the
        /// values at matching indexes. Item3 and Item4 must be the same length.
        /// </summary>
        internal ChannelsRecord((ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>) val, VbbSession session)
        {

            if (val.Item1 != null)
            {
                groupid = val.Item1.GroupId;

                var isNextRecord = true;
                // A position of -1 means the pointer has not started yet, so it is rewound and
                // stepped onto the first record before seeking.
                if (val.Item1.CurrentPosition == -1)
                {
                    val.Item1.Reset(); // set it to beginning of the record group
                    isNextRecord = val.Item1.MoveNext();
                }

                // Records before the session's valid offset for this group are never chosen. The
                // backward walk stops there and the forward walk steps past them.
                var firstRecordIndex = 0;
                if (session.ValidRecordGroupOffset != null && session.ValidRecordGroupOffset.ContainsKey(groupid))
                {
                    firstRecordIndex = session.ValidRecordGroupOffset[groupid];
                }

                var isPreviousRecord = true;
                // Step back while the record is later than the target, then step forward while it
                // is earlier. This leaves the first record at or after the target time, or the
                // last one if the target is past the end.
                while (isPreviousRecord && val.Item1.GetTimeIncludingDay(session) > val.Item2 && val.Item1.CurrentPosition > firstRecordIndex)
                {
                    isPreviousRecord = val.Item1.MovePrevious();
                }

                while (isNextRecord && (val.Item1.GetTimeIncludingDay(session) < val.Item2 || val.Item1.CurrentPosition < firstRecordIndex))
                {
                    isNextRecord = val.Item1.MoveNext();
                }

                // set the record position of the vbb
                VbbRecordPosition = val.Item1.CurrentPosition + val.Item1.ErroneousDataStartIndex;
            }

            ChannelValues = new Dictionary<string, double>();
            // The stored UTC value is the target time shifted by the session offset. For example,
            // 100.0 plus an offset of 3600 is stored as 3700.0.
            ChannelValues.Add(VBoxChannel.Time.GetVbbChannelKey(), val.Item2 + session.UtcTimeOffsetInSeconds);
            for (int i = 0; i < val.Item3.Count; i++)
            {
                SessionChannelInfo info = val.Item3[i];
                // The vbb "time" channel is skipped because UTC time was already added above.
                if (info.VbbChannelDefinition?.Key == "time")
                {
                    continue;
                }
                // The first value wins when channel keys repeat.
                if (!ChannelValues.ContainsKey(info.ChannelKey))
                {
                    ChannelValues.Add(info.ChannelKey, val.Item4[i]);
                }

                // add it if it the title FIlterStatus or KalmanFileter
                if (SessionChannelInfoExtension.IsKalmanFilterStatusChannel(info))
                {
                    // A Kalman filter status value is also stored under the shared status name, so
                    // readers find it whatever key the file used.
                    if (!ChannelValues.ContainsKey(ChannelNames.KalmanFilterStatusChannelName))
                    {
                        ChannelValues.Add(ChannelNames.KalmanFilterStatusChannelName, val.Item4[i]);
                    }
                }
            }
        }

        /// <summary>
        /// True only for records that have no sample and are not flagged non-vbb.
        /// </summary>
        internal bool IsVbb => Sample == null && !isNonVbb;

        internal int VbbRecordPosition { get; private set; }

        internal Sample Sample { get; private set; }

        internal Dictionary<string, double> ChannelValues { get; private set; }

        public int GroupId
        {
            get
            {
                // A group id of 0 means none was set, and the GPS group is reported in its place.
                return groupid != 0 ? groupid : MelmevoDataFile.VbbFile.GpsGroupIdentifier;
            }
            internal set
            {
                groupid = value;
            }
        }


        public int ChannelsCount
        {
            get
            {
                if (Sample != null)
                {
                    // Only the first non-null channel list is counted, in this order: standard,
                    // then calculated, then CAN.
                    return Sample.StandardChannels?.Channels?.Count ?? Sample.CalculatedChannels?.Channels?.Count ?? Sample.CanChannels?.Channels?.Count ?? 0;
                }
                return ChannelValues?.Count ?? 0;
            }
        }

        // since Vbb files and Online Vbox records exists in the session, it is convienient to enable features depending of whether
        // there are group values. This is used e.g by the player to fade a few radion buttons under VDA selection
        // to let the user knows if there is no GNSS data in the vbb, but CAN data exists, but options exists
        // to select to set as group based data.
        public bool GroupNotApplicable => (Sample != null || isNonVbb) && !this.MixedGroupRecord;


        internal bool isNonVbb;
    }
}
