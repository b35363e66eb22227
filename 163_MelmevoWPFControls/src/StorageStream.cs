namespace Melmevo.WPF.Controls
{
    using System;
    using System.IO;
    using Microsoft.VisualStudio.OLE.Interop;

    /// <summary>
    /// This is a wrapper class for contacting with nested streams inside storage object.
    /// </summary>
    internal class StorageStream : Stream
    {
        /// <summary>
        /// Private field that holds the stream object instance for this wrapper class.
        /// </summary>
        private IStream stream;

        /// <summary>
        /// Private field that holds the total size of the stream.
        /// </summary>
        private long size;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageStream"/> class.
        /// </summary>
        /// <param name="stream">Storage stream object.</param>
        public StorageStream(IStream stream)
        {
            // With a null stream the wrapper stays empty: Length is 0, Read returns 0 and Position
            // is 0.
            if (stream == null)
            {
                return;
            }

            this.stream = stream;

            STATSTG[] statStream = new STATSTG[1];
            // STATFLAG_NONAME asks Stat not to return the stream name, so no name string is
            // allocated.
            stream.Stat(statStream, (uint)_STATFLAG.STATFLAG_NONAME);
            // The size is read once, at construction. Length keeps reporting this value even if
            // the underlying stream changes.
            size = Convert.ToInt32(statStream[0].cbSize.QuadPart);
        }

        /// <summary>
        /// Gets or sets the position within the current stream.
        /// </summary>
        /// <value>The zero-based byte offset into the Stream.</value>
        /// <returns>Returns <see cref="T:System.Int64"/>.  The zero-based byte offset into the Stream.</returns>
        public override long Position
        {
            // A zero-length seek from the current position returns the position without moving it.
            get
            {
                // Seek to the current position relative to the start of the Stream to find the position.
                ULARGE_INTEGER[] uliPos = new ULARGE_INTEGER[1];
                uliPos[0] = new ULARGE_INTEGER();

                LARGE_INTEGER li;
                li = new LARGE_INTEGER();
                li.QuadPart = 0;

                if (this.stream != null)
                {
                    this.stream.Seek(li, (uint)_STREAM_SEEK.STREAM_SEEK_CUR, uliPos);
                }

                // Convert the returned position, which comes as a single-element array, to a long.
                return Convert.ToInt64(uliPos[0].QuadPart);
            }

            set
            {
                LARGE_INTEGER uliPos;
                uliPos = new LARGE_INTEGER();
                uliPos.QuadPart = value;

                if (this.stream != null)
                {
                    // The setter seeks even though CanSeek reports false.
                    this.stream.Seek(uliPos, (uint)_STREAM_SEEK.STREAM_SEEK_SET, null);
                }
            }
        }

        /// <summary>
        /// Reads up to count bytes into a temporary array and copies all count bytes of it to
        /// buffer at offset. The return value is the real byte count, and zero tells StreamReader
        /// that the end has been reached.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.stream == null)
            {
                return 0;
            }

            // A negative count throws here, before anything is read.
            uint bytesToRead = Convert.ToUInt32(count);
            uint bytesRead = 0;
            byte[] bytesArray = new byte[count];
            this.stream.Read(bytesArray, bytesToRead, out bytesRead);
            bytesArray.CopyTo(buffer, offset);

            return Convert.ToInt32(bytesRead);
        }

        /// <summary>
        /// Gets a value indicating whether gets whether the stream is readable.
        /// </summary>
        /// <value><c>true</c> if this instance can read; otherwise, <c>false</c>.</value>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether gets whether the stream is seekable.
        /// </summary>
        /// <value><c>true</c> if this instance can seek; otherwise, <c>false</c>.</value>
        public override bool CanSeek
        {
            get
            {
                // Reporting false stops StreamReader from trying to seek.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether gets whether the stream is writeable.
        /// </summary>
        /// <value><c>true</c> if this instance can write; otherwise, <c>false</c>.</value>
        public override bool CanWrite
        {
            get
            {
                // The wrapper is read-only. The write members below always throw.
                return false;
            }
        }

        /// <summary>
        /// Gets the length of the stream in bytes.
        /// </summary>
        /// <value> A long value representing the length of the stream in bytes.</value>
        public override long Length
        {
            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Writes a block of bytes to the current stream using data read from buffer.
        /// </summary>
        /// <param name="buffer"> The buffer to write data from.</param>
        /// <param name="offset">The byte offset in buffer at which to begin writing from.</param>
        /// <param name="count">The maximum number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The stream is opened read-only, so writes are refused.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method sets the length of the current stream.
        /// </summary>
        /// <param name="value">An <see cref="long"/> value containing the desired length of the stream.</param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method is used to set the current position of this stream to the given value.
        /// </summary>
        /// <param name="offset">An <see cref="long"/> value containing the point to which the position should be moved.</param>
        /// <param name="origin"> A value of type <see cref="SeekOrigin"/> indicating what the seek method should use as the origin of the move.</param>
        /// <returns>An <see cref="long"/> value.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Updates the underlying data source or repository with the current state of the buffer, then clears the buffer.
        /// </summary>
        public override void Flush()
        {
            // There is nothing buffered to flush. This throws as well, so callers must not call
            // Flush on this stream.
            throw new NotSupportedException();
        }
    }
}
