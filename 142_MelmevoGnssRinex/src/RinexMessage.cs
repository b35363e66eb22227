namespace Melmevo.Gnss.Rinex;

/// <summary>
/// Header fields shared by every RINEX file kind, and equality over them.
/// </summary>
public class RinexMessage : IEquatable<RinexMessage>
{
    /// <summary>
    /// RINEX Format Version
    /// </summary>
    public double FormatVersion;

    /// <summary>
    /// File Type OBSERVATION, NAVIGATION etc
    /// </summary>
    public FileType FileType;

    /// <summary>
    /// Program name
    /// </summary>
    public string? CreatingProgram;

    /// <summary>
    /// Organisation name
    /// </summary>
    public string? CreatingOrganisation;

    /// <summary>
    /// The date at which the file was created
    /// </summary>
    public DateTime? CreationDate;

    /// <summary>
    /// Comments.
    /// </summary>
    public List<string> Comments = new List<string>();

    public bool Equals(RinexMessage? other)
    {
        // A subclass instance never equals a base instance, even when the shared fields match.
        if (other == null || GetType() != other.GetType())
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Comments are compared in order, so the same lines in another order are not equal.
        return FormatVersion.Equals(other.FormatVersion)
            && FileType.Equals(other.FileType)
            && string.Equals(CreatingProgram, other.CreatingProgram)
            && string.Equals(CreatingOrganisation, other.CreatingOrganisation)
            && CreationDate.Equals(other.CreationDate)
            && Comments.SequenceEqual(other.Comments);
    }
}
