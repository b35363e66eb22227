namespace Melmevo.VBox.Setup.AddIn
{
    using System;
    using System.AddIn;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Windows;
    using Melmevo.Core;
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup.AddIn.AddInView;

    /// <summary>
    /// The host's module finder: its connect view finds the unit on a port through a ModuleSetup
    /// made to discover units, and hands the unit to the host, which loads the module add-in
    /// (<see cref="ModuleAddIn"/>) in the unit's plug-in folder, the folder named after the unit's
    /// module definition.
    /// </summary>
    [AddIn("VBOX Setup Module Finder")]
    public class ModuleFinderAddIn : MelmevoModuleFinderAddInView
    {
        private HostObject host;

        private ModuleSetup moduleSetup;

        /// <summary>A new connect view over the finder's ModuleSetup each time the host shows it.</summary>
        public override FrameworkElement ConnectView => new ConnectModuleSetupView { DataContext = this.moduleSetup };

        public override void Initialise(HostObject hostObj, string pluginFolder, string moduleDefinitionsXmlFile)
        {
            // ModuleSetup reaches the dispatcher through the Application, which the add-in's own
            // domain has not got
            if (Application.Current == null)
            {
                new Application();
            }

            this.host = hostObj;
            this.moduleSetup = new ModuleSetup(string.Empty, true) { ModulesDefinitionFile = moduleDefinitionsXmlFile };
            this.moduleSetup.ModuleDiscovered += this.OnModuleDiscovered;
        }

        public override void Shutdown()
        {
            this.moduleSetup.Port.Close();
        }

        /// <summary>
        /// Closes the port for the module add-in to open, and asks the host to load the unit's
        /// module; false (no definition or no module for the unit) makes ModuleSetup say so.
        /// </summary>
        private bool OnModuleDiscovered(object sender, EventArgs e)
        {
            ModuleDefinition definition = Modules.List.FirstOrDefault(m => m.UnitType == this.moduleSetup.UnitInfo.UnitType);
            var port = this.moduleSetup.Port;
            port.Close();
            return definition != null
                && this.host.LoadModule(port.Name, definition.MelmevoName, new ObjectHandle(this.moduleSetup.UnitInfo), this.moduleSetup.DetectedProtocolType.ToString(), (int)port.BaudRate);
        }
    }
}
