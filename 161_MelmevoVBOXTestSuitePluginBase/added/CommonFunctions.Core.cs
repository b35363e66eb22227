using System.Globalization;
using System.IO;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class CommonFunctions
    {
        /// <summary>The sample between two samples at a time, each channel's value taken on the straight line between theirs.</summary>
        public Sample GetInterpolatedSample(Sample lowerEnd, Sample higherEnd, TimeSeconds time)
        {
            return lowerEnd.GetInterpolatedSample(higherEnd, time);
        }

        /// <summary>
        /// The audio file of a file session tagged at a time: "&lt;log name&gt;_&lt;time of day&gt;.WAV"
        /// beside the log, the time written as the system culture writes it (else the user
        /// interface's, else the invariant one's) without its last digit and colons, as the
        /// session manager names them. Null for a session that is not a file.
        /// </summary>
        public string GetAudioFileName(double utcTimeIncludingDay, SampleInfo info)
        {
            string fileName = info?.CurrentFileName;
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string directory = Path.GetDirectoryName(fileName) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(fileName);
            string first = AudioFileName(CultureInfo.CurrentCulture, utcTimeIncludingDay, name, directory);
            if (File.Exists(first))
            {
                return first;
            }
            foreach (CultureInfo culture in new[] { CultureInfo.CurrentUICulture, CultureInfo.InvariantCulture })
            {
                string other = AudioFileName(culture, utcTimeIncludingDay, name, directory);
                if (File.Exists(other))
                {
                    return other;
                }
            }
            return first;
        }

        private static string AudioFileName(CultureInfo culture, double utcTimeIncludingDay, string name, string directory)
        {
            string utcTime = ((TimeSeconds)utcTimeIncludingDay).GetUtcTimeWithoutDay().ToString(culture);
            utcTime = utcTime.Substring(0, utcTime.Length - 1).Replace(":", string.Empty);
            return Path.Combine(directory, name + "_" + utcTime + ".WAV");
        }
    }

    public abstract partial class PluginViewModelBase
    {
        /// <summary>The extension of the VBO files that surveyed lanes are saved as.</summary>
        protected const string VBOFileExtension = ".vbo";
    }
}
