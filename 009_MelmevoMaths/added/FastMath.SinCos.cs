namespace Melmevo.Maths
{
    public static partial class FastMath
    {
        /// <summary>
        /// The accuracy that the program asks of the fast sine and cosine (the test suite sets 0.01 at start).
        /// </summary>
        public static double SinCosAccuracy { get; set; } = 0.01;
    }
}
