/*
 * Builds an offline-only GalviVan module set-up with an unnamed port and serial number zero. It
 * attaches a view model and exposes a centreline view bound to that set-up. Settings are loaded
 * from the first command-line argument recognised as a configuration file. The port is closed when
 * the main window closes.
 */
namespace VDMSTouchCTS
{
    using System;
    using System.Windows;
    using Melmevo.Comms.Serial;
    using Melmevo.DataSource;
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    internal class Vdms
    {
        public CentrelineView View { get; set; }

        public Vdms()
        {
            ComPort port = new ComPort(string.Empty);
            ModuleSetup setup = new ModuleSetup(port);
            setup.UnitInfo.UnitType = (byte)UnitTypes.GalviVan;
            setup.UnitInfo.SubType = '\0';
            setup.UnitInfo.SerialNumber = 0;
            setup.IsOfflineModeOnly = true;
            ViewModel viewModel = new ViewModel(setup, "JP");
            viewModel.InternetSettings.CreateManualSettings(true);
            viewModel.TestSettings.SetIsGateWidthSupported(true);
            try
            {
                // Any exception from attaching the view model is ignored, and the view is still
                // built.
                setup.Module = viewModel;
            }
            catch
            {
            }

            this.View = new CentrelineView();
            this.View.DataContext = setup;
            this.View.ApplyButtonVisibility = Visibility.Hidden;
            UnitInformation unitInfo = new UnitInformation();
            // The first element is the executable's own path, and it is checked like any other
            // argument.
            foreach (string fileName in Environment.GetCommandLineArgs())
            {
                if (ConfigurationFiles.IsValidConfigurationFile(fileName, ref unitInfo))
                {
                    viewModel.LoadSettings.Execute(fileName);
                    break;
                }
            }

            Application.Current.MainWindow.Closing += (s, e) =>
                port.ClosePortAndCleanup();
        }
    }
}
