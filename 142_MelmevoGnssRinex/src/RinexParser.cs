namespace Melmevo.Gnss.Rinex;

/// <summary>
/// Routes a stream to the version 2 or version 4 reader, based on the major version in the header.
/// </summary>
public partial class RinexParser
{
    private IRinexParser V2Parser { get; set; }
    private IRinexParser V4Parser { get; set; }

    public RinexParser(IRinexParser v2Parser, IRinexParser v4Parser)
    {
        V2Parser = v2Parser;
        V4Parser = v4Parser;
    }


    /// <summary>
    /// Returns the major version number from the file header
    /// </summary>
    /// <param name="reader">The <see cref="StreamReader"/> containing the RINEX file</param>
    public void FileMajorVersionFromHeader(StreamReader reader, out int version, out string line)
    {
        // Stays at -1 when no version line is found or the number cannot be read.
        version = -1;

        // The reader is rewound when possible so that the search always starts from the top of the
        // file.
        if (reader.BaseStream.CanSeek)
        {
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        while ((line = reader.ReadLine()) != null)
        {
            // Header labels sit in column 61 onward, so shorter lines are skipped.
            if (line.Length >= 80)
            {
                var message = line;

                var label = message[60..];
                if (string.Equals(label, "RINEX VERSION / TYPE", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The major version is the part before the dot; for example "     4.01" gives
                    // 4.
                    int.TryParse(line[..9].Trim().Split(".")[0], out version);
                    return;
                }
            }
        }
    }


    /// <summary>
    /// Loads and parses a RINEX message from the specified file path.  
    /// </summary>
    /// <param name="path">
    /// The file path of the RINEX file to load.  
    /// </param>
    public object Load(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }

        // The file stream is closed when parsing returns, so the reader must not hold on to it.
        using (var stream = new FileStream(path,
                   FileMode.Open, FileAccess.Read))

        {
            return Parse(stream);
        }
    }

    /// <summary>
    /// Parses a RINEX file from a stream and returns the parsed RINEX message.
    /// </summary>
    /// <param name="stream">The stream containing the RINEX file.</param>
    /// <returns>The parsed RINEX message.</returns>
    public object Parse(Stream stream)
    {
        using (var reader = new StreamReader(stream))
        {
            FileMajorVersionFromHeader(reader, out var versionNumber, out var versionTypeLine);
            // Version 3 and any other version give null. The observation file type is passed
            // whatever the file holds.
            return versionNumber switch
            {
                2 => V2Parser.Parse(reader, FileType.Observation, versionTypeLine),
                4 => V4Parser.Parse(reader, FileType.Observation, versionTypeLine),
                _ => null,
            };
        }
    }
}
