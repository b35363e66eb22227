using System;
using System.Runtime.CompilerServices;
using Melmevo.Gnss.SatGen;

internal sealed class QuantizedSampleWriter : SampleWriterBase
{
    private readonly unsafe ulong* _sampledData;
    private readonly double _halfConversionCoefficient;
    private readonly double _halfConversionCoefficient3_3;
    private readonly double _halfConversionCoefficient1_3;
    private readonly double _halfConversionCoefficientN;
    private readonly double _halfConversionCoefficient3_3N;
    private readonly double _halfConversionCoefficient1_3N;
    private ulong _maskPumpPart;
    private int index;
    private readonly ulong _mask;
    private ulong _maskPump;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal unsafe QuantizedSampleWriter(in Memory<byte> sampledData, Channel channel, ChannelPlan channelPlan, in double conversionCoefficient) : base(in sampledData)
    {
        this._sampledData = (ulong*)bufferPointer;

        Quantization quantization = channel.QuantizationScheme;
        if (quantization is Quantization.TwoBit)
        {
            this._halfConversionCoefficient = 0.986 * conversionCoefficient;
        }
        else if (quantization is Quantization.ThreeBit)
        {
            this._halfConversionCoefficient = 1.731 * conversionCoefficient;
            this._halfConversionCoefficient3_3 = 2.0 / 3.0 * this._halfConversionCoefficient;
            this._halfConversionCoefficient1_3 = 1.0 / 3.0 * this._halfConversionCoefficient;
            this._halfConversionCoefficientN = -this._halfConversionCoefficient;
            this._halfConversionCoefficient3_3N = -this._halfConversionCoefficient3_3;
            this._halfConversionCoefficient1_3N = -this._halfConversionCoefficient1_3;
        }

        var i = channelPlan.Channels.Count;
        var j = 0;
        for (; j < i; j++)
        {
            if (ReferenceEquals(channelPlan.Channels[j], channel))
            {
                break;
            }
        }

        var totalBits = i * (int)quantization << 1;
        var count = 64 / totalBits;
        var remainder = 64 - count * totalBits;

        _mask = 1ul << 63 - remainder;
        _maskPump = this._mask;

        if (quantization is Quantization.OneBit)
        {
            if (i is 1)
            {
                this.SampleSink = OneBitStore;
            }
            else if (i is 2)
            {
                if (j is 0)
                {
                    this.SampleSink = OneBitFirstOfTwoStore;
                }
                else
                {
                    this.SampleSink = OneBitSecondOfTwoStore;
                }
            }
            else
            {
                if (j is 0)
                {
                    this.SampleSink = OneBitFirstOfThreeStore;
                }
                else if (j is 1)
                {
                    this.SampleSink = OneBitSecondOfThreeStore;
                }
                else
                {
                    this.SampleSink = OneBitThirdOfThreeStore;
                }
            }
        }
        else if (quantization is Quantization.TwoBit)
        {
            if (i is 1)
            {
                this.SampleSink = TwoBitStore;
            }
            else if (i is 2)
            {
                if (j is 0)
                {
                    this.SampleSink = TwoBitFirstOfTwoStore;
                }
                else
                {
                    this.SampleSink = TwoBitSecondOfTwoStore;
                }
            }
            else
            {
                if (j is 0)
                {
                    this.SampleSink = TwoBitFirstOfThreeStore;
                }
                else if (j is 1)
                {
                    this.SampleSink = TwoBitSecondOfThreeStore;
                }
                else
                {
                    this.SampleSink = TwoBitThirdOfThreeStore;
                }
            }
        }
        else
        {
            if (i is 1)
            {
                this.SampleSink = ThreeBitStore;
            }
            else if (i is 2)
            {
                if (j is 0)
                {
                    this.SampleSink = ThreeBitFirstOfTwoStore;
                }
                else
                {
                    this.SampleSink = ThreeBitSecondOfTwoStore;
                }
            }
            else
            {
                if (j is 0)
                {
                    this.SampleSink = ThreeBitFirstOfThreeStore;
                }
                else if (j is 1)
                {
                    this.SampleSink = ThreeBitSecondOfThreeStore;
                }
                else
                {
                    this.SampleSink = ThreeBitThirdOfThreeStore;
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private static void OneBitPart(in double value, in ulong shiftedMask, ref ulong unison)
    {
        if (value <= 0d)
        {
            unison |= shiftedMask;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private void TwoBitPart(in double value, in ulong shiftedMask, ref ulong unison)
    {
        if (value > 0d)
        {
            if (value > this._halfConversionCoefficient)
            {
                unison |= shiftedMask >> 1;
            }
        }
        else
        {
            unison |= shiftedMask;
            if (value > this._halfConversionCoefficientN)
            {
                unison |= shiftedMask >> 1;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private void ThreeBitPart(in double value, in ulong shiftedMask, ref ulong unison)
    {
        if (value > 0d)
        {
            if (value > this._halfConversionCoefficient3_3)
            {
                unison |= shiftedMask >> 1;
                if (value > this._halfConversionCoefficient)
                {
                    unison |= shiftedMask >> 2;
                }
            }
            else if (value > this._halfConversionCoefficient1_3)
            {
                unison |= shiftedMask >> 2;
            }
        }
        else
        {
            unison |= shiftedMask;
            if (value > this._halfConversionCoefficient3_3N)
            {
                unison |= shiftedMask >> 1;
                if (value > this._halfConversionCoefficient1_3N)
                {
                    unison |= shiftedMask >> 2;
                }
            }
            else if (value > this._halfConversionCoefficientN)
            {
                unison |= shiftedMask >> 2;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private unsafe void Store(in ulong shiftedMask, in ulong unison)
    {
        // shiftedMask == 0
        if (shiftedMask is 0)
        {
            this._sampledData[this.index++] = unison;

            this._maskPump = this._mask;
            this._maskPumpPart = 0L;
        }
        // otherwise
        else
        {
            // store for later to complete
            this._maskPump = shiftedMask;
            this._maskPumpPart = unison;
        }
    }

    private void OneBitStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        OneBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;
        OneBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;

        this.Store(in shiftedMask, in localUnison);
    }

    private void OneBitFirstOfTwoStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        OneBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;
        OneBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;

        this.Store(in shiftedMask, in localUnison);
    }

    private void OneBitSecondOfTwoStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 2;
        OneBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;
        OneBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;

        this.Store(in shiftedMask, in localUnison);
    }

    private void OneBitFirstOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        OneBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;
        OneBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 5;

        this.Store(in shiftedMask, in localUnison);
    }

    private void OneBitSecondOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 2;
        OneBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;
        OneBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;

        this.Store(in shiftedMask, in localUnison);
    }

    private void OneBitThirdOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 4;
        OneBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;
        OneBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 1;

        this.Store(in shiftedMask, in localUnison);
    }

    private void TwoBitStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        TwoBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;
        TwoBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;

        this.Store(in shiftedMask, in localUnison);
    }

    private void TwoBitFirstOfTwoStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        TwoBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;
        TwoBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 6;

        this.Store(in shiftedMask, in localUnison);
    }

    private void TwoBitSecondOfTwoStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 4;
        TwoBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;
        TwoBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;

        this.Store(in shiftedMask, in localUnison);
    }

    private void TwoBitFirstOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        TwoBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;
        TwoBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 10;

        this.Store(in shiftedMask, in localUnison);
    }

    private void TwoBitSecondOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 4;
        TwoBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;
        TwoBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 6;

        this.Store(in shiftedMask, in localUnison);
    }

    private void TwoBitThirdOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 8;
        TwoBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;
        TwoBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 2;

        this.Store(in shiftedMask, in localUnison);
    }

    private void ThreeBitStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        ThreeBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;
        ThreeBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;

        this.Store(in shiftedMask, in localUnison);
    }

    private void ThreeBitFirstOfTwoStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        ThreeBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;
        ThreeBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 9;

        this.Store(in shiftedMask, in localUnison);
    }

    private void ThreeBitSecondOfTwoStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 6;
        ThreeBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;
        ThreeBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;

        this.Store(in shiftedMask, in localUnison);
    }

    private void ThreeBitFirstOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        ThreeBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;
        ThreeBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 15;

        this.Store(in shiftedMask, in localUnison);
    }

    private void ThreeBitSecondOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 6;
        ThreeBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;
        ThreeBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 9;

        this.Store(in shiftedMask, in localUnison);
    }

    private void ThreeBitThirdOfThreeStore(double valueI, double valueQ)
    {
        var shiftedMask = this._maskPump;
        var localUnison = this._maskPumpPart;

        shiftedMask >>= 12;
        ThreeBitPart(in valueI, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;
        ThreeBitPart(in valueQ, in shiftedMask, ref localUnison);
        shiftedMask >>= 3;

        this.Store(in shiftedMask, in localUnison);
    }
}
