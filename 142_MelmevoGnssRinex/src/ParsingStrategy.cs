/*
 * Base for format parsers, with shared number helpers. The helpers read in invariant culture and
 * accept Fortran-style exponents, so "1.5D-03" becomes 1.5e-03. Unparsable input gives 0 rather
 * than an exception.
 */
using System.Globalization;
using System.IO;

namespace Melmevo.Gnss.Rinex;

public abstract class ParsingStrategy
{
    public abstract object Parse(StreamReader reader);

    internal static double ParseDouble(string s)
    {
        if (double.TryParse(s.Replace('d', 'e').Replace('D', 'e'), NumberStyles.Float, CultureInfo.InvariantCulture,
                out var d))
        {
            return d;
        }

        return 0;
    }

    internal static int ParseInteger(string s)
    {
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
        {
            return i;
        }

        return 0;
    }
}
