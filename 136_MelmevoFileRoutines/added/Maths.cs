using System.Collections.Generic;
using Melmevo.Core;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Forwards to Melmevo.Core.Maths. The referenced Melmevo.Maths namespace hides that class from
    /// code inside Melmevo.*, so "Maths.X" in this assembly resolves here instead.
    /// </summary>
    internal static class Maths
    {
        internal static ValueIs Compare(double value, double compareTo, double tolerance = 1e-11) => Core.Maths.Compare(value, compareTo, tolerance);
        internal static double DegreeToRadian(double degrees) => Core.Maths.DegreeToRadian(degrees);
        internal static double FindExactValue(double x2, double x1, double x, double y2, double y1) => Core.Maths.FindExactValue(x2, x1, x, y2, y1);
        internal static double CalculateAngle(double east1, double north1, double east2, double north2) => Core.Maths.CalculateAngle(east1, north1, east2, north2);
        internal static List<double> WindowSmooth(List<double> data, int window) => Core.Maths.WindowSmooth(data, window);
        internal static short ByteSwap(short value) => Core.Maths.ByteSwap(value);
        internal static ushort ByteSwap(ushort value) => Core.Maths.ByteSwap(value);
        internal static int ByteSwap(int value) => Core.Maths.ByteSwap(value);
        internal static uint ByteSwap(uint value) => Core.Maths.ByteSwap(value);
    }
}
