using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// The check that a program with plug-ins runs at start: the updates found, and whether the
    /// running version is new since the last start (its release notes are then shown).
    /// </summary>
    public partial class SoftwareUpdateChecker
    {
        private readonly string appStorageFolderName;

        /// <param name="internalTesting">true while the catalogue is a test catalogue (kept for the caller; the catalogue address decides).</param>
        /// <param name="appStorageFolderName">The program's folder under the user's application data, where the last version started is kept.</param>
        public SoftwareUpdateChecker(string softwareId, Version currentVersion, string title, List<IUpdaterCompatiblePlugin> localPlugins, bool internalTesting, string appStorageFolderName)
            : this(softwareId, currentVersion, title, localPlugins)
        {
            this.appStorageFolderName = appStorageFolderName;
        }

        /// <summary>
        /// Runs <see cref="CheckUpdatesAsync"/> and gives its lists in one result. Callers pass "" as the argument.
        /// </summary>
        public Task<SoftwareUpdateInfo> CheckUpdatesAsync2(string reserved)
        {
            var completion = new TaskCompletionSource<SoftwareUpdateInfo>();
            CheckUpdatesAsync((software, settings, help) => completion.SetResult(new SoftwareUpdateInfo
            {
                SoftwareUpdateResult = software,
                SettingsUpdateResult = settings,
                HelpContentUpdateResult = help,
                HasNewReleaseNotes = IsFirstStartOfThisVersion(),
            }), reserved);
            return completion.Task;
        }

        /// <summary>True once per version: the version started is stored in the program's application data folder.</summary>
        private bool IsFirstStartOfThisVersion()
        {
            if (string.IsNullOrEmpty(appStorageFolderName))
            {
                return false;
            }

            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melmevo", appStorageFolderName);
                string file = Path.Combine(folder, "LastVersionStarted.txt");
                string last = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
                if (last == currentVersion.ToString())
                {
                    return false;
                }

                Directory.CreateDirectory(folder);
                File.WriteAllText(file, currentVersion.ToString());
                return last != null;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
