namespace Melmevo.Gnss.Rinex;

public class RinexWriter
{
    /// <summary>
    /// Writes a RINEX message to a file at the specified path.
    /// </summary>
    /// <param name="filePath">The path of the file to write the message to.</param>
    /// <param name="message">The RINEX message to write.</param>

    public static bool WriteRinexMessageToFile(string filePath, RinexMessage message)
    {
        // Each parent directory level is created in turn before the file is written; the last part
        // is the file name itself.
        var root = Path.GetPathRoot(filePath) ?? string.Empty;
        var folderPath = filePath[root.Length..].Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        if (folderPath.Length > 1)
        {
            for (var i = 0; i < folderPath.Length - 1; i++)
            {
                if (!Directory.Exists(Path.Combine(root, Path.Combine(folderPath[..(i + 1)]))))
                    Directory.CreateDirectory(Path.Combine(root, Path.Combine(folderPath[..(i + 1)])));
            }
        }

        // Only major version 4 is written; 4.01 floors to 4. Any other version returns false
        // without writing.
        var retVal = Math.Floor(message.FormatVersion) switch
        {
            4 => V4.RinexWriter.WriteRinexMessageToFile(filePath, message),
            _ => false,
        };

        return retVal;
    }
}
