/*
 * Holds a file's name, a MemoryStream preallocated to its size, two byte counters and a
 * SerialMessageStatus.
 */
using System.IO;

namespace Melmevo.Comms.Serial
{
    internal class VideoVBoxFile 
    {
        private string name = string.Empty;
        private uint size;
        private MemoryStream stream;
        private double totalSize;
        private double bytesTransferred;
        private SerialMessageStatus status;

        public string Name 
        {
            get { return name; }
            set { name = value; }
        }

        public uint Size 
        {
            get { return size; }
            set { size = value; }
        }

        public MemoryStream Stream 
        {
            get { return stream; }
            set { stream = value; }
        }

        public double BytesTransferred 
        {
            get { return bytesTransferred; }
            set { bytesTransferred = value; }
        }

        public double TotalSize 
        {
            get { return totalSize; }
            set { totalSize = value; }
        }

        public SerialMessageStatus Status 
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Size must fit in an int, because the cast turns sizes above int.MaxValue negative and
        /// MemoryStream rejects a negative capacity. TotalSize copies Size as a double,
        /// BytesTransferred starts at 0 and the status starts at Ok.
        /// </summary>
        public VideoVBoxFile(uint size)
        {
            Size = size;
            Stream = new MemoryStream((int)Size);
            TotalSize = Size;
            BytesTransferred = 0;
            Status = SerialMessageStatus.Ok;
        }
    }
}
