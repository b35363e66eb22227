namespace Melmevo.VBoxFileProcessor
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Melmevo.Utilities;
    using Melmevo.VBoxFileProcessor.Properties;
    using Melmevo.WPF.Utilities;

    #endregion

    /// <summary>
    /// Defines an instance of the <see cref="AboutDialogViewModel"/> class.
    /// </summary>
    /// <seealso cref="Melmevo.Utilities.BasePropertyChanged" />
    [DialogView("VBOXFileProcessor.exe", "VBOXFileProcessor.AboutDialog")]
    [CLSCompliant(false)]
    public class AboutDialogViewModel : BasePropertyChanged
    {
        #region Fields

        /// <summary>
        /// Defines the name.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Defines the plugins.
        /// </summary>
        private readonly ObservableCollection<Plugin> plugins;

        /// <summary>
        /// Defines the title.
        /// </summary>
        private readonly string title;

        /// <summary>
        /// Defines the version.
        /// </summary>
        private readonly string version;

        /// <summary>
        /// Defines the selectedPlugin.
        /// </summary>
        private Plugin selectedPlugin;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutDialogViewModel"/> class.
        /// </summary>
        public AboutDialogViewModel(ObservableCollection<Plugin> plugins, Plugin selectedPlugin)
        {
            // The version is read from the entry executable's file, so it shows the host
            // application's product version rather than this library's.
            Assembly currentAssembly = Assembly.GetEntryAssembly();
            // Resources.Title is inserted as the first format argument of Resources.AboutTitle.
            this.title = string.Format(CultureInfo.CurrentCulture, Resources.AboutTitle, Resources.Title);
            this.name = Resources.Title;
            this.version = FileVersionInfo.GetVersionInfo(currentAssembly.Location).ProductVersion;
            this.plugins = plugins;

            if (selectedPlugin != null)
            {
                // The match is by ID, so the selection becomes the instance held in the list, not
                // the one passed in. If no plugin has that ID, First throws.
                this.SelectedPlugin = plugins.First(c => c.ID == selectedPlugin.ID);
            }
            else
            {
                // With an empty list and no selection given, SelectedPlugin stays null.
                if (plugins.Count > 0)
                {
                    this.SelectedPlugin = plugins[0];
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether all plugins are available and activated.
        /// </summary>
        public bool AllPluginsAreAvailableAndActivated
        {
            get
            {
                // This is recomputed on every read and raises no change notification. An empty
                // list yields true.
                return this.plugins.All(c => c.IsAvailable && !c.RequiresActivation);
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the plugins.
        /// </summary>
        public ObservableCollection<Plugin> Plugins
        {
            get { return this.plugins; }
        }

        /// <summary>
        /// Gets or sets the selected plugin.
        /// </summary>
        public Plugin SelectedPlugin
        {
            get
            {
                return this.selectedPlugin;
            }

            set
            {
                // Assigning the current value again raises no PropertyChanged.
                if (this.selectedPlugin != value)
                {
                    this.selectedPlugin = value;
                    this.OnPropertyChanged(nameof(this.SelectedPlugin), false);
                }
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get { return this.title; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version
        {
            get { return this.version; }
        }

        #endregion
    }
}
