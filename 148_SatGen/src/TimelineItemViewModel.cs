/*
 * Holds the shared state and text formatting for the timeline row types: elapsed and simulation
 * time, waypoint ID, display texts, and selection and validity flags. Subclasses set these in
 * their constructors through the protected setters and use the helpers to build display strings
 * from localised or looked-up text. JoinLines is the common last step, dropping empty pieces and
 * trimming each resulting line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.SatGen.Core;

//Class for common properties and functions of the timeline entry view models.
internal abstract class TimelineItemViewModel : Melmevo.SatGen.BaseViewModel
{
    #region Constructors

    /// <summary>
    /// Texts start empty rather than null, so ShowDescription and ShowState stay false until a
    /// subclass sets text; rows are selectable and valid unless a subclass changes that.
    /// </summary>
    protected TimelineItemViewModel()
    {
        HeaderDisplayText = string.Empty;
        DescriptionDisplayText = string.Empty;
        StateDisplayText = string.Empty;

        CanSelect = true;
        IsValid = true;
    }

    #endregion Constructors

    #region Properties

    public double? ElapsedTime { get; protected set; }

    public int? WaypointID { get; protected set; }

    public DateTime SimulationTime { get; protected set; }

    public string HeaderDisplayText { get; protected set; }

    public string DescriptionDisplayText { get; protected set; }

    public string StateDisplayText { get; protected set; }

    public bool IsStartOfSimulation { get; protected set; }

    public bool IsEndOfSimulation { get; protected set; }

    public bool CanSelect { get; protected set; }

    public bool IsSelected { get; protected set; }

    public bool IsValid { get; protected set; }

    public bool ShowDescription => !string.IsNullOrEmpty(DescriptionDisplayText);

    public bool ShowState => !string.IsNullOrEmpty(StateDisplayText);

    public bool SatellitesChanged { get; protected set; }

    #endregion Properties

    #region Private Methods

    protected virtual string GetSatelliteChangesText(int activeSatelliteCount)
    {
        // Returns empty text unless a subclass has already set SatellitesChanged; the second
        // format argument is non-empty only for counts above 1.
        if (SatellitesChanged)
        {
            return string.Format(ViewModelLocator.Localisation.GetString("SatellitesInView"), activeSatelliteCount, (activeSatelliteCount > 1 ? " including: BlueSky signal" : string.Empty));
        }

        return string.Empty;
    }

    protected string FormatSimulationTime(bool includeElapsedTime = true)
    {
        // The elapsed seconds sit between two looked-up strings; a null ElapsedTime concatenates
        // as empty text.
        string elapsedTimeText = includeElapsedTime
            ? StringLookup.LookupString(21629) + ElapsedTime + StringLookup.LookupString(24511)
            : string.Empty;

        return SimulationTime.ToString(StringLookup.LookupString(20631)) + StringLookup.LookupString(20684) + elapsedTimeText;
    }

    protected string FormatDuration(TimeSpan duration, bool includePrefix, bool abbreviated)
    {
        List<string> parts = new List<string>();
        string separator = StringLookup.LookupString(24467);
        string pluralSuffix = StringLookup.LookupString(24573);

        // Hours come from TotalHours truncated to int, so days fold into hours, while minutes and
        // seconds use the component values; zero parts are skipped and milliseconds are ignored.
        // Example: 2 h 5 min 0 s gives an hours part and a minutes part and no seconds part.
        if (duration.TotalHours >= 1)
        {
            string unit = abbreviated ? StringLookup.LookupString(24574) : StringLookup.LookupString(24558);
            // The plural suffix is added only to full unit names, and only when the amount is
            // above 1.
            string suffix = !abbreviated && duration.TotalHours > 1 ? pluralSuffix : string.Empty;
            parts.Add($"{(int)duration.TotalHours}{separator}{unit}{suffix}");
        }

        if (duration.Minutes > 0)
        {
            string unit = abbreviated ? StringLookup.LookupString(24522) : StringLookup.LookupString(24563);
            string suffix = !abbreviated && duration.Minutes > 1 ? pluralSuffix : string.Empty;
            parts.Add($"{duration.Minutes}{separator}{unit}{suffix}");
        }

        if (duration.Seconds > 0)
        {
            string unit = abbreviated ? StringLookup.LookupString(24573) : StringLookup.LookupString(24526);
            string suffix = !abbreviated && duration.Seconds > 1 ? pluralSuffix : string.Empty;
            parts.Add($"{duration.Seconds}{separator}{unit}{suffix}");
        }

        // Durations under one second leave no parts, so the result is just the optional prefix.
        return (includePrefix ? StringLookup.LookupString(24513) : string.Empty) + string.Join(separator, parts);
    }

    protected string JoinLines(string[] lines)
    {
        // Null or empty entries are dropped before joining; splitting on Environment.NewLine then
        // lets each line be trimmed on its own.
        string[] splitLines = string.Join(StringLookup.LookupString(24528), lines.Where(line => !string.IsNullOrEmpty(line)))
            .Split(Environment.NewLine, StringSplitOptions.None);

        return string.Join(Environment.NewLine, splitLines.Select(line => line.Trim((char)ResourceArrays.GetInt32(98)).Trim()));
    }

    #endregion
}
