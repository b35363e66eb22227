namespace Melmevo.WPF.Video
{
    internal static class GstFractionExtensions
    {
        public static Melmevo.DataTypes.Fraction ToFraction(this Gst.Fraction fraction)
        {
            return new Melmevo.DataTypes.Fraction(fraction.Numerator, fraction.Denominator);
        }
    }
}
