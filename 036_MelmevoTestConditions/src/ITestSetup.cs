using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// A test setup that processes data one sample index at a time and reports its status flags.
    /// </summary>
    public interface ITestSetup
    {
        TestStatus Status { get; }

        /// <summary>
        /// Channels the logged data has to supply for this setup.
        /// </summary>
        ReadOnlyCollection<MelmevoChannelResult> RequiredChannels { get; }
        /// <summary>
        /// Processes the sample at index from an in-memory collection; gpsLatency lets the setup
        /// correct for GPS delay.
        /// </summary>
        void ProcessData(DataSource.VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index);
        /// <summary>
        /// Processes the record at index straight from a memory-mapped data file.
        /// </summary>
        void ProcessData(VbbFile Vbb, MemoryMappedViewAccessor accessor, System.Collections.Generic.List<(int Count, VbbFile.GroupRecord GpsGroup, System.Collections.Generic.List<(int Position, System.Collections.Generic.List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> data, int index, double sampleRateHz);

        string Id { get; set; }

        /// <summary>
        /// True if this test has been added to the supplementary list and will be included as Additional Driver Test, false otherwise.
        /// </summary>
        bool SupplementaryTest { get; set; }

        /// <summary>
        /// True if this test includes the Coastdown Extension and will be included in the validation region overlay.
        /// </summary>
        bool ValidationRegion { get; set; }
    }
}
