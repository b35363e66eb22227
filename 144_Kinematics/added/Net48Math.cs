using System;

/// <summary>
/// The members of <see cref="Math"/> and <see cref="TimeSpan"/> that the assembly calls and .NET Framework 4.8
/// lacks (Math.Cbrt, Math.SinCos, a TimeSpan multiplied by a number), as static extensions of those types.
/// </summary>
internal static class Net48Math
{
    extension(Math)
    {
        /// <summary>The real cube root; negative for a negative value.</summary>
        public static double Cbrt(double value) => value < 0 ? -Math.Pow(-value, 1.0 / 3.0) : Math.Pow(value, 1.0 / 3.0);

        /// <summary>The sine and cosine of an angle in radians.</summary>
        public static (double Sin, double Cos) SinCos(double angle) => (Math.Sin(angle), Math.Cos(angle));
    }

    extension(TimeSpan)
    {
        /// <summary>A time span multiplied by a factor, to the nearest tick.</summary>
        public static TimeSpan operator *(double factor, TimeSpan timeSpan) => TimeSpan.FromTicks((long)Math.Round(factor * timeSpan.Ticks));
    }
}
