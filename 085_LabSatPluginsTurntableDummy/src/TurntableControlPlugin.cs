/*
 * Exported as an IPlugin so MEF can discover it, the plugin is named and flagged as offering
 * settings but neither record nor replay.
 */
using System.ComponentModel.Composition;

using Melmevo.LabSat.Plugins;

using LabSat.Plugins.Turntable.Dummy.ViewModels;

namespace LabSat.Plugins.Turntable.Dummy
{
    [Export(typeof(IPlugin))]
    public class TurntableControlPlugin: AbstractPlugin
    {
        /// <summary>
        /// MEF must resolve the exported settings view model before calling this constructor.
        /// </summary>
        [ImportingConstructor]
        public TurntableControlPlugin(TurntableControlPluginSettingsViewModel settings)
        {
            Name = "Turntable Control";

            HasSettings = true;
            Settings = settings;
            SupportsRecord = false;
            SupportsReplay = false;
        }
    }
}
