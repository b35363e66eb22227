using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>
    {
        /// <summary>The buffer and the index of the record that the test setups are processing now; null between records.</summary>
        private (List<GNSSGroupChannelsRecord> Samples, int Index)? processingSamples;

        /// <summary>
        /// The record offset places from the one that the test setups are processing now (0 for that
        /// one, -1 for the one before); null when none is being processed or the buffer has no record there.
        /// </summary>
        internal GNSSGroupChannelsRecord GetProcessingRecord(int offset)
        {
            if (processingSamples == null)
            {
                return null;
            }
            var (samples, index) = processingSamples.Value;
            int at = index + offset;
            return at >= 0 && at < samples.Count ? samples[at] : null;
        }
    }
}
