namespace Melmevo.Core
{
    public static partial class Maths
    {
        public static double Round(double value, Dp decimalPlaces) => Round(value, (int)decimalPlaces);

        public static double Round(double value, uint decimals) => Round(value, (int)decimals);
    }
}
