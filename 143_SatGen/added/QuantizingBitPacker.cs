using System;
using Melmevo.Gnss.SatGen;

/// <summary>
/// Writes a LabSat 4 channel's samples: I then Q, each quantized to the channel's bits as an offset-binary
/// level over [-amplitude, amplitude], packed most significant bit first into the channel's block.
/// </summary>
internal sealed unsafe class QuantizingBitPacker : SampleWriterBase
{
    private readonly byte* buffer;
    private readonly int bits;
    private readonly int levels;
    private readonly double scale;
    private long bitPosition;

    internal QuantizingBitPacker(in Memory<byte> memory, Quantization quantization, in double amplitude) : base(in memory)
    {
        buffer = (byte*)bufferPointer;
        bits = Math.Max(1, (int)quantization);
        levels = 1 << bits;
        scale = amplitude > 0 ? levels / (2 * amplitude) : 0;
        SampleSink = Store;
    }

    private void Store(double i, double q)
    {
        Write(Quantize(i));
        Write(Quantize(q));
    }

    private int Quantize(double value)
    {
        int level = (int)Math.Floor(value * scale) + (levels >> 1);
        return level < 0 ? 0 : level >= levels ? levels - 1 : level;
    }

    private void Write(int level)
    {
        for (int b = bits - 1; b >= 0; b--)
        {
            long byteIndex = bitPosition >> 3;
            int bit = 7 - (int)(bitPosition & 7);
            if (((level >> b) & 1) != 0)
            {
                buffer[byteIndex] |= (byte)(1 << bit);
            }
            else
            {
                buffer[byteIndex] &= (byte)~(1 << bit);
            }

            bitPosition++;
        }
    }
}
