using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using QuaneniaSoftware.Windows.Themes;
using QuaneniaSoftware.Windows.Themes.Generation;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.Web;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : Application
    {
        #region Fields
        private SplashScreen splashScreen;
        private bool _contentLoaded;
        #endregion

        #region Methods

        protected override void OnStartup(StartupEventArgs e)
        {
            this.splashScreen = new SplashScreen("images/splashscreen.png");
            this.splashScreen.Show(false);
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                File.Delete(ex.Filename);
                var installedConfigFile = ex.Filename + ".InstalledSettings";
                if (File.Exists(installedConfigFile))
                {
                    File.Copy(installedConfigFile, ex.Filename, true);
                }
            }

            ThemeManager.BeginUpdate();
            try
            {
                ThemeManager.RegisterThemeDefinition(
                    new ThemeDefinition("RL")
                    {
                        BaseColorBlue = System.Windows.Media.Color.FromArgb(18, 0, 61, 125),
                        StatusBarBackgroundKind = StatusBarBackgroundKind.Black,
                        ButtonCornerRadius = 0d,
                        CheckBoxCornerRadius = 0d,
                        ToolBarButtonCornerRadius = 0d
                    }
                );
                ThemeManager.AreNativeThemesEnabled = true;
                ThemeManager.CurrentTheme = "RL";
            }
            finally
            {
                ThemeManager.EndUpdate();
            }

            // Logging
            IRLLogger logger = RLLogger.GetLogger();
            logger.AddProvider(new ExceptionSerialization() { AutoUploadAfterSeconds = 5 });
            logger.Initialize("RL", true, 0, false);
            logger.LogUnhandledExceptions();

            // WPF - Set xml:lang for all controls to the current culture (en-GB, de-DE etc)
            // Necessary for automatic language support within WPF controls
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            ViewModelLocator locator = new ViewModelLocator();
            locator.Register();

            ((ApplicationService)Core.ViewModelLocator.Get<IApplicationService>()).StartupEventArgs = e;
            Core.ViewModelLocator.Messenger.Initialise();

            base.OnStartup(e);

            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() =>
            {
                this.MainWindow = new MainWindowView(e);
                this.MainWindow.Loaded += MainWindow_Loaded;
                this.MainWindow.WindowState = global::Melmevo.SatGen.Properties.Settings.Default.Maximised ? WindowState.Maximized : WindowState.Normal;
                this.MainWindow.Show();
            }));
        }

        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator locator = new ViewModelLocator();
            locator.Unregister();

            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                var tempConfigFile = config.FilePath + ".Temp";
                config.SaveAs(tempConfigFile, ConfigurationSaveMode.Full, true);
            }
            catch (ConfigurationErrorsException ex)
            {
                var badConfigFile = ex.Filename;
                var tempConfigFile = badConfigFile + ".Temp";
                if (File.Exists(badConfigFile))
                {
                    File.Delete(badConfigFile);
                    if (!string.IsNullOrEmpty(tempConfigFile) && File.Exists(tempConfigFile))
                    {
                        File.Copy(tempConfigFile, badConfigFile, true);
                    }
                }
            }

            base.OnExit(e);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.MainWindow.Loaded -= MainWindow_Loaded;
            this.splashScreen?.Close(TimeSpan.FromSeconds(1.0));
            this.splashScreen = null;

            Task.Run(() =>
            {
                bool incorrectCredentials = false;
                MessageResult? result = null;

                // Get Proxy information
                Web.ProxyHelper.ProxyInfo proxyInfo = Web.ProxyHelper.GetProxy(null, null);

                // Check if the Proxy requires credentials
                while (proxyInfo.IsProxyEnabled && !proxyInfo.IsConnected)
                {
                    // Get user's credentials
                    string? username = null;
                    string? encryptedPassword = null;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProxyCredentialsWindow dialog = new(proxyInfo.Server)
                        {
                            Owner = this.MainWindow,
                            IncorrectCredentials = incorrectCredentials
                        };
                        dialog.ShowDialog();
                        result = dialog.Result;
                        if (result == MessageResult.OK)
                        {
                            username = dialog.UserName;
                            encryptedPassword = dialog.Password;
                        }
                    });

                    if (result != MessageResult.OK)
                    {
                        break;
                    }

                    proxyInfo = Web.ProxyHelper.GetProxy(username, encryptedPassword);
                    incorrectCredentials = true;
                }

                // Restart Application
                if (result == MessageResult.OK && incorrectCredentials)
                {
                    string? processModule = Process.GetCurrentProcess().MainModule?.FileName;
                    if (!string.IsNullOrEmpty(processModule))
                    {
                        _ = Process.Start(processModule);
                        Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
                    }
                }
            });
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            RLLogger.GetLogger().LogException(e.Exception, false);
            Core.ViewModelLocator.Messenger.ShowException(e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.4.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            base.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);

            System.Uri resourceLocater = new System.Uri("/Melmevo.SatGen;component/app.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.4.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            Melmevo.SatGen.App app = new Melmevo.SatGen.App();
            app.InitializeComponent();
            app.Run();
        }
        #endregion
    }
}
