using System.Globalization;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Unit values as text in a number format, in the current culture.
    /// </summary>
    internal static class UnitValueFormatExtensions
    {
        internal static string ToString(this LatitudeMinutes value, string format) => ((double)value).ToString(format, CultureInfo.CurrentCulture);

        internal static string ToString(this LongitudeMinutes value, string format) => ((double)value).ToString(format, CultureInfo.CurrentCulture);

        internal static string ToString(this DistanceMetres value, string format) => ((double)value).ToString(format, CultureInfo.CurrentCulture);
    }
}
