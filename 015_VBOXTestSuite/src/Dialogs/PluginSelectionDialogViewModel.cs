/*
 * Runs a dialog where the user picks a plugin from a category-filtered list, picks one of that
 * plugin's saved settings, and closes with OK or Cancel. Changing SelectedCategory rebuilds
 * Plugins from the dockables given at construction and selects the first one. Changing
 * SelectedPlugin moves the AvailabilityChanged subscription to the new view model, clears the
 * cached SavedSettings and reselects the "NewTest" entry. SavedSettings is built lazily from the
 * application settings store, filtered by the selected view model's full type name. Deleting a
 * setting removes it from that store, saves, and rebuilds the cache. SettingsRemoved and
 * PluginAvailabilityChanged report what happened while the dialog was open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Licensing;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Utilities;
using VBOXTestSuite.Properties;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace VBOXTestSuite.Dialogs
{
    [DialogView(typeof(PluginSelectionDialog))]
    public class PluginSelectionDialogViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Set to true in OnDeleteSetting when a stored setting is removed, and never reset
        /// afterwards.
        /// </summary>
        private bool settingsRemoved;

        /// <summary>
        /// The full list passed to the constructor. RefreshPlugins filters it by category, and the
        /// availability handler scans it for plugins in the same group.
        /// </summary>
        private readonly List<Dockable> availableDockables;
        private MelmevoCommand cancelCommand;
        private List<CategoryInfo> categories;
        private MelmevoCommand deleteSettingCommand;
        private MelmevoCommand okCommand;
        private List<Dockable> plugins;
        /// <summary>
        /// Cache for the selected plugin's settings. Null means SavedSettings rebuilds it on its
        /// next read, so the code nulls it on plugin change and after a delete.
        /// </summary>
        private Dictionary<string, PluginSettingPersistence> savedSettings;
        private PluginViewModelBase.Category selectedCategory;
        private Dockable selectedPlugin;
        /// <summary>
        /// A KeyValuePair struct, so until it is first assigned its Key and Value are null.
        /// </summary>
        private KeyValuePair<string, PluginSettingPersistence> selectedPluginSetting;
        /// <summary>
        /// Set to true whenever the selected plugin raises AvailabilityChanged, and never cleared.
        /// </summary>
        private bool pluginAvailabilityChanged;
        private MelmevoCommand pinCommand;

        #endregion Fields

        #region Constructors

        public PluginSelectionDialogViewModel(
            List<Dockable> availableDockables,
            List<CategoryInfo> categoryList)
        {
            this.availableDockables = availableDockables;
            // RefreshPlugins filters on SelectedCategory, which has not been assigned yet, so the
            // first list holds only dockables whose PluginCategory equals that field's default
            // value.
            Categories = categoryList;
            RefreshPlugins();

            // RefreshPlugins has already selected the first entry, so this assignment passes an
            // equal value and the setter does nothing. The count check keeps the index from
            // throwing on an empty list.
            if (Plugins.Count != 0)
            {
                SelectedPlugin = Plugins[0];
            }
        }

        #endregion Constructors

        #region Properties

        public bool Registered
        {
            get
            {
                // Reads the static license flag on every call. No change notification is raised
                // for it.
                return LicensedPlugin.MainSoftwareRegistered;
            }
        }

        public MelmevoCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Melmevo.Core.Win.MelmevoCommand(Cancel, CanCancel);
                }

                return cancelCommand;
            }
        }

        public bool SettingsRemoved
        {
            get
            {
                return settingsRemoved;
            }
        }

        /// <summary>
        /// PluginType categories.
        /// </summary>
        public List<CategoryInfo> Categories
        {
            get
            {
                return categories;
            }

            set
            {
                // Notification is raised only when a different list reference is assigned.
                if (categories != value)
                {
                    categories = value;
                    PropertyChanged.Raise(this, () => Categories);
                }
            }
        }

        /// <summary>
        /// The delete setting command.
        /// </summary>
        public MelmevoCommand DeleteSettingCommand
        {
            get
            {
                if (deleteSettingCommand == null)
                {
                    deleteSettingCommand = new Melmevo.Core.Win.MelmevoCommand(OnDeleteSetting, CanDeleteSetting);
                }

                return deleteSettingCommand;
            }
        }

        /// <summary>
        /// OK command.
        /// </summary>
        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, CanOK);
                }

                return okCommand;
            }
        }

        /// <summary>
        /// Gets the plugins.
        /// </summary>
        public List<Dockable> Plugins
        {
            get
            {
                return plugins;
            }

            set
            {
                if (plugins != value)
                {
                    plugins = value;
                    PropertyChanged.Raise(this, () => Plugins);
                }
            }
        }

        /// <summary>
        /// Returns true if plugin availability changed.
        /// </summary>
        public bool PluginAvailabilityChanged
        {
            get
            {
                return pluginAvailabilityChanged;
            }
        }

        /// <summary>
        /// Gets the plugin saved settings.
        /// </summary>
        public Dictionary<string, PluginSettingPersistence> SavedSettings
        {
            get
            {
                // While no plugin is selected this returns null, and the cache is left untouched.
                if (selectedPlugin != null)
                {
                    if (savedSettings == null)
                    {
                        PluginSettingPersistenceCollection pluginSettings = VBOXTestSuite.Properties.Settings.Default.PluginSettings;
                        savedSettings = new Dictionary<string, PluginSettingPersistence>();
                        // The "NewTest" entry is added first, so every rebuilt dictionary starts
                        // with it. Its display text comes from the plugin base resources.
                        // Dictionary.Add throws ArgumentException if a stored setting with the
                        // same name is added later in the loop.
                        savedSettings.Add("NewTest", new PluginSettingPersistence() { Name = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.NewTest});
                        if (pluginSettings != null)
                        {
                            // Only settings whose PluginType matches the selected view model's
                            // full type name are kept. They are sorted by OrderBy, then by Name,
                            // and inserted in that order. For example, with (1,"B"), (1,"A") and
                            // (0,"C"), the order after NewTest is C, A, B.
                            foreach (PluginSettingPersistence item in pluginSettings.Where(c => c.PluginType == SelectedPlugin.ViewModel.GetType().FullName).OrderBy(d => d.OrderBy).ThenBy(d => d.Name))
                            {
                                savedSettings.Add(item.Name, item);
                            }
                        }
                    }
                    return savedSettings;
                }
                return null;
            }
        }

        /// <summary>
        /// Instance of the Category for the Currently selected dockable
        /// </summary>
        public PluginViewModelBase.Category SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                // Only a real change rebuilds the plugin list, which in turn resets
                // SelectedPlugin.
                if (selectedCategory != value)
                {
                    selectedCategory = value;
                    PropertyChanged.Raise(this, () => SelectedCategory);
                    RefreshPlugins();
                }
            }
        }

        /// <summary>
        /// Property changes callbacks
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public MelmevoCommand PinCommand
        {
            get
            {
                if (pinCommand == null)
                {
                    pinCommand = new Melmevo.Core.Win.MelmevoCommand(Pin, CanPin);
                }

                return pinCommand;
            }
        }

        private bool CanPin(object parameter)
        {
            // The parameter must be a Dockable. Whether it can be pinned is left to the dockable's
            // own view model command.
            return parameter != null && ((Dockable)parameter).ViewModel.PinCommand.CanExecute(null);
        }

        private void Pin(object parameter)
        {
            if (parameter != null)
            {
                Dockable dialog = (Dockable)parameter;
                dialog.ViewModel.PinCommand.Execute(null);
                // After pinning, the pinned dockable becomes the selection, with all the side
                // effects of the SelectedPlugin setter.
                SelectedPlugin = dialog;
            }
        }

        /// <summary>
        /// The selected plugin
        /// </summary>
        public Dockable SelectedPlugin
        {
            get
            {
                return selectedPlugin;
            }

            set
            {
                if (selectedPlugin != value)
                {
                    // Unhooking the old view model keeps only the current selection feeding
                    // SelectedPluginAvailablilityChanged.
                    if (selectedPlugin != null && selectedPlugin.ViewModel != null)
                    {
                        selectedPlugin.ViewModel.AvailabilityChanged -= SelectedPluginAvailablilityChanged;
                    }
                    selectedPlugin = value;
                    if (selectedPlugin != null && selectedPlugin.ViewModel != null)
                    {
                        selectedPlugin.ViewModel.AvailabilityChanged += SelectedPluginAvailablilityChanged;
                    }

                    PropertyChanged.Raise(this, () => SelectedPlugin);
                    // SelectedPluginVM has no setter of its own, so it is announced here whenever
                    // the selection changes.
                    PropertyChanged.Raise(this, () => SelectedPluginVM);
                    if (selectedPlugin != null)
                    {
                        // Clearing the cache makes SavedSettings rebuild for the new plugin. First
                        // always succeeds because every rebuild inserts the "NewTest" key.
                        savedSettings = null;
                        SelectedPluginSetting = SavedSettings.First(c => c.Key == "NewTest");
                        PropertyChanged.Raise(this, () => SavedSettings);                        
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected plugin view model.
        /// </summary>
        public PluginViewModelBase SelectedPluginVM
        {
            get
            {
                if (selectedPlugin != null)
                {
                    return selectedPlugin.ViewModel;
                }

                return null;
            }
        }

        public KeyValuePair<string, PluginSettingPersistence> SelectedPluginSetting
        {
            get
            {
                return selectedPluginSetting;
            }
            set
            {
                selectedPluginSetting = value;
                PropertyChanged.Raise(this, () => SelectedPluginSetting);
            }
        }

        #endregion Properties

        #region Methods

        private bool CanCancel(object parameter)
        {
            return true;
        }

        private bool CanDeleteSetting(object parameter)
        {
            return true;
        }

        private bool CanOK(object parameter)
        {
            // OK is enabled only for a selected plugin whose view model reports it is available.
            return SelectedPlugin != null && selectedPlugin.ViewModel.IsAvailable;
        }

        /// <summary>
        /// When the selected plugin belongs to a group, every other dockable in that group with a
        /// different PluginID refreshes its availability, so members of one group stay consistent
        /// with each other.
        /// </summary>
        private void SelectedPluginAvailablilityChanged(object sender, EventArgs e)
        {
            PluginViewModelBase plugin = (PluginViewModelBase)sender;
            if (!string.IsNullOrEmpty(plugin.GroupID))
            {
                foreach (Dockable availableDockable in availableDockables)
                {
                    if (availableDockable.ViewModel != null && availableDockable.ViewModel.PluginID != plugin.PluginID)
                    {
                        if (availableDockable.ViewModel.GroupID == plugin.GroupID)
                        {
                            availableDockable.ViewModel.RefreshAvailability();
                        }
                    }
                }
            }
            // This makes WPF query CanExecute again, so CanOK reflects the new availability at
            // once.
            CommandManager.InvalidateRequerySuggested();
            pluginAvailabilityChanged = true;
        }

        private void Cancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }

        private void OK(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, true);
        }

        private void OnDeleteSetting(object parameter)
        {
            if (SelectedPlugin == null)
            {
                return;
            }

            // Finds the stored entry matching both the selected key and the plugin type. For
            // "NewTest" no stored entry normally matches, so pp is null and the index stays 0.
            PluginSettingPersistence pp = VBOXTestSuite.Properties.Settings.Default.PluginSettings.FirstOrDefault(c => c.Name == SelectedPluginSetting.Key && c.PluginType == SelectedPlugin.ViewModel.GetType().FullName);
            int currentIndex = 0;
            if (pp != null)
            {
                // This is the entry's position in the cached dictionary, "NewTest" included, taken
                // before the cache is cleared.
                currentIndex = SavedSettings.ToList().IndexOf(SelectedPluginSetting);
                VBOXTestSuite.Properties.Settings.Default.PluginSettings.Remove(pp);
                settingsRemoved = true;
            }
            // The store is saved even when nothing was removed.
            VBOXTestSuite.Properties.Settings.Default.Save();
            savedSettings = null;
            // Selects the entry before the deleted one in the rebuilt list. Deleting index 2
            // selects index 1. Deleting index 1, or an entry with no stored match, selects index
            // 0, which is "NewTest".
            SelectedPluginSetting = SavedSettings.ToList()[Math.Max(currentIndex - 1, 0)];
            PropertyChanged.Raise(this, () => SavedSettings);            
        }

        /// <summary>
        /// Refresh the plugins that will be available in the UI. This is based on the
        /// activated plugins from the canvas and the assigned Category.
        /// </summary>
        private void RefreshPlugins()
        {
            // Dockables are kept by equality with SelectedCategory, then sorted with Dockable's
            // own comparison.
            List<Dockable> list = (availableDockables.Where(c =>
                     c.PluginCategory == SelectedCategory)).ToList();
            list.Sort();

            Plugins = list;
            // An empty list leaves SelectedPlugin null, which also makes SavedSettings return
            // null.
            SelectedPlugin = Plugins.FirstOrDefault();
        }
        #endregion Methods
    }
}
