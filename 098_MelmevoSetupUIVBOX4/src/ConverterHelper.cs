using Melmevo.Geodetics;
using Melmevo.Maths;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Helper to hold functions used by various converters
    /// </summary>
    internal class ConverterHelper
    {
        /// <summary>
        /// Gets the static target header shared between <see cref="TargetHeaderConverter"/> and 
        /// <see cref="TargetHeaderTooltipConverter"/>
        /// </summary>
        /// <param name="values">Bubbled up from caller.</param>
        /// <returns>The static target header.</returns>
        internal static string StaticTargetHeader(object[] values)
        {
            // Needs at least four values: a list that contains the second value, an int, and a
            // string. The header is the text plus a one-based index, e.g. "T" at index 1 gives
            // "T2". Anything else gives an empty string.
            if (values.Length >= 4
                && values[0] is System.Collections.IList targetCollection
                && targetCollection.Contains(values[1])
                && values[2] is int EntryPointCount
                && values[3] is string StaticTargetText)
                return $"{StaticTargetText}{targetCollection.IndexOf(values[1]) + 1}";
            else
                return "";
        }

        private static Point CentrePoint = new Point();
        /// <summary>
        /// Returns a new point built from the three values. The caller's doubles are never changed.
        /// </summary>
        internal static Point RotatePoint(double pX, double pY, double pZ, double angleToRotate)
        {
            Point pt = new Point(pX, pY, pZ);

            Geometry.RotatePoint(ref pt, CentrePoint, angleToRotate);

            return pt;
        }
    }
}
