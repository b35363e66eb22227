namespace VBOXTestSuite
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;

    /// <summary>
    /// The composition of the host's imports (the test plug-ins' view models and views, the screen
    /// capture provider) over the Plugins folder beside the program.
    /// </summary>
    public partial class HostWindowViewModel
    {
        private CompositionContainer pluginContainer;

        private void InitialiseMEFCatalog()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, App.PluginFolderName);
            this.pluginContainer = new CompositionContainer(PluginCatalog.Create(folder));
            this.pluginContainer.ComposeParts(this);
        }
    }
}
