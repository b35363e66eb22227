/*
 * Wraps one recording file as a scenario that is either read back as 16-bit little-endian samples
 * or written through a queue of asynchronous writes. One stream field serves both directions:
 * InputStream opens it for reading, and OutputStream or OpenWriteStream open it for writing,
 * whichever is asked first. It stays in that mode until Close disposes it. Positions are in bytes
 * and are converted to seconds through BytesPerSecond, while streamposition keeps a byte position
 * across a Close so the next InputStream reopens there. WriteBytes and the WriteNextPacket
 * callback share the queue, busy flag and stored error under a lock on the queue.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using System.Collections.Generic;
namespace Melmevo.LabSat.Implementation
{
    internal class Scenario : IScenario
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected const int ReadTimeout = 1000;
        /// <summary>
        /// Bytes of file data per second of recording; every conversion between seconds and bytes
        /// multiplies or divides by it.
        /// </summary>
        protected const int SingleBitBytesPerSecond = 2046000;
        /// <summary>
        /// Read from application settings when the type is initialised; a missing key gives 0, and
        /// a non-numeric value makes int.Parse throw, which surfaces as a type initialisation
        /// error.
        /// </summary>
        protected static int _writeQueueInitialCapacity =
        int.Parse(ConfigurationManager.AppSettings["WriteQueueInitialCapacity"] ?? "0");
        /// <summary>
        /// Used only as the starting capacity of _readBuffer.
        /// </summary>
        protected static int _readQueueMaximumCapacity =
        int.Parse(ConfigurationManager.AppSettings["ReadQueueMaximumCapacity"] ?? "0");
        /// <summary>
        /// True while a BeginWrite is outstanding; WriteBytes sets it, and only WriteNextPacket
        /// clears it, when the queue is empty or a write failed.
        /// </summary>
        protected bool _alreadyWriting;
        protected BinaryReader _binaryReader;
        protected BinaryWriter _binaryWriter;
        protected FileInfo _fileInfo;
        /// <summary>
        /// Length of the file at construction plus every byte queued since, so Size and Length
        /// include data not yet on disk.
        /// </summary>
        protected long _fileLength;
        protected ILabSat _labSat;
        protected AsyncCallback _packetReadCallback;
        protected AsyncCallback _packetWrittenCallback;
        protected Stream _stream;
        protected Queue<short[]> _readBuffer = new Queue<short[]>(_readQueueMaximumCapacity);

        protected AutoResetEvent _synchronousReadSignal = new AutoResetEvent(false);
        protected AutoResetEvent _readInProgress = new AutoResetEvent(false);

        /// <summary>
        /// Guards lazy opening of _stream in InputStream and OutputStream and its disposal in
        /// Close.
        /// </summary>
        protected object _streamLock = new object();
        protected Queue<byte[]> _writeBuffer = new Queue<byte[]>(_writeQueueInitialCapacity);
        /// <summary>
        /// Byte position remembered while _stream is null; InputStream seeks to it when it reopens
        /// the file.
        /// </summary>
        private long streamposition;
        /// <summary>
        /// The error of a queued write that failed, reported by the next WriteBytes.
        /// </summary>
        private Exception _writeError;
        /// <summary>
        /// The handle pinning the shorts last returned by pointer.
        /// </summary>
        private GCHandle _pinnedShorts;

        public Scenario(ILabSat labSat, string filename)
        {
            _labSat = labSat;
            Path = filename;
            // An empty filename leaves _fileInfo null, after which InputStream and OutputStream
            // return null.
            _fileInfo = string.IsNullOrEmpty(filename) ? null : new FileInfo(filename);
            if (_fileInfo != null && _fileInfo.Exists)
            {
                _fileLength = _fileInfo.Length;
            }

            // One delegate is reused for every BeginWrite.
            _packetWrittenCallback = WriteNextPacket;
        }
        public virtual void OpenWriteStream()
        {
            // Requires a filename; FileInfo.OpenWrite opens or creates the file without truncating
            // it, and an already open stream is kept whatever its mode.
            if (_stream == null)
            {
                _stream = _fileInfo.OpenWrite();
            }
        }
        #region IScenario Members
        protected BinaryReader Reader
        {
            get
            {
                return _binaryReader ?? (_binaryReader = new BinaryReader(InputStream));
            }
        }
        public virtual Stream OutputStream
        {
            get
            {
                lock (_streamLock)
                {
                    // Returns any open stream, even a read stream, and opens one for writing only
                    // when none is open and a file is set.
                    return _stream != null || _fileInfo == null ? _stream : (_stream = _fileInfo.OpenWrite());
                }
            }
        }
        protected BinaryWriter Writer
        {
            get
            {
                return _binaryWriter ?? (_binaryWriter = new BinaryWriter(OutputStream));
            }
        }
        internal virtual int BytesPerSecond
        {
            get
            {
                return SingleBitBytesPerSecond;
            }
        }
        public void Refresh()
        {
            if (_fileInfo != null)
            {
                _fileInfo.Refresh();
            }
        }
        public string Path { get; protected set; }
        public string Name
        {
            get
            {
                if (_fileInfo == null)
                {
                    return string.Empty;
                }

                return _fileInfo.Name;
            }
        }
        public virtual int Version
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Clamps the request to the recording: with Length 10, a value of 15 becomes 9 and
        /// CurrentBytes becomes 9 × 2046000 = 18414000, while a value equal to Length is left as
        /// is.
        /// </summary>
        public void StartFrom(long seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            if (seconds > Length)
            {
                seconds = Length - 1;
            }

            // Reading InputStream here opens a read stream if none is open; a write stream is not
            // readable, so the call does nothing while writing.
            if (InputStream != null && InputStream.CanRead)
            {
                CurrentBytes = seconds * BytesPerSecond;
                // Close leaves the position just stored in streamposition alone, so the next
                // InputStream reopens at the requested second.
                Close();
            }
        }
        public virtual void ResetStream()
        {
            // Moves the open stream only; streamposition is untouched, so a later reopen still
            // uses the remembered position.
            if (_stream != null)
            {
                _stream.Seek(0, SeekOrigin.Begin);
            }
        }
        #region Reading

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            // The count returned by Read is not checked, so after a short read the rest of the
            // array stays zero.
            InputStream.Read(bytes, 0, count);

            return bytes;
        }
        public virtual IntPtr ReadShorts(int count, out int readCount)
        {
            var shorts = ReadShorts(count);
            // This is fewer than count near the end of the file, and zero when nothing is
            // readable.
            readCount = shorts.Length;

            // The array stays pinned until the next call, so the returned pointer remains valid
            // until then.
            if (_pinnedShorts.IsAllocated)
            {
                _pinnedShorts.Free();
            }
            _pinnedShorts = GCHandle.Alloc(shorts, GCHandleType.Pinned);
            return _pinnedShorts.AddrOfPinnedObject();
        }
        public virtual short[] ReadShorts(int count)
        {
            return ReadShortsSynchronously(count);
        }
        private short[] ReadShortsSynchronously(int count)
        {
            if (InputStream == null || !InputStream.CanRead)
            {
                return new short[0];
            }

            // Remaining data is measured against _fileLength, so reading stops at the length known
            // to this object rather than at the stream's end.
            var remaining = ShortsRemaining();

            if (remaining > int.MaxValue)
            {
                remaining = (long)(int.MaxValue);
            }

            // For example, with 1000 bytes in the file and the stream at 990, five shorts remain,
            // so a request for 100 reads 10 bytes.
            count = Math.Min(count, (int)remaining);
            var bytes = new byte[count * 2];

            InputStream.Read(bytes, 0, bytes.Length);

            var shorts = BytesToShorts(bytes);

            return shorts;
        }
        private long ShortsRemaining()
        {
            var size = _fileLength;
            var current = CurrentBytes;
            // Integer division drops an odd trailing byte; with the stream closed, CurrentBytes is
            // streamposition.
            return (size - current) / 2;
        }

        #endregion Reading
        #region Writing
        public virtual void WriteBytes(byte[] bytes)
        {
            lock (_writeBuffer)
            {
                // A stored failure is never cleared, so every call after a failed write throws.
                if (_writeError != null)
                {
                    throw new IOException("Writing the scenario file failed", _writeError);
                }

                // A packet is refused once more than 4096 are already waiting, which bounds memory
                // when the disk falls behind.
                if (_writeBuffer.Count > 4096)
                {
                    throw new InvalidOperationException("Write buffer is over capacity");
                }

                _writeBuffer.Enqueue(bytes);
                _fileLength += bytes.Length;

                if (_alreadyWriting)
                {
                    return;
                }

                // With no write in flight, the queue holds only the packet just added, so it is
                // taken straight back off and written; the callback then drains whatever is queued
                // meanwhile.
                _alreadyWriting = true;
                var current = _writeBuffer.Dequeue();
                OutputStream.BeginWrite(current, 0, current.Length, _packetWrittenCallback, null);
            }
        }
        public virtual void WriteShorts(short[] shorts)
        {
            var bytes = ShortsToBytes(shorts);
            WriteBytes(bytes);
        }
        #endregion Writing
        #endregion IScenario Members
        public void Close()
        {
            // A read stream has CanWrite false, so the wait is skipped; a failed write clears the
            // queue and the flag, which also ends the wait.
            try
            {
                // Waits for the queue to drain and the write in flight to finish before disposing.
                while (_stream != null && _stream.CanWrite && (_writeBuffer.Count > 0 || _alreadyWriting))
                {
                    Thread.Sleep(10);
                }

                _writeBuffer.TrimExcess();
            }
            finally
            {
                lock (_streamLock)
                {
                    try
                    {
                        if (_stream != null)
                        {
                            // Disposing a write stream flushes it, so disk errors can surface
                            // here; IOException is logged rather than thrown so the field and
                            // FileInfo are still reset.
                            _stream.Dispose();
                        }
                    }
                    catch (IOException ex)
                    {
                        Logger.Warn(ex);
                    }
                }

                // From here on, CurrentBytes reports streamposition, which holds the last value
                // set through CurrentBytes rather than where the stream stopped.
                _stream = null;

                if (_fileInfo != null)
                {
                    // Refreshing makes Exists and Length reflect what was written.
                    _fileInfo.Refresh();
                }
            }
        }
        public virtual long Size
        {
            get
            {
                try
                {
                    return _fileLength;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public long Length
        {
            get
            {
                // Whole seconds by integer division; for example, 5000000 bytes give 2.
                return Size / BytesPerSecond;
            }
        }
        public virtual long CurrentBytes
        {
            get
            {
                long currentBytes;
                if (_stream != null)
                {
                    // A disposed stream reports 0, and any other failure to read Position reports
                    // Size, as if at the end.
                    try
                    {
                        currentBytes = _stream.Position;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        Logger.WarnException("Reading stream position failed", ex);
                        Console.WriteLine(ex.Message);
                        currentBytes = 0;
                    }
                    catch
                    {
                        currentBytes = Size;
                    }
                }
                else
                {
                    return streamposition;
                }

                return currentBytes;
            }
            set
            {
                // Seeking needs an open stream; with none, streamposition becomes 0 and value is
                // discarded.
                if (_stream != null)
                {
                    _stream.Seek(value, SeekOrigin.Begin);
                    streamposition = _stream.Position;
                }
                else
                {
                    streamposition = 0;
                }

                if (_labSat is LabSatBase)
                {
                    ((LabSatBase)_labSat).ResetFpgaFifo();
                }
            }
        }
        public long CurrentSeconds
        {
            get
            {
                return CurrentBytes / BytesPerSecond;
            }
            set
            {
                // Routed through StartFrom so the value is clamped and the stream reopens at it.
                StartFrom(value);
            }
        }
        public virtual string Status
        {
            get
            {
                // Needs an open stream; while writing it shows only elapsed time, and while
                // reading it shows elapsed/total, so 75 of 3600 seconds gives 00:01:15/01:00:00.
                var span = new TimeSpan(0, 0, (int)CurrentSeconds);
                if (_stream.CanWrite)
                {
                    return span.ToString();
                }

                var totalSpan = new TimeSpan(0, 0, (int)Length);
                return string.Format("{0}/{1}", span, totalSpan);
            }
        }
        public Stream InputStream
        {
            get
            {
                lock (_streamLock)
                {
                    // Opens for reading only when nothing is open; an open write stream is
                    // returned as is, so callers check CanRead.
                    if (_stream == null && _fileInfo != null && _fileInfo.Exists)
                    {
                        _stream = _fileInfo.OpenRead();
                        // Restores the position stored through CurrentBytes or StartFrom before
                        // the stream was closed.
                        if (streamposition > 0)
                        {
                            _stream.Position = streamposition;
                        }
                    }

                    return _stream;
                }
            }
        }

        /// <summary>
        /// Async write callback. Ends the finished write and starts the next queued packet, or
        /// clears the busy flag when the queue is empty. A failed write drops the queue and clears
        /// the busy flag, and the next WriteBytes reports it.
        /// </summary>
        public virtual void WriteNextPacket(IAsyncResult asyncResult)
        {
            // Uses the same lock as WriteBytes, so the queue, busy flag and error change together
            // with enqueueing.
            lock (_writeBuffer)
            {
                Logger.Trace("Packet writing completed");
                try
                {
                    try
                    {
                        // An ArgumentException from EndWrite is only logged and the queue keeps
                        // draining; any other failure reaches the outer handler.
                        OutputStream.EndWrite(asyncResult);
                    }
                    catch (ArgumentException ex)
                    {
                        Logger.Warn(ex);
                    }

                    if (_writeBuffer.Count > 0)
                    {
                        Logger.Trace("{0} more packets waiting so starting to write next packet",
                        _writeBuffer.Count);
                        var current = _writeBuffer.Dequeue();
                        OutputStream.BeginWrite(current, 0, current.Length, _packetWrittenCallback,
                        null);
                    }
                    else
                    {
                        Logger.Trace("All packets written, no need to write any more");
                        _alreadyWriting = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex);
                    _writeError = ex;
                    _writeBuffer.Clear();
                    _alreadyWriting = false;
                }
            }
        }
        #region Helper methods
        /// <summary>
        /// Little-endian, low byte first: -2 (0xFFFE) becomes FE then FF.
        /// </summary>
        protected byte[] ShortsToBytes(short[] shorts)
        {
            var bytes = new byte[shorts.Length * 2];
            var count = shorts.Length;

            for (var count2 = 0; count2 < count; count2++)
            {
                bytes[count2 * 2] = (byte)(shorts[count2] & 255);
                bytes[(count2 * 2) + 1] = (byte)((shorts[count2] >> 8) & 255);
            }

            return bytes;
        }
        protected short[] BytesToShorts(byte[] buffer)
        {
            var shorts = new short[buffer.Length / 2];

            for (var count2 = 0; count2 < shorts.Length; count2++)
            {
                // Inverse of ShortsToBytes: 254 + 255 × 256 = 65534 wraps to -2 in the short cast,
                // and an odd last byte is ignored.
                shorts[count2] = (short)(buffer[count2 * 2] + (buffer[(count2 * 2) + 1] * 256));
            }

            return shorts;
        }
        #endregion Helper methods
    }
}
