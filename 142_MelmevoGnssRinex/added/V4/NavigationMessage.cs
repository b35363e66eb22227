namespace Melmevo.Gnss.Rinex.V4;

/// <summary>
/// A version 4 navigation file: header fields and its records.
/// </summary>
public class NavigationMessage : Rinex.NavigationMessage
{
    public string ReceiverNumber;
    public string Type;
    public string Version;
    public int LeapSeconds;
    public int? DeltaLeapSeconds;
    public int? ContinuousWeekNumberSince1980_01_06;
    public int? RespectiveDayNumber;
    public int? MergedFilesCount;
    public string DigitalObjectIdentifier;
    public List<NavigationMessageRecord> NavigationMessageRecords = new List<NavigationMessageRecord>();
}
