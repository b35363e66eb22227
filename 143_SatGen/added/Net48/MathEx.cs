using System;

namespace Melmevo.Gnss.SatGen.Net48
{
    /// <summary>
    /// The System.Math members the files use that net48 lacks; the project imports them statically (the files'
    /// Math.SinCos, double.SinCos and double.IsFinite calls are mended to the bare names).
    /// </summary>
    internal static class MathEx
    {
        /// <summary>x * y + z. net48 has no fused instruction, so the product is rounded before the sum.</summary>
        internal static double FusedMultiplyAdd(double x, double y, double z) => x * y + z;

        /// <summary>The sine and the cosine of the angle.</summary>
        internal static (double Sin, double Cos) SinCos(double x) => (Math.Sin(x), Math.Cos(x));

        /// <summary>Whether the value is a number and not infinite (double.IsFinite).</summary>
        internal static bool IsFinite(double x) => !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
