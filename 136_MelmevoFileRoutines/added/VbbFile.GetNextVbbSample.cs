using System.IO.MemoryMappedFiles;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// Moves the GPS group on to its next record (the first after <see cref="Reset"/>) and reads it:
        /// the record's index entry (file offset, time) and the GPS record; null past the last one.
        /// </summary>
        public ((long, uint) Index, GroupRecord Record)? GetNextVbbSample(MemoryMappedViewAccessor accessor)
        {
            if (GpsGroup == null || !GpsGroup.MoveNext())
            {
                return null;
            }

            var index = GpsGroup.Current;
            return (index, GpsGroup.GetGroupRecord(index, accessor, GpsGroup.CurrentPosition));
        }
    }
}
