namespace Melmevo.SetupUI
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using Melmevo.Comms.Serial;

    /// <summary>
    /// The program's start (App.xaml.cs holds no Startup handler): shows the splash screen,
    /// composes ModuleSetup with the device modules and setup UIs through MEF, then waits for the
    /// port list; <c>Port_PropertyChanged</c> then shows the dialog with the connect view.
    /// </summary>
    public partial class App
    {
        /// <summary>The container that holds the imported ModuleSetup and its modules and views.</summary>
        private CompositionContainer container;

        /// <summary>Starts the program.</summary>
        /// <param name="e">Start-up arguments.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.ShowSplashScreen();

            // ModuleSetup's importing constructor takes the program's port under the name "ComPort".
            this.container = new CompositionContainer(SetupCatalogue.Create(AppDomain.CurrentDomain.BaseDirectory, GetPluginFolder()));
            this.container.ComposeExportedValue<ComPort>("ComPort", this.Port);
            this.container.ComposeParts(this);

            this.Port.PropertyChanged += this.Port_PropertyChanged;
            this.Port.GetSerialPorts.Execute(null);
        }

        /// <summary>Releases the composed parts.</summary>
        /// <param name="e">Exit arguments.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            this.container?.Dispose();
            base.OnExit(e);
        }
    }
}
