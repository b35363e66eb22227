// Stands in for ComponentAce zlib.net (ZOutputStream): a write-only stream that, made with a level,
// deflates what is written to it into the wrapped stream (zlib format) and, made without one, inflates it.
// The deflate/inflate work is done by SharpZipLib's Deflater/Inflater.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream output;
        private readonly Deflater deflater;
        private readonly Inflater inflater;
        private readonly byte[] buffer = new byte[4096];
        private bool closed;

        public ZOutputStream(Stream output)
        {
            this.output = output;
            inflater = new Inflater();
        }

        public ZOutputStream(Stream output, int level)
        {
            this.output = output;
            deflater = new Deflater(level);
        }

        /// <summary>Flush mode used by Flush: with Z_NO_FLUSH, Flush leaves pending deflate output held back.</summary>
        public int FlushMode { get; set; } = zlibConst.Z_NO_FLUSH;

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !closed;
        public override long Length => throw new NotSupportedException();

        /// <summary>Not seekable: reads as 0 and setting it does nothing.</summary>
        public override long Position { get => 0; set { } }

        public override void Write(byte[] b, int off, int len)
        {
            if (len == 0)
                return;

            if (deflater != null)
            {
                deflater.SetInput(b, off, len);
                while (!deflater.IsNeedingInput && Drain(deflater.Deflate(buffer)) > 0) { }
            }
            else
            {
                inflater.SetInput(b, off, len);
                while (Drain(inflater.Inflate(buffer)) > 0) { }
            }
        }

        public override void Flush()
        {
            if (deflater != null && FlushMode != zlibConst.Z_NO_FLUSH)
            {
                deflater.Flush();
                while (Drain(deflater.Deflate(buffer)) > 0) { }
            }

            output.Flush();
        }

        /// <summary>Ends a deflating stream: writes its final block and checksum into the wrapped stream.</summary>
        public virtual void finish()
        {
            if (deflater != null)
            {
                deflater.Finish();
                while (!deflater.IsFinished && Drain(deflater.Deflate(buffer)) > 0) { }
            }

            output.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                closed = true;
                finish();
                output.Close();
            }

            base.Dispose(disposing);
        }

        private int Drain(int count)
        {
            if (count > 0)
                output.Write(buffer, 0, count);
            return count;
        }

        public override int Read(byte[] b, int off, int len) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
