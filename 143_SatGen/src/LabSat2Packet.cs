using System;
using System.Linq;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal readonly struct FrameBlock
{
    private static readonly byte[] RsvdObj = new byte[8];

    internal FrameBlock(byte[] buffer, in byte fmt, PayloadEntry[] chunks)
    {
        Buffer = buffer;
        Fmt = fmt;
        Chunks = chunks;
        var fmtChunkSize = chunks.Sum(c => c.Size + 16);
        Size = fmtChunkSize + RsvdObj.Length + buffer.Length + 1 + 4;
    }

    internal byte[] Buffer { get; }

    internal byte Fmt { get; }

    /// <summary>
    /// File Size, equal to the Size of buffer + the sum of the sizes of each <see cref="Chunks"/> + the size of the FMT header.
    /// </summary>
    internal int Size { get; }

    internal PayloadEntry[] Chunks { get; }

    internal byte[] GetBytes()
    {
        var returnValue = new byte[Size];

        var index = 0;
        Array.Copy(RsvdObj, 0, returnValue, index, RsvdObj.Length);
        index += RsvdObj.Length;

        Array.Copy(Buffer, 0, returnValue, index, Buffer.Length);
        index += Buffer.Length;

        returnValue[index++] = Fmt;

        returnValue[index++] = (byte)returnValue.Length;
        returnValue[index++] = (byte)(returnValue.Length >> 8);
        returnValue[index++] = (byte)(returnValue.Length >> 16);
        returnValue[index++] = (byte)(returnValue.Length >> 24);

        var toCopy = Chunks
            .Select(c => c.GetBytes())
            .Where(c => c is not null && c.Length > 0)
            .Select(c => c!);

        foreach (var c in toCopy)
        {
            Array.Copy(c, 0, returnValue, index, c.Length);
            index += c.Length;
        }

        return returnValue;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal readonly struct PayloadEntry
{
    internal const int ChunkSize = 6;

    internal PayloadEntry(in short index, in int size, byte[] buffer)
    {
        Index = index;
        Size = size;
        Buffer = buffer;
    }

    internal short Index { get; }

    /// <summary>
    /// Chunk Size.
    /// Specifies the size (in bytes) of the CHNK data block.
    /// </summary>
    internal int Size { get; }

    internal byte[] Buffer { get; }

    internal byte[]? GetBytes()
    {
        if (Buffer == null || Buffer.Length == 0)
        {
            return null;
        }

        var returnValue = new byte[Size + 16];

        returnValue[0] = (byte)Index;
        returnValue[1] = (byte)(Index >> 8);

        returnValue[2] = (byte)Size;
        returnValue[3] = (byte)(Size >> 8);
        returnValue[4] = (byte)(Size >> 16);
        returnValue[5] = (byte)(Size >> 24);

        Array.Copy(Buffer, 0, returnValue, 16, Size);

        return returnValue;
    }
}
