// Stand-in for the GStreamer .NET binding (gstreamer-sharp): a fraction field value.
namespace Gst
{
    public struct Fraction
    {
        public Fraction(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; }

        public int Denominator { get; }
    }
}
