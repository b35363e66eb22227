namespace Melmevo.SetupUI
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using NLog;
    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;
    using Melmevo.Utilities;

    /// <summary>Interaction logic for App.xaml</summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        /// <summary>Logger for this class.</summary>
        private static NLog.Logger NLogLogger = LogManager.GetCurrentClassLogger();

        /// <summary>Thread event for Splash Screen.</summary>
        private AutoResetEvent splashCloseEvent = new AutoResetEvent(false);

        /// <summary>The imported module setup.</summary>
        private ModuleSetup moduleSetup;

        /// <summary>The serial port.</summary>
        private ComPort port;

        /// <summary>The splash screen.</summary>
        private SplashScreen splashScreen;

        /// <summary>
        /// Initializes a new instance of the <see cref="App" /> class.
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets ModuleSetup property.
        /// </summary>
        [Import(typeof(ModuleSetup))]
        public ModuleSetup ModuleSetup
        {
            get
            {
                return this.moduleSetup;
            }

            set
            {
                this.moduleSetup = value;
                this.PropertyChanged.Raise(() => this.ModuleSetup);
            }
        }

        /// <summary>Gets or sets Port.</summary>
        public ComPort Port
        {
            get
            {
                if (this.port == null)
                {
                    // The port is created lazily with an empty name; "ComPorts" is raised so
                    // bindings reread the port list once it exists.
                    this.port = new ComPort(string.Empty);
                    OnNotify("ComPorts");
                }

                return this.port;
            }

            set
            {
                this.port = value;
                this.PropertyChanged.Raise(() => this.Port);
            }
        }

        #region Methods

        /// <summary>Called when Port has changed.</summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event parameters.</param>
        private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "ComPorts"))
            {
                // A "ComPorts" change may arrive while port details or the port list are still
                // refreshing; the list is incomplete then, so wait for a later notification.
                if (this.Port.IsRefreshingPortDetails || this.Port.IsRefreshingPortsList)
                {
                    return;
                }

                // Unhooked before the dialog is shown, so a later "ComPorts" change cannot build
                // and show a second dialog.
                this.Port.PropertyChanged -= new PropertyChangedEventHandler(this.Port_PropertyChanged);

                // Set requested port
                string[] arguments = Environment.GetCommandLineArgs();
                // Only arguments beginning with "COM" are treated as port requests, and each must
                // exactly match a listed port name; an unmatched argument is ignored. If several
                // match, the last one wins.
                foreach (string argument in arguments.Where(a => a.StartsWith("COM")))
                {
                    foreach (AvailablePort port in this.Port.ComPorts)
                    {
                        NLogLogger.Debug("{0} {1}", port.Name, port.IsAvailable ? "is available" : "in use");
                        if (string.Equals(port.Name, argument))
                        {
                            NLogLogger.Debug("Setting requested port to {0}", argument);
                            this.ModuleSetup.RequestedPortName = argument;
                            break;
                        }
                    }
                }

                Show();
            }
        }

        /// <summary>
        /// Shows the main window.
        /// </summary>
        private void Show()
        {
            NLogLogger.Debug("Melmevo.SetupUI.App.Show()");

            // Create an empty dialog.
            GenericEditDialog dialog = new GenericEditDialog();

            // Set dialog's title.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The title uses the product version of this executable, e.g. "Setup 2.1.40" from
            // product name "Setup" and version 2.1.40.x; the revision part is left out.
            dialog.Title = string.Format("{0} {1}.{2}.{3}", info.ProductName, info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart);

            // Set view to dialog
            ViewSelector ViewSelector = new ViewSelector();
            ConnectModuleSetupView defaultView = new ConnectModuleSetupView();
            ViewSelector.DefaultView = defaultView;
            dialog.View = ViewSelector;
            // The dialog binds to the MEF-imported ModuleSetup, so the import must be composed
            // before Show runs or the view has no data.
            dialog.DataContext = ModuleSetup;

            // Wait until dialog is loaded before closing splash screen
            dialog.Loaded += this.OnDialogLoaded;

            // Show dialog
            dialog.Show();
        }

        /// <summary>Show the splash screen while loading.</summary>
        void ShowSplashScreen()
        {
            Task t = new Task((s) =>
            {
                this.splashScreen = new SplashScreen("Images\\SplashScreen.png");
                this.splashScreen.Show(false);
                // The splash runs on its own task and stays open until OnDialogLoaded signals this
                // event, so the main dialog can load without the splash blocking it.
                this.splashCloseEvent.WaitOne(); // block here until we receive the signal to close the splash screen
                this.splashCloseEvent.Dispose();
                // Cleared only after the wait returns, so a second Set from OnDialogLoaded would
                // meet a disposed or null event.
                this.splashCloseEvent = null;
                this.splashScreen.Close(TimeSpan.FromSeconds(0));
                this.splashScreen = null;
            }, "SplashScreen Task");

            t.Start();
        }

        /// <summary>
        /// Called when the dialog is loaded.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event params</param>
        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            GenericEditDialog dialog = (GenericEditDialog)sender;
            // Unhooked so activation and the splash signal happen once, even if the dialog is
            // loaded again.
            dialog.Loaded -= OnDialogLoaded;
            dialog.Activate();

            // Close Spash screen
            this.splashCloseEvent.Set();
        }

        /// <summary>
        /// Gets plugin folder.
        /// </summary>
        /// <returns>plugin folder as a string.</returns>
        private static string GetPluginFolder()
        {
            string executableName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            // The folder is per executable, under common application data: Melmevo\<exe
            // name>\Plugins, so renaming the executable changes where plugins are looked for.
            string folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("Melmevo\\{0}\\Plugins", executableName));
            if (!Directory.Exists(folderName))
            {
                Melmevo.Utilities.Logger.LogMessage("ERROR: Cannot find plugin folder \"" + folderName + "\"");
                // A missing folder is logged and returns null rather than throwing, so callers
                // must handle null.
                return null;
            }

            return folderName;
        }

        /// <summary>Raises the PropertyChanged event.</summary>
        /// <param name="PropertyName">Name of the changed property.</param>
        private void OnNotify(string PropertyName)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(PropertyName));
        }
        #endregion
    }
}
