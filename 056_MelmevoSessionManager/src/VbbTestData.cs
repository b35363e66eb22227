/*
 * Pairs one VBB test sample with a list of ChannelsRecord objects. The sample is a tuple of run
 * id, GPS group record and per-channel-group record lists, and both values come in through the
 * internal constructor and are stored as given.
 */
using System.Collections.Generic;
using Melmevo.FileRoutines;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// VbbTestData
    /// </summary>
    public class VbbTestData
    {
        internal VbbTestData((int RunId, MelmevoDataFile.VbbFile.GroupRecord GpsGroup, List<(int ChannelGroupId, List<MelmevoDataFile.VbbFile.GroupRecord> Records)> ChannelGroups) vbbTestSample, List<ChannelsRecord> recordsInTestSample)
        {
            this.VbbTestSample = vbbTestSample;
            // The list reference is stored without copying, so later changes made by the caller
            // show here.
            this.RecordsInTestSample = recordsInTestSample;
        }

        /// <summary>
        /// VbbTestSample
        /// </summary>
        public (int RunId, MelmevoDataFile.VbbFile.GroupRecord GpsGroup, List<(int ChannelGroupId, List<MelmevoDataFile.VbbFile.GroupRecord> Records)> ChannelGroups) VbbTestSample { get; private set; }

        /// <summary>
        /// RecordsInTestSample
        /// </summary>
        public List<ChannelsRecord> RecordsInTestSample { get; }
    }
}
