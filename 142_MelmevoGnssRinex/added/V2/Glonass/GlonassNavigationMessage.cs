namespace Melmevo.Gnss.Rinex.V2.Glonass;

/// <summary>
/// A version 2 GLONASS navigation file: header values and its records.
/// </summary>
public class GlonassNavigationMessage : NavigationMessage
{
    /// <summary>Reference date of the system time correction.</summary>
    public DateTime CorrectionReferenceDate { get; set; }

    /// <summary>Correction to system time (-TauC) [s].</summary>
    public double SystemTimeCorrection { get; set; }

    public int LeapSeconds { get; set; }

    public List<GlonassNavigationMessageRecord> Records { get; set; } = new List<GlonassNavigationMessageRecord>();
}
