/*
 * View model for the about dialog, which lets the user browse available licensed plugins by
 * category. The constructor builds the title from resources, keeps only the Category enum values
 * that have at least one available plugin, and then fills Plugins for the current category.
 * Changing SelectedCategory refilters Plugins and selects its first entry. CloseCommand closes the
 * dialog through the dialog service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Core;
using Melmevo.Licensing;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs
{
    [DialogView(typeof(AboutDialog))]
    public class AboutDialogViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// The title
        /// </summary>
        private string title;
        /// <summary>
        /// The version
        /// </summary>
        private string version;
        /// <summary>
        /// Plugin list supplied by the host; Categories and Plugins are both built by filtering it.
        /// </summary>
        private readonly List<Dockable> availableDockables;
        private List<CategoryInfo> categories;
        /// <summary>
        /// The constructor never sets this, so it holds the enum's default value until the view
        /// selects a category.
        /// </summary>
        private PluginViewModelBase.Category selectedCategory;
        private Dockable selectedPlugin;
        private List<Dockable> plugins;
        private HostWindowViewModel parent;
        private MelmevoCommand closeCommand;
        #endregion

        public AboutDialogViewModel(HostWindowViewModel parent, List<Dockable> availableDockables, string mainSoftwareVersion)
        {
            this.parent = parent;
            this.availableDockables = availableDockables;
            title = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.AboutTitle, Properties.Resources.Title);
            version = mainSoftwareVersion;

            List<CategoryInfo> availableCategories = new List<CategoryInfo>();
            foreach (PluginViewModelBase.Category category in Enum.GetValues(typeof(PluginViewModelBase.Category)))
            {
                // Reads the CategoryDetailsAttribute on the enum member of the same name; every
                // Category member must carry one, or the [0] index throws.
                var categoryAttribute = ((CategoryDetailsAttribute)typeof(PluginViewModelBase.Category).GetMember(category.ToString())[0].GetCustomAttributes(typeof(CategoryDetailsAttribute), false)[0]);
                // A category is listed only if some dockable in it is available; each dockable's
                // ViewModel must be a LicensedPlugin, or the cast throws.
                if (this.availableDockables.Any(c => c.PluginCategory == category && ((LicensedPlugin)c.ViewModel).IsAvailable))
                {
                    availableCategories.Add(new CategoryInfo { Category = category, LargeImage = categoryAttribute.LargeImageUrl, SmallImage = categoryAttribute.SmallImageUrl });
                }
            }

            Categories = availableCategories;

            // Fills Plugins for the default category, because no category has been chosen yet.
            RefreshPlugins();
        }

        public HostWindowViewModel Parent { get => parent; }

        public List<CategoryInfo> Categories
        {
            get => categories;
            set
            {
                categories = value;
                PropertyChanged.Raise(this);
            }
        }

        public PluginViewModelBase.Category SelectedCategory
        {
            get => selectedCategory;
            set
            {
                // Because of this check, choosing the same category again neither raises
                // PropertyChanged nor resets SelectedPlugin.
                if (selectedCategory != value)
                {
                    selectedCategory = value;
                    PropertyChanged.Raise(this);
                    RefreshPlugins();
                }
            }
        }

        public string Title => title;
        public string Version => version;
        public List<Dockable> Plugins
        {
            get => plugins;
            set
            {
                plugins = value;
                PropertyChanged.Raise(this);
            }
        }

        public Dockable SelectedPlugin
        {
            get => selectedPlugin;
            set
            {
                if (selectedPlugin != value)
                {
                    selectedPlugin = value;
                    PropertyChanged.Raise(this);
                }
            }
        }

        /// <summary>
        /// Created on first read and then cached, so every binding gets the same command instance.
        /// </summary>
        public MelmevoCommand CloseCommand => closeCommand ?? (closeCommand = new Melmevo.Core.Win.MelmevoCommand(Close, CanClose));

        private void Close(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }

        /// <summary>
        /// Returns true every time, so the close command is always enabled.
        /// </summary>
        private bool CanClose(object parameter)
        {
            return true;
        }

        private void RefreshPlugins()
        {
            // Uses the same availability test as the constructor, so the listed plugins match the
            // categories on offer.
            var dockables = availableDockables.Where(c => c.PluginCategory == SelectedCategory && ((LicensedPlugin)c.ViewModel).IsAvailable).ToList();
            // Orders the list by Dockable's own default comparison.
            dockables.Sort();
            Plugins = dockables;

            // Selects the first plugin after each refresh, or null when the category has none.
            SelectedPlugin = Plugins.FirstOrDefault();
        }



        #region PropertyChanged
        /// <summary>
        /// Event to notify of property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
