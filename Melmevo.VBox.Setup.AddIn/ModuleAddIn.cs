namespace Melmevo.VBox.Setup.AddIn
{
    using System;
    using System.AddIn;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Runtime.Remoting;
    using System.Windows;
    using Melmevo.Comms.Serial;
    using Melmevo.Comms.Serial.ComPort;
    using Melmevo.DataSource;
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup.AddIn.AddInView;

    /// <summary>
    /// The module of the unit that the finder found: a ModuleSetup composed with the device modules
    /// and setup UIs of the unit's plug-in folder (as the set-up program composes its own) connects
    /// with the unit information and protocol that the finder read, and shows the module's view,
    /// or the connect view while it has none.
    /// </summary>
    [AddIn("VBOX Setup Module")]
    public class ModuleAddIn : MelmevoModuleAddInView
    {
        private HostObject host;

        private ModuleSetup moduleSetup;

        private CompositionContainer container;

        private string errorMessage;

        public override FrameworkElement ModuleView => new ViewSelector { DefaultView = new ConnectModuleSetupView(), DataContext = this.moduleSetup };

        public override string ErrorMessage => this.errorMessage;

        public override void Initialise(HostObject hostObj)
        {
            // ModuleSetup reaches the dispatcher through the Application, which the add-in's own
            // domain has not got
            if (Application.Current == null)
            {
                new Application();
            }

            this.host = hostObj;
        }

        public override void LoadPlugin(string comPort, string pluginFolder, string moduleDefinitionsXmlFile, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            try
            {
                var port = new ComPort(comPort) { BaudRate = (SerialBaudRate)baudRate };
                this.moduleSetup = new ModuleSetup(port)
                {
                    ModulesDefinitionFile = moduleDefinitionsXmlFile,
                    UnitInfo = (UnitInformation)unitInformation.Unwrap(),
                    DetectedProtocolType = (ProtocolTypes)Enum.Parse(typeof(ProtocolTypes), protocolType),
                };

                // the modules import this ModuleSetup by name, and it imports the modules and views
                this.container = new CompositionContainer(new DirectoryCatalog(pluginFolder, "Melmevo.*.dll"));
                this.container.ComposeParts(this.moduleSetup);
                port.Open();
                this.moduleSetup.GetModule.Execute(null);
            }
            catch (Exception e)
            {
                this.errorMessage = e.Message;
            }
        }

        public override void Shutdown()
        {
            this.moduleSetup?.Disconnect.Execute(false);
            this.container?.Dispose();
        }
    }
}
