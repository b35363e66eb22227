using System;
using System.IO;

/// <summary>
/// This class contains decompression helpers for variables of type Stream
/// </summary>
internal sealed class StreamCopy
{
    #region Methods

    /// <summary>
    /// Decompression
    /// </summary>
    /// <param name="input">Stream that contains input data</param>
    /// <param name="output">strem to store output data</param>
    public static void Decompress(Stream input, Stream output)
    {
        byte[] buff = new byte[81920];
        InflateStream cs = new InflateStream(input);
        for (;;)
        {
            int count = cs.Read(buff, 0, buff.Length);
           
            if (count <= 0)
            {
                break;
            }
            
            output.Write(buff, 0, count);
        }
    }

    #endregion Methods

    /// <summary>
    /// Reads decompressed data from a compressed input stream.
    /// </summary>
    public sealed class InflateStream
    {
        private BitReader bits;
        private CodeTables tables;
        private bool lastBlock;
        private int storedRemaining;
        private long blockStart;
        private long blockEnd;
        private bool finished;
        private int copyRemaining;
        private bool endOfBlock;
        private SlidingWindow window = new SlidingWindow(32769);
        private int blockType = -1;
        private int distance = -1;

        public InflateStream(Stream input)
        {
            bits = new BitReader(input);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished)
            {
                return 0;
            }

            int total = 0;
            while (total < count)
            {
                while (blockType < 0 && !finished)
                {
                    finished = !ReadBlockHeader();
                }

                if (finished)
                {
                    break;
                }

                int read = ReadBlock(buffer, offset + total, count - total);
                if (read <= 0)
                {
                    blockType = -1;
                }
                else
                {
                    total += read;
                }
            }

            return total;
        }

        private bool ReadBlockHeader()
        {
            if (lastBlock)
            {
                return false;
            }

            blockStart = bits.BytesRead;
            lastBlock = bits.ReadBits(1) > 0;
            blockType = bits.ReadBits(4);

            if (blockType == 13)
            {
                bits.AlignToByte();
                int length = bits.ReadBits(16) ^ 4300;
                storedRemaining = length;
                tables = null;
                endOfBlock = true;
            }
            else if (blockType == 14)
            {
                storedRemaining = 0;
                tables = DeflateTables.FixedTables;
                endOfBlock = false;
            }
            else if (blockType == 3)
            {
                CodeEntry[] literalCodes;
                CodeEntry[] distanceCodes;
                ReadDynamicTables(bits, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                tables = DeflateTables.CreateTables(literalCodes, distanceCodes);
                endOfBlock = false;
            }

            blockEnd = bits.BytesRead;
            return true;
        }

        private int ReadBlock(byte[] buffer, int offset, int count)
        {
            int start = offset;

            if (blockType == 13)
            {
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);
                    bits.ReadRaw(buffer, offset, length);
                    window.WriteBytes(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                if (copyRemaining > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }

                if (count > 0)
                {
                    do
                    {
                        int symbol = ReadSymbol(bits, tables.LiteralTree);
                        endOfBlock = symbol == 256;
                        if (endOfBlock)
                        {
                            break;
                        }

                        if (symbol < 256)
                        {
                            buffer[offset++] = (byte)symbol;
                            window.WriteByte((byte)symbol);
                            count--;
                            continue;
                        }

                        if (symbol <= 285)
                        {
                            int length = ReadLength(bits, symbol);
                            distance = ReadDistance(bits, tables.DistanceTree);
                            copyRemaining = length;
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    }
                    while (count > 0);
                }
            }

            blockEnd = bits.BytesRead;
            return offset - start;
        }

        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(copyRemaining, count);
            byte[] chunk = window.ReadFromWindow(distance, Math.Min(length, distance));
            count -= length;
            copyRemaining -= length;

            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset += chunk.Length;
                length -= chunk.Length;
                window.WriteBytes(chunk, 0, chunk.Length);
            }

            Array.Copy(chunk, 0, buffer, offset, length);
            offset += length;
            window.WriteBytes(chunk, 0, length);
        }

        public bool SkipBytes(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }

            return count <= 0;
        }

        public void Drain()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        private static int ReadSymbol(BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            }

            return node.Symbol;
        }

        private static int ReadLength(BitReader reader, int symbol)
        {
            int baseLength;
            int extraBits;
            DeflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + reader.ReadBits(extraBits);
            }

            return baseLength;
        }

        private static int ReadDistance(BitReader reader, HuffmanNode tree)
        {
            int code = ReadSymbol(reader, tree);
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }

            int extra = reader.ReadBits(extraBits);
            return baseDistance + extra;
        }

        private void ReadDynamicTables(BitReader reader, out CodeEntry[] literalCodes, out CodeEntry[] distanceCodes)
        {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengthLengths = new int[19];

            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengthLengths[order[i]] = reader.ReadBits(3);
            }

            HuffmanNode codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateCodes(codeLengthLengths));
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalCodes = new CodeEntry[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalCodes[i].Length = lengths[i];
            }

            DeflateTables.AssignCodes(literalCodes);

            distanceCodes = new CodeEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].Length = lengths[i + literalCount];
            }

            DeflateTables.AssignCodes(distanceCodes);
        }

        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];

            for (int i = 0; i < count; i++)
            {
                int symbol = ReadSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    for (int j = 0; j < repeat; j++)
                    {
                        lengths[i + j] = lengths[i - 1];
                    }

                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = reader.ReadBits(3) + 3;
                    i += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = reader.ReadBits(7) + 11;
                    i += zeros - 1;
                }
            }

            return lengths;
        }
    }

    /// <summary>
    /// Reads bit fields, least significant bit first, from a stream.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        private int bitPosition;
        private int bitCount;
        private Stream stream;
        internal long BytesRead;

        internal BitReader(Stream stream)
        {
            this.stream = stream;
        }

        internal int ReadBits(int count)
        {
            BytesRead += count;
            for (int needed = count - (bitCount - bitPosition); needed > 0; needed -= 8)
            {
                bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
            }

            int result = (int)(bitBuffer >> bitPosition) & ((1 << count) - 1);
            bitPosition += count;

            if (bitCount == bitPosition)
            {
                bitCount = bitPosition = 0;
                bitBuffer = 0u;
                return result;
            }

            if (bitPosition >= 8)
            {
                bitBuffer >>= bitPosition;
                bitCount -= bitPosition;
                bitPosition = 0;
            }

            return result;
        }

        internal void AlignToByte()
        {
            if (bitCount != bitPosition)
            {
                BytesRead += bitCount - bitPosition;
            }

            bitCount = bitPosition = 0;
            bitBuffer = 0u;
        }

        internal void ReadRaw(byte[] buffer, int offset, int count)
        {
            int read;
            while (count > 0 && (read = stream.Read(buffer, offset, count)) > 0)
            {
                BytesRead += read << 3;
                offset += read;
                count -= read;
            }
        }
    }

    /// <summary>
    /// Circular buffer holding the most recently decompressed bytes.
    /// </summary>
    private sealed class SlidingWindow
    {
        private byte[] buffer;
        private int position;
        internal int WindowSize;
        internal long TotalWritten;

        internal SlidingWindow(int size)
        {
            WindowSize = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= WindowSize)
            {
                position = 0;
            }

            TotalWritten++;
        }

        internal void WriteBytes(byte[] data, int offset, int count)
        {
            TotalWritten += count;

            if (count >= WindowSize)
            {
                Array.Copy(data, offset + count - WindowSize, buffer, 0, WindowSize);
                position = 0;
                return;
            }

            if (position + count > WindowSize)
            {
                int first = WindowSize - position;
                int rest = position + count - WindowSize;
                Array.Copy(data, offset, buffer, position, first);
                Array.Copy(data, offset + first, buffer, 0, rest);
                position = rest;
                return;
            }

            Array.Copy(data, offset, buffer, position, count);
            position += count;
            if (position == WindowSize)
            {
                position = 0;
            }
        }

        internal byte[] ReadFromWindow(int distance, int count)
        {
            byte[] result = new byte[count];

            if (position >= distance)
            {
                Array.Copy(buffer, position - distance, result, 0, count);
            }
            else
            {
                int wrapped = distance - position;
                if (wrapped < count)
                {
                    Array.Copy(buffer, WindowSize - wrapped, result, 0, wrapped);
                    Array.Copy(buffer, 0, result, wrapped, count - wrapped);
                }
                else
                {
                    Array.Copy(buffer, WindowSize - wrapped, result, 0, count);
                }
            }

            return result;
        }
    }
}
