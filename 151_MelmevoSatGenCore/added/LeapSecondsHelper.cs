using System.Globalization;
using Melmevo.Geodetics;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The leap-second table the program uses: the published one with the user's own leap seconds
    /// (IApplicationSettings.CustomLeapSeconds) added, and the text form those are stored in.
    /// </summary>
    public static class LeapSecondsHelper
    {
        /// <summary>The published leap seconds with the custom ones from the settings.</summary>
        public static LeapSeconds GetLeapSeconds()
        {
            List<LeapSecond> custom = ViewModelLocator.Settings?.CustomLeapSeconds;
            if (custom == null || custom.Count == 0)
            {
                return LeapSeconds.Default;
            }

            return new LeapSeconds(LeapSeconds.Default.List.Where(l => custom.All(c => c.Date != l.Date)).Concat(custom));
        }

        /// <summary>
        /// Reads the stored custom leap seconds: one "yyyy-MM-dd total value" entry a line. Null or empty gives an
        /// empty list; a line that does not read is skipped.
        /// </summary>
        public static List<LeapSecond> LoadCustomLeapSeconds(string stored)
        {
            var result = new List<LeapSecond>();
            if (string.IsNullOrEmpty(stored))
            {
                return result;
            }

            foreach (string line in stored.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(' ');
                if (parts.Length == 3
                    && DateTime.TryParseExact(parts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime date)
                    && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int total)
                    && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    result.Add(new LeapSecond(DateTime.SpecifyKind(date, DateTimeKind.Utc), total, value));
                }
            }

            return result;
        }

        /// <summary>The text form that <see cref="LoadCustomLeapSeconds"/> reads; null or empty gives "".</summary>
        public static string SaveCustomLeapSeconds(List<LeapSecond> leapSeconds)
        {
            if (leapSeconds == null || leapSeconds.Count == 0)
            {
                return string.Empty;
            }

            return string.Join("\n", leapSeconds.Select(l => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd} {1} {2}", l.Date, l.Total, l.Value)));
        }
    }
}
