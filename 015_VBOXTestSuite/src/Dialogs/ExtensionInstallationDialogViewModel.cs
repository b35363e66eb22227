namespace VBOXTestSuite.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;

    using VBOXTestSuite.Properties;
    using Melmevo.Core;
    using Melmevo.Core.Updater;
    using Melmevo.Core.Win;
    using Melmevo.Utilities;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using MelmevoCommand = Melmevo.Core.MelmevoCommand;

    /// <summary>
    /// The downloader extension installation view model.
    /// </summary>
    [DialogView(typeof(ExtensionInstallationDialog))]
    public class ExtensionInstallationDialogViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The cancel command.
        /// </summary>
        private MelmevoCommand cancelCommand;

        /// <summary>
        /// The callback when shutting down on install.
        /// </summary>
        private Action callBackWhenShuttingDownOnInstall;

        /// <summary>
        /// The download and install command.
        /// </summary>
        private MelmevoCommand downloadAndInstallCommand;

        /// <summary>
        /// The extension available status.
        /// </summary>
        private string extensionAvailableStatus = Resources.Unknown;

        /// <summary>
        /// The download path of the installation file.
        /// </summary>
        private string downloadPath;

        /// <summary>
        /// The dependency items.
        /// </summary>
        private List<DependencyItem> dependencyItems;

        /// <summary>
        /// The open license uri command.
        /// </summary>
        private MelmevoCommand openLicenseUriCommand;

        /// <summary>
        /// Command to open URL.
        /// </summary>
        private MelmevoCommand openSourceUriCommand;

        /// <summary>
        /// The product update identifier.
        /// </summary>
        private readonly CheckForUpdates.Product productUpdateIdentifier;

        /// <summary>
        /// The update check result.
        /// </summary>
        private CheckForUpdates.Result result;

        /// <summary>
        /// The extensions product assembly.
        /// </summary>
        private readonly Assembly containingAssembly;

        /// <summary>
        /// The highlight available version.
        /// </summary>
        private bool highlightAvailableVersion;

        /// <summary>
        /// The button label.
        /// </summary>
        private string updateButtonLabel;

        /// <summary>
        /// The installed version.
        /// </summary>
        private Version installedVersion;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionInstallationDialogViewModel"/> class.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="dependencyPreamble">
        /// The dependency preamble.
        /// </param>
        /// <param name="dependencyItems">
        /// The dependency items.
        /// </param>
        /// <param name="downloadPath">
        /// The download Path.
        /// </param>
        /// <param name="product">
        /// The product.
        /// </param>
        /// <param name="callBackWhenShuttingDownOnInstall">
        /// The call Back When Shutting Down On Install.
        /// </param>
        /// <param name="assembly">
        /// The assembly. The extension assembly.
        /// </param>
        public ExtensionInstallationDialogViewModel(
            string title,
            string dependencyPreamble,
            List<DependencyItem> dependencyItems,
            string downloadPath,
            CheckForUpdates.Product product, 
            Assembly assembly,
            Action callBackWhenShuttingDownOnInstall)
        {
            this.callBackWhenShuttingDownOnInstall = callBackWhenShuttingDownOnInstall;
            this.Title = title;
            this.DependencyPreamble = dependencyPreamble;
            this.dependencyItems = dependencyItems;
            this.downloadPath = downloadPath;
            // Network availability is sampled once here. The link commands do not re-check it
            // later.
            this.HasNetworkConnection = Melmevo.Web.NetworkHelper.InternetAvailable();
            this.productUpdateIdentifier = product;
            this.containingAssembly = assembly;

            // The update check runs in the background. Until it completes, Result is null and the
            // available status stays Unknown.
            Task.Run(
                async () =>
                    {
                        // The assembly-based overload is used only when an extension assembly was
                        // supplied.
                        this.Result =
                            await
                            (assembly != null
                                 ? new CheckForUpdates(product, assembly, title)
                                 : new CheckForUpdates(product, title)).GetAsync();
                    });
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether or not to highlight the available value.
        /// </summary>
        public bool HighlightAvailableVersion
        {
            get
            {
                return this.highlightAvailableVersion;
            }

            private set
            {
                this.highlightAvailableVersion = value;
                this.PropertyChanged.Raise(() => this.HighlightAvailableVersion);
            }
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public CheckForUpdates.Result Result
        {
            get
            {
                return this.result;
            }

            set
            {
                this.result = value;
                // The label depends only on InstalledVersion, so it can be computed before the
                // status fields.
                this.UpdateButtonLabel = this.ComputeUpdateButtonLabel();

                // Three cases: updates found shows the first entry's available version; nothing to
                // do shows the installed version; no result or an empty list shows Unknown.
                if (this.result != null && !this.result.NothingToDo && this.result.AppAndPlugins.Any())
                {
                    this.ExtensionAvailableStatus = this.result?.AppAndPlugins[0]?.AvailableVersion;
                }
                else if (this.result != null && this.result.NothingToDo)
                {
                    this.ExtensionAvailableStatus = this.InstalledVersion.ToString();
                }
                else
                {
                    this.ExtensionAvailableStatus = Resources.Unknown;
                }

                this.HighlightAvailableVersion = this.result != null && !this.result.NothingToDo
                                                 && this.result.AppAndPlugins.Any()
                                                 && (this.InstalledVersion == null
                                                     || this.InstalledVersion.CompareTo(
                                                         Version.Parse(this.result.AppAndPlugins[0].AvailableVersion))
                                                     < 0);
                this.PropertyChanged.Raise(() => this.Result);
            }
        }

        /// <summary>
        /// The compute update button label.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string ComputeUpdateButtonLabel()
        {
            return this.InstalledVersion == null ? Resources.DownloadAndInstall : Resources.Update;
        }

        /// <summary>
        /// Gets or sets update button label.
        /// </summary>
        public string UpdateButtonLabel
        {
            get
            {
                // A null or empty label is recomputed and cached on read, so setting an empty
                // value reverts to the computed label.
                if (string.IsNullOrEmpty(this.updateButtonLabel))
                {
                    return this.updateButtonLabel = this.ComputeUpdateButtonLabel();
                }

                return this.updateButtonLabel;
            }

            set
            {
                this.updateButtonLabel = value;
                this.PropertyChanged.Raise(() => this.UpdateButtonLabel);
            }
        }

        /// <summary>
        /// Gets the dependency preamble.
        /// </summary>
        public string DependencyPreamble { get; private set; }

        /// <summary>
        /// Gets a value indicating whether has network connection.
        /// </summary>
        public bool HasNetworkConnection { get; private set; }

        /// <summary>
        /// Gets the installed version.
        /// </summary>
        private Version InstalledVersion
        {
            get
            {
                // A '*' in the product version becomes 0, so "1.4.*" parses as 1.4.0. new Version
                // throws if the string is otherwise not numeric. Without an assembly this stays
                // null, meaning "not installed".
                return this.installedVersion ?? (this.installedVersion = this.containingAssembly != null
                                                    ? new Version(
                                                        FileVersionInfo.GetVersionInfo(this.containingAssembly.Location).ProductVersion.Replace("*", "0"))
                                                    : null);
            }
        }

        /// <summary>
        /// Gets the extension installed status.
        /// </summary>
        public string ExtensionInstalledStatus
        {
            get
            {
                return this.InstalledVersion == null ? Resources.NotInstalled : this.InstalledVersion.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the extension available status.
        /// </summary>
        public string ExtensionAvailableStatus
        {
            get
            {
                return this.extensionAvailableStatus;
            }

            set
            {
                this.extensionAvailableStatus = value;
                this.PropertyChanged.Raise(() => this.ExtensionAvailableStatus);
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public MelmevoCommand CancelCommand
        {
            get
            {
                return this.cancelCommand
                       ?? (this.cancelCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnCancel, this.CanCancel));
            }
        }

        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        public List<DependencyItem> DependencyItems
        {
            get
            {
                return this.dependencyItems;
            }
        }

        /// <summary>
        /// Gets the download and install command.
        /// </summary>
        public MelmevoCommand DownloadAndInstallCommand
        {
            get
            {
                return this.downloadAndInstallCommand
                       ?? (this.downloadAndInstallCommand = new Melmevo.Core.Win.MelmevoCommand(
                                                                this.OnDownloadAndInstall, this.CanDownloadAndInstall));
            }
        }

        /// <summary>
        /// Gets the open license uri command.
        /// </summary>
        public MelmevoCommand OpenLicenseUriCommand
        {
            get
            {
                return this.openLicenseUriCommand
                       ?? (this.openLicenseUriCommand = new Melmevo.Core.Win.MelmevoCommand(
                                                            this.OnOpenLicenseUri, this.CanOpenLicenseUri));
            }
        }

        /// <summary>
        /// Gets the open source uri command.
        /// </summary>
        public MelmevoCommand OpenSourceUriCommand
        {
            get
            {
                return this.openSourceUriCommand
                       ?? (this.openSourceUriCommand = new Melmevo.Core.Win.MelmevoCommand(
                                                           this.OnOpenSourceUri, this.CanOpenSourceUri));
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; }

        #endregion

        #region Public Events

        /// <summary>
        /// The property changed event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether to cancel.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// True if cancel can execute.
        /// </returns>
        private bool CanCancel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Determines whether to download and install.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// True if download and install command can execute.
        /// </returns>
        private bool CanDownloadAndInstall(object parameter)
        {
            // Allowed while the check is still pending (null Result) or when it found something to
            // install.
            return this.Result == null || !this.Result.NothingToDo;
        }

        /// <summary>
        /// Called when cancel.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void OnCancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }

        /// <summary>
        /// Called when download and install.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void OnDownloadAndInstall(object parameter)
        {
            // With an assembly, the updater is given an empty list of compatible plugins. The
            // callback is passed through in both cases.
            UpdaterWindow updaterWindow = this.containingAssembly != null
                                              ? new UpdaterWindow(
                                                    this.productUpdateIdentifier, this.containingAssembly,
                                                    this.Title, new List<IUpdaterCompatiblePlugin>(), this.callBackWhenShuttingDownOnInstall)
                                              : new UpdaterWindow(
                                                  this.productUpdateIdentifier, this.Title,
                                                  this.callBackWhenShuttingDownOnInstall);
            // ShowDialog blocks until the updater window closes. This dialog then closes with true
            // whatever the updater did.
            updaterWindow.ShowDialog();
            DialogService.MyInstance.CloseDialog(this, true);
        }

        /// <summary>
        /// Determines whether to open the license uri.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// True if the license uri can be opened.
        /// </returns>
        private bool CanOpenLicenseUri(object parameter)
        {
            return this.HasNetworkConnection;
        }

        /// <summary>
        /// Called when open license uri.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void OnOpenLicenseUri(object parameter)
        {
            // The parameter must be a string. Process.Start hands it to the shell's default
            // handler.
            Process.Start((string)parameter);
        }

        /// <summary>
        /// Determines whether to open the source uri.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// True if the source URI can be opened.
        /// </returns>
        private bool CanOpenSourceUri(object parameter)
        {
            return this.HasNetworkConnection;
        }

        /// <summary>
        /// Called when open source uri.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void OnOpenSourceUri(object parameter)
        {
            // The parameter must be a string. Process.Start hands it to the shell's default
            // handler.
            Process.Start((string)parameter);
        }

        #endregion
    }
}
