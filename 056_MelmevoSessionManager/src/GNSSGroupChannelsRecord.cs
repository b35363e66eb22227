using Melmevo.FileRoutines;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Record of the GNSS group. It carries the records of the other groups taken at the same
    /// moment.
    /// </summary>
    public class GNSSGroupChannelsRecord : ChannelsRecord
    {
        /// <summary>
        ///  fitForTest is set to false when VBO has data but file lacks in channel definition config, to distinguish VBO files for
        ///  VbBox Operational housekeeping data and tests.
        /// </summary>
        private bool fitForTest;

        /// <summary>
        /// Uses the GPS group id explicitly rather than relying on the 0 fallback.
        /// </summary>
        internal GNSSGroupChannelsRecord() : base(MelmevoDataFile.VbbFile.GpsGroupIdentifier) { }

        internal GNSSGroupChannelsRecord(Dictionary<string, double> data, bool nonvbb) : base(data, nonvbb) { }

        public GNSSGroupChannelsRecord(Sample sample) : base(sample) { }

        internal GNSSGroupChannelsRecord((ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>) val, VbbSession session) : base(val, session) { }

        public List<ChannelsRecord> OtherGroupRecords { get; internal set; }

        public VbbTestData VbbTestProcessingData { get; internal set; }

        /// <summary>
        /// A record that holds dashboard-only data is never fit for test, whatever was set.
        /// </summary>
        public bool FitForTest { get => fitForTest && !DashboardOnlyData; set => fitForTest = value; }
    }

}
