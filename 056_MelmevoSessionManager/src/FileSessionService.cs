using System;
using System.Globalization;
using System.IO;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Service to manage file session.
    /// </summary>
    public class FileSessionService
    {
        /// <summary>
        /// Get the WAV file name attached with the VBO log file based on culture
        /// </summary>
        /// <param name="session">The current file session</param>
        /// <param name="utcTimeIncludingDay">Time for which wav file name is required.</param>
        /// <param name="systemculture"></param>
        /// <returns></returns>
        public string GetAudioFileName(IFileSession session, double utcTimeIncludingDay, System.Globalization.CultureInfo systemculture)
        {
            var directory = Path.GetDirectoryName(session.CurrentFileName);
            var filenamewithoutExtension = Path.GetFileNameWithoutExtension(session.CurrentFileName);

            // The name depends on how the culture formats time, so the system culture is tried
            // first, then the UI culture, then the invariant culture.
            string name1 = ComputeAudioFileName(systemculture, utcTimeIncludingDay, filenamewithoutExtension, directory);
            if (!File.Exists(name1))
            {
                var name2 = ComputeAudioFileName(CultureInfo.CurrentUICulture, utcTimeIncludingDay, filenamewithoutExtension, directory);
                if (File.Exists(name2))
                    name1 = name2;
                else
                {
                    // At last try with invariant culture
                    var name3 = ComputeAudioFileName(CultureInfo.InvariantCulture, utcTimeIncludingDay, filenamewithoutExtension, directory);
                    if (File.Exists(name3))
                        name1 = name3;
                }
            }

            // When no candidate exists, the system-culture path is returned anyway, so callers
            // must check that the file exists.
            return name1;

            static string ComputeAudioFileName(CultureInfo culture, double utcTimeIncludingDay, string filenamewithoutExtension, string directory)
            {
                // Only the time of day is used, since the day count is not part of the audio file
                // name.
                string utctime = ((TimeSeconds)utcTimeIncludingDay).GetUtcTimeWithoutDay().ToString(culture);
                // The last character of the formatted time is dropped and colons are removed,
                // giving "<log name>_<time>.WAV".
                utctime = utctime.Substring(0, utctime.Length - 1);
                utctime = utctime.Replace(":", "");
                string filename = filenamewithoutExtension + "_" + utctime + ".WAV";
                return Path.Combine(directory, filename);
            }
        }
    }
}
