/*
 * MEF-exported plugin that supports replay only. Its importing constructor links the plugin and
 * its view model to each other. LoadVideoFile passes the data file named in VideoSyncAPIParams to
 * that view model.
 */
using System.ComponentModel.Composition;
using System.IO;
using Melmevo.LabSat.Plugins.Extensions;
using Melmevo.LabSat.Plugins.Model.APIParams;
using Melmevo.LabSat.Plugins.Views;
using Melmevo.LabSat.Plugins.VideoSync.ViewModels;
using NLog;
using Melmevo.LabSat.Library;

namespace Melmevo.LabSat.Plugins.VideoSync
{
    /// <summary>
    /// Export attribute for the AbstractPlugin class, required for MEF plug-in discovery.
    /// </summary>
    [Export(typeof(IPlugin))]
    public class VideoSyncPlugin : AbstractPlugin
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Initializes a new instance of the VideoSyncPlugin class.
        /// </summary>
        [ImportingConstructor]
        public VideoSyncPlugin(VideoSyncPluginSettingsViewModel settings, VideoSyncPluginViewModel vm)
        {
            //set the settings properties
            this.Name = "Video Sync";
            // Replay support is the only capability enabled; record is off and no settings are
            // offered.
            this.SupportsRecord = false;
            this.HasSettings = false;
            this.SupportsReplay = true;
            // Replay holds the view model, and the back-reference gives the view model access to
            // this plugin.
            this.Replay = vm;
            vm.Plugin = this;
        }

        public void LoadVideoFile()
        {
            // Nothing happens while the plugin is disabled; a missing file is logged and ignored.
            if (!Enabled) return;
            if (!File.Exists(VideoSyncAPIParams.FileName))
            {
                Logger.Debug(string.Format("VideoSyncAPIParams error - FileName: {0} does not exist.", VideoSyncAPIParams.FileName));
                return;
            }

            // The cast relies on Replay still holding the view model assigned in the constructor.
            var vm = (VideoSyncPluginViewModel)Replay;
            vm.LoadDataFile(VideoSyncAPIParams.FileName);
            Logger.Debug("VideoSyncAPIParams set - FileName: " + VideoSyncAPIParams.FileName);
        }
    }
}
