/*
 * Empty settings view model, exported under its own type so the plugin's constructor can import
 * it.
 */
namespace LabSat.Plugins.Turntable.Dummy.ViewModels
{
    using System.ComponentModel.Composition;

    [Export]
    public class TurntableControlPluginSettingsViewModel
    {
        public TurntableControlPluginSettingsViewModel()
        {

        }
    }
}
