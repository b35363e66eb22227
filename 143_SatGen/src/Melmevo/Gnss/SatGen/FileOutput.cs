/*
 * Manages one FileStream for file-based Output subclasses and counts the bytes written since that
 * stream was opened. OpenFile closes any current stream through Flush, creates the target
 * directory if needed and opens the file fresh. WriteBytes appends under an instance lock and
 * reports I/O failures as false instead of throwing. Flush swaps the stream out atomically so that
 * only one caller closes it, and Dispose calls Flush.
 */
using Melmevo.Utilities;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Defines a file-based output.
/// </summary>
public abstract class FileOutput : Output
{
    private FileStream outputStream;
    private string filePath;

    private long bytesWritten;

    private protected string FilePath
    {
        [DebuggerStepThrough] get => filePath;
        [DebuggerStepThrough] set => filePath = value;
    }

    private protected FileStream OutputStream
    {
        [DebuggerStepThrough] get => outputStream;
        [DebuggerStepThrough]
        [param: DisallowNull]
        set => outputStream = value;
    }

    private protected long BytesWritten
    {
        [DebuggerStepThrough] get => bytesWritten;
        [DebuggerStepThrough] set => bytesWritten = value;
    }

    private protected FileOutput(string path, ChannelPlan channelPlan) : base(channelPlan)
    {
        filePath = path;
    }

    private protected bool OpenFile()
    {
        Flush();

        // A null or blank directory, as for a bare file name, skips directory creation.
        var path = Path.GetDirectoryName(filePath)!;
        if (!string.IsNullOrWhiteSpace(path))
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        try
        {
            // FileMode.Create truncates any existing file, so no old tail bytes remain.
            OutputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        }
        catch (IOException e)
        {
            // On failure OutputStream stays null because Flush already cleared it, so later
            // WriteBytes calls return false.
            this.ReportException(e);
            return false;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private protected virtual bool WriteBytes(in ReadOnlyMemory<byte> data)
    {
        if (OutputStream == null)
        {
            return false;
        }

        try
        {
            OutputStream.Write(data.Span);
        }
        catch (IOException e)
        {
            this.ReportException(e);
            return false;
        }

        BytesWritten += data.Length;
        return true;
    }

    internal override void Flush()
    {
        var fs = Interlocked.Exchange(ref outputStream, null);
        fs?.Close();

        // The count restarts with each stream, since OpenFile runs Flush before opening.
        BytesWritten = 0;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!IsDisposed)
        {
            if (disposing)
            {
                Flush();
            }
        }
    }
}
