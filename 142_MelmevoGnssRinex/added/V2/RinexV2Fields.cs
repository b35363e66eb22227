using System.Globalization;

namespace Melmevo.Gnss.Rinex.V2;

/// <summary>
/// Fixed-column fields of version 2 navigation files: a record's first line holds PRN, epoch and three
/// values from column 23; each further line holds four D19.12 values from column 4.
/// </summary>
internal static class RinexV2Fields
{
    public static string Field(string line, int start, int length)
    {
        return line.Length <= start ? string.Empty : line.Substring(start, Math.Min(length, line.Length - start));
    }

    /// <summary>The value in slot 0..3 of a broadcast orbit line.</summary>
    public static double Orbit(string line, int slot) => ParsingStrategy.ParseDouble(Field(line, 3 + (19 * slot), 19).Trim());

    /// <summary>The epoch of a record's first line (two-digit year: 80-99 are 19xx).</summary>
    public static DateTime Epoch(string line)
    {
        int year = ParsingStrategy.ParseInteger(Field(line, 3, 2).Trim());
        year += year < 80 ? 2000 : 1900;
        double seconds = double.Parse(Field(line, 17, 5).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        return new DateTime(year, ParsingStrategy.ParseInteger(Field(line, 6, 2).Trim()), ParsingStrategy.ParseInteger(Field(line, 9, 2).Trim()),
            ParsingStrategy.ParseInteger(Field(line, 12, 2).Trim()), ParsingStrategy.ParseInteger(Field(line, 15, 2).Trim()), 0).AddSeconds(seconds);
    }

    /// <summary>The header label (columns 61-80), or null for a data line.</summary>
    public static string Label(string line) => line.Length > 60 ? line.Substring(60).Trim() : null;
}
