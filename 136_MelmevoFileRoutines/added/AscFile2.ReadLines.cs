using System.Collections.Generic;
using System.Text;

namespace Melmevo.FileRoutines
{
    public partial class AscFile2
    {
        /// <summary>
        /// Reads each line at its position and length from the mapped file, in the order given,
        /// stopping early when the load is cancelled.
        /// </summary>
        private List<(string Id, double Time, string Line)> ReadLines(IEnumerable<(string Id, long Position, int Length, double Time)> data, long count)
        {
            var lines = new List<(string Id, double Time, string Line)>((int)count);
            var buffer = new byte[1024];
            foreach (var (id, position, length, time) in data)
            {
                if (CancelLoadRequested)
                {
                    break;
                }
                if (buffer.Length < length)
                {
                    buffer = new byte[length];
                }
                memoryMappedViewAccessor.ReadArray(position, buffer, 0, length);
                lines.Add((id, time, Encoding.ASCII.GetString(buffer, 0, length)));
            }
            return lines;
        }
    }
}
