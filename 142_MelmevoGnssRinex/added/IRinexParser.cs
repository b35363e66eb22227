namespace Melmevo.Gnss.Rinex;

/// <summary>
/// Reads a RINEX file whose version line may already have been read (then passed in).
/// </summary>
public interface IRinexParser
{
    object Parse(StreamReader reader, FileType fileType = FileType.Unknown, string rinexVersionTypeHeaderString = null);
}
