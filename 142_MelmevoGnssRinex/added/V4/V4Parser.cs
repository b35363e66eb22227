using System.Globalization;

namespace Melmevo.Gnss.Rinex.V4;

/// <summary>
/// Base for version 4 readers. Reached through <see cref="IRinexParser"/> the version line has been read
/// already and is passed in; as a <see cref="ParsingStrategy"/> the version line is looked for first.
/// </summary>
public abstract class V4Parser : ParsingStrategy, IRinexParser
{
    public abstract object Parse(StreamReader reader, double version, string rinexVersionTypeHeaderString);

    public object Parse(StreamReader reader, FileType fileType = FileType.Unknown, string rinexVersionTypeHeaderString = null)
    {
        if (rinexVersionTypeHeaderString == null)
        {
            return Parse(reader);
        }

        return Parse(reader, ParseDouble(rinexVersionTypeHeaderString.Substring(0, 9).Trim()), rinexVersionTypeHeaderString);
    }

    public override object Parse(StreamReader reader)
    {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            if (line.Length >= 80 && line.Substring(60).Trim() == "RINEX VERSION / TYPE")
            {
                return Parse(reader, ParseDouble(line.Substring(0, 9).Trim()), line);
            }
        }

        return null;
    }

    /// <summary>A blank or unreadable field gives null.</summary>
    internal static int? ParseNullableInteger(string s)
    {
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
    }
}
