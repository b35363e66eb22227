using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile.AscFile
{
    /// <summary>
    /// A property logged beside a VBB file (a column of a sensor's log): its name as shown and its
    /// values, each at the time (in seconds of the log's own clock) it was logged.
    /// </summary>
    public class AscPropertyDefinition
    {
        public AscPropertyDefinition(string displayName, List<(double time, double value)> timeValues)
        {
            this.DisplayName = displayName;
            this.TimeValues = timeValues ?? new List<(double time, double value)>();
        }

        public string DisplayName { get; }

        public List<(double time, double value)> TimeValues { get; }
    }
}
