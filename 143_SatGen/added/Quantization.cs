namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The number of bits per I or Q sample. The value is the bit count: the writers compute frame sizes as
    /// channels * (int)quantization * 2 (I and Q), and the channel plan ranks schemes by value. None means no
    /// channel plan can carry the signals. The callers use several spellings for two bits.
    /// </summary>
    public enum Quantization
    {
        None = 0,
        OneBit = 1,
        TwoBit = 2,
        TwoBits = TwoBit,
        Q2 = TwoBit,
        Q2Bit = TwoBit,
        ThreeBit = 3,

        /// <summary>The widest a caller asks for (32-bit samples); each device trims it to what it carries.</summary>
        Q32 = 32,
    }
}
