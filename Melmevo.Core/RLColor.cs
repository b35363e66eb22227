namespace Melmevo.Core
{
    /// <summary>
    /// A colour as alpha, red, green and blue bytes, free of any UI framework (lane and trace
    /// colours kept in settings).
    /// </summary>
    public struct RLColor
    {
        public RLColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }
}
