using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// <see cref="ITestSetup"/>'s sample step, for callers that do not ask whether earlier samples were updated.
    /// </summary>
    public partial class MovingAverageTxPH
    {
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            ProcessData(vboxType, gpsLatency, data, sampleRateHz, index, out _);
        }

        /// <summary>The cycles are found on samples only: a VBB file's records are not taken.</summary>
        public void ProcessData(VbbFile Vbb, MemoryMappedViewAccessor accessor, List<(int Count, VbbFile.GroupRecord GpsGroup, List<(int Position, List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> data, int index, double sampleRateHz)
        {
            throw new NotSupportedException("MovingAverageTxPH processes samples, not VBB records.");
        }
    }

    /// <inheritdoc cref="MovingAverageTxPH"/>
    public partial class TxPHGetCycles
    {
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            ProcessData(vboxType, gpsLatency, data, sampleRateHz, index, out _);
        }

        /// <summary>The cycles are found on samples only: a VBB file's records are not taken.</summary>
        public void ProcessData(VbbFile Vbb, MemoryMappedViewAccessor accessor, List<(int Count, VbbFile.GroupRecord GpsGroup, List<(int Position, List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> data, int index, double sampleRateHz)
        {
            throw new NotSupportedException("TxPHGetCycles processes samples, not VBB records.");
        }
    }
}
