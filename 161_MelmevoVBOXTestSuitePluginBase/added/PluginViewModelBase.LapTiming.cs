using System.Windows.Input;
using Melmevo.Core.Win;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        private ICommand configurationChangedCommand;

        /// <summary>Whether the plug-in's test settings are complete enough for a test to run; they are unless the plug-in says.</summary>
        protected internal virtual bool TestSettingsReady => true;

        /// <summary>Whether the host offers the plug-in's settings command; it does unless the plug-in says.</summary>
        public virtual bool ShowSettingsCommand => true;

        /// <summary>Tells the plug-in's service that its configuration changed (the grids and graphs are made again).</summary>
        public ICommand ConfigurationChangedCommand => configurationChangedCommand ??= new MelmevoCommand(_ => RaiseConfigurationChanged());
    }
}
