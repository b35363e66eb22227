using System.ComponentModel.Composition;
using Caliburn.Micro;
using Melmevo.LabSat.Plugins.Properties;

namespace Melmevo.LabSat.Plugins.VideoSync.ViewModels
{
    /// <summary>
    /// The ViewModel for the VideoSyncPlugin Settings View
    /// </summary>
    [Export]
    public class VideoSyncPluginSettingsViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether to use the Compatibility Mode option or not.
        /// This is when your video file was captured at one frame-rate and is being played back at another.
        /// </summary>
        /// <value><c>true</c> if compatibility mode; otherwise, <c>false</c>.</value>
        public bool CompatibilityMode
        {
            get
            {
                return Settings.Default.VideoCompatibilityMode;
            }

            set
            {
                // The setting is written and saved on every change, so it persists without a
                // separate save step. Notifying first updates the view even if Save throws.
                Settings.Default.VideoCompatibilityMode = value;
                NotifyOfPropertyChange(() => this.CompatibilityMode);
                Settings.Default.Save();
            }
        }
    }
}
