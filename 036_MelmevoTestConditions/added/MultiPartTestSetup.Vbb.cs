using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions
{
    public abstract partial class MultiPartTestSetup
    {
        /// <summary>The record at index of a VBB file, passed to the parts as ProcessData's sample form passes a sample.</summary>
        public void ProcessData(VbbFile Vbb, MemoryMappedViewAccessor accessor, List<(int Count, VbbFile.GroupRecord GpsGroup, List<(int Position, List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> data, int index, double sampleRateHz)
            => ProcessData(index, (part, at) => part.ProcessData(Vbb, accessor, data, at, sampleRateHz));
    }
}
