using System.Globalization;

namespace Melmevo.Core
{
    public partial struct Heading
    {
        /// <summary>The heading column of a VBO file: degrees with two decimals.</summary>
        public static string ToVboString(double degrees) => degrees.ToString("000.00", CultureInfo.InvariantCulture);
    }
}
