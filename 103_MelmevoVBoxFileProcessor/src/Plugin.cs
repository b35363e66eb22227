namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Melmevo.Core;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using Melmevo.Licensing;
    using Melmevo.Utilities;
    using Melmevo.VBoxFileProcessor.Plugins;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// Plugin class holding the information relating to the plugin.
    /// </summary>
    [CLSCompliant(false)]
    [DataContract]
    public class Plugin : BasePropertyChanged, IDragItem
    {
        private readonly Dispatcher uiDispatcher = Application.Current == null ? Dispatcher.CurrentDispatcher : Application.Current.Dispatcher;

        /// <summary>
        /// The child plugins - only used for presettings plugin, contains the list of plugins in the pre-settings.
        /// </summary>
        private readonly IEnumerable<VBoxFileProcessorPluginBase> childPlugins;

        /// <summary>
        /// The double-clicked action.
        /// </summary>
        private readonly Action<Plugin> doubleclickedAction;

        /// <summary>
        /// The remove plugin event handler.
        /// </summary>
        private readonly Action<Plugin> removePluginAction;

        /// <summary>
        /// The double clicked command is the command that is intialised when the plugin is double clicked.
        /// </summary>
        private MelmevoCommand doubleClickedCommand;

        /// <summary>
        /// The remove plugin command is called when we have to remove the pre setting plugin.
        /// </summary>
        private MelmevoCommand removePluginCommand;

        /// <summary>
        /// The details.
        /// </summary>
        private string details;

        /// <summary>
        /// The version of the plugin.
        /// </summary>
        private string version;

        /// <summary>
        /// IDragItem Property can hold the specified plugin would be drop on.
        /// </summary>
        private IDragItem dragOverItem;

        /// <summary>
        /// The visible flag is used for drag and drop.
        /// </summary>
        private bool visible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Plugin" /> class, this constructor is 
        /// an overloaded constructor that is called when a plugin is created.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="category">The category that the value plugin belongs to eg. Filter, Sort.</param>
        /// <param name="title">The title of the plugin.</param>
        /// <param name="description">The description.</param>
        /// <param name="doubleClickedAction">The action that will be invoked when the plugin is clicked.</param>
        /// <param name="removePluginAction">The action that will be invoked when the plugin is removed.</param>
        /// <param name="getOtherPlugin">The get Other Plugin.</param>
        /// <exception cref="VBoxFileProcessorPluginException">
        /// View; View is null
        /// or
        /// ViewModel; ViewModel is null.
        /// </exception>
        public Plugin(UserControl view, VBoxFileProcessorPluginBase viewModel, Category category, string title, string description, Action<Plugin> doubleClickedAction, Action<Plugin> removePluginAction, Func<Type, Details, VBoxFileProcessorPluginBase> getOtherPlugin)
        {
            // These checks run before any reflection, so a missing argument surfaces as the plugin
            // exception rather than a NullReferenceException.
            if (view == null)
            {
                throw new VBoxFileProcessorPluginException(VBoxFileProcessorPluginExceptionType.NullViewException);
            }

            if (viewModel == null)
            {
                throw new VBoxFileProcessorPluginException(VBoxFileProcessorPluginExceptionType.NullModelException);
            }

            // Both the view and the view model are rebuilt through their public parameterless
            // constructors, so each plugin type needs one. The objects passed in only supply the
            // types to create and are never bound themselves. This lets the same plugin be added
            // to the chain more than once without two entries sharing one object.
            this.View = (UserControl)view.GetType().GetConstructor(Type.EmptyTypes)?.Invoke(null);

            // NOTE: we need to create a new version of the viewmodel so that we can potentially recreate plugins without assigning the same object in memory.
            this.ViewModel = (VBoxFileProcessorPluginBase)viewModel.GetType().GetConstructor(Type.EmptyTypes).Invoke(null);
            // The view model must derive from LicensedPlugin, because the next line casts it to
            // that type to subscribe to licence changes. Any other type throws
            // InvalidCastException there.
            this.ViewModel.GetOtherPlugin = getOtherPlugin;
            ((LicensedPlugin)this.ViewModel).AvailabilityChanged += this.RefreshAvailability;
            this.Category = category;
            this.Title = title;
            this.Description = description;
            this.doubleclickedAction = doubleClickedAction;
            this.removePluginAction = removePluginAction;

            // Initialise must come last. It reads View and ViewModel to forward change
            // notifications, set the DataContext and derive the Icon, so both must already be
            // assigned.
            this.Initialise();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plugin" /> class, this constructor is 
        /// an overloaded constructor that is used for pre settings.
        /// </summary>
        /// <param name="childPlugins">The child plugins.</param>
        /// <param name="category">The category that the plugin belongs to eg. Filter, Sort.</param>
        /// <param name="title">The title of the plugin.</param>
        /// <param name="description">The description.</param>
        /// <param name="icon">The icon.</param>
        public Plugin(IEnumerable<VBoxFileProcessorPluginBase> childPlugins, Category category, string title, string description, string icon)
        {
            // Pre-setting entry: no View or ViewModel is created and Initialise is not run, so the
            // icon is passed in and both commands do nothing. childPlugins must not be null,
            // because IsPreSetting depends on it alone; otherwise the members backed by ViewModel
            // would read a null view model. Its IsAvailable is true only when every child is
            // available, which is also true for an empty list. Its ExpiryDate is the earliest
            // child expiry: children without one are skipped, and an empty list gives null.
            this.childPlugins = childPlugins;
            this.Category = category;
            this.Title = title;
            this.Description = description;
            this.Icon = icon;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plugin" /> class, this constructor is 
        /// an overloaded constructor that is used for processing a data file using saved settings.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="savedViewModel">The saved view model.</param>
        /// <param name="doubleClickedAction">The action that will be invoked when the plugin is clicked.</param>
        /// <param name="removePluginAction">The action that will be invoked when the plugin is removed.</param>
        /// <param name="getOtherPlugin">The get Other Plugin.</param>
        /// <exception cref="VBoxFileProcessorPluginException">
        /// View; View is null
        /// or
        /// ViewModel; ViewModel is null.
        /// </exception>
        internal Plugin(UserControl view, VBoxFileProcessorPluginBase savedViewModel, Action<Plugin> doubleClickedAction, Action<Plugin> removePluginAction, Func<Type, Details, VBoxFileProcessorPluginBase> getOtherPlugin)
        {
            // These checks run before any reflection, so a missing argument surfaces as the plugin
            // exception rather than a NullReferenceException.
            if (view == null)
            {
                throw new VBoxFileProcessorPluginException(VBoxFileProcessorPluginExceptionType.NullViewException);
            }

            if (savedViewModel == null)
            {
                throw new VBoxFileProcessorPluginException(VBoxFileProcessorPluginExceptionType.NullModelException);
            }

            // Unlike the public constructor, the saved view model is bound as it is, not
            // recreated. The settings it carries stay in effect, and the caller and this plugin
            // share the same object.
            this.View = (UserControl)view.GetType().GetConstructor(Type.EmptyTypes).Invoke(null);

            // NOTE: this is used when opening a file processed before with same settings.
            this.ViewModel = savedViewModel;
            ((LicensedPlugin)this.ViewModel).AvailabilityChanged += this.RefreshAvailability;

            this.ViewModel.GetOtherPlugin = getOtherPlugin;
            this.doubleclickedAction = doubleClickedAction;
            this.removePluginAction = removePluginAction;

            // Category, title and description come from the saved view model, so ViewModel must be
            // assigned before these reads.
            this.Category = this.ViewModel.Category;
            this.Title = ((LicensedPlugin)this.ViewModel).Title;
            this.Description = this.ViewModel.Description;
            this.Initialise();
        }

        /// <summary>
        /// Gets the base level validation message.
        /// </summary>
        /// <value>
        /// The base level validation message.
        /// </value>
        public string BaseLevelValidationMessage => this.IsPreSetting ? string.Empty : this.ViewModel.BaseLevelValidationMessage;

        /// <summary>
        /// Gets the category that the plugin belongs to eg. Filter, Sort.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public Category Category { get; private set; }

        /// <summary>
        /// Gets the child plugins.
        /// </summary>
        /// <value>
        /// The child plugins.
        /// </value>
        public IEnumerable<VBoxFileProcessorPluginBase> ChildPlugins => this.childPlugins;

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the double clicked command.
        /// </summary>
        /// <value>
        /// The double clicked command.
        /// </value>
        public MelmevoCommand DoubleClickedCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance.
                if (this.doubleClickedCommand == null)
                {
                    this.doubleClickedCommand = new Melmevo.Core.Win.MelmevoCommand(this.DoubleClicked, this.CanDoubleClicked);
                }

                return this.doubleClickedCommand;
            }
        }

        /// <summary>
        /// Gets or sets the drag over item.
        /// </summary>
        /// <value>
        /// The drag over item.
        /// </value>
        public IDragItem DragOverItem
        {
            get
            {
                return this.dragOverItem;
            }

            set
            {
                // Compared by reference, so only assigning a different object raises DragOverItem;
                // assigning the same object again raises nothing.
                if (!ReferenceEquals(this.dragOverItem, value))
                {
                    this.dragOverItem = value;

                    this.OnPropertyChanged("DragOverItem");
                }
            }
        }

        /// <summary>
        /// Gets the license expiry date.
        /// </summary>
        /// <value>The license expiry date.</value>
        public DateTime? ExpiryDate => this.IsPreSetting ? this.childPlugins.Min(c => c.ExpiryDate) : this.ViewModel.ExpiryDate;

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string ID => this.IsPreSetting ? string.Empty : this.ViewModel.ID;

        /// <summary>
        /// Gets the license parameters.
        /// </summary>
        /// <value>
        /// The license parameters.
        /// </value>
        public List<string> LicenseCommandParameter => this.ViewModel?.LicenseCommandParameter;

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public string Icon { get; private set; }

        /// <summary>
        /// Gets the is available.
        /// </summary>
        /// <value>The is available.</value>
        public bool IsAvailable => this.IsPreSetting ? this.childPlugins.All(c => c.IsAvailable) : this.ViewModel.IsAvailable;

        /// <summary>
        /// Gets a value indicating whether this instance is pre setting.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is pre setting; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreSetting => this.childPlugins != null;

        /// <summary>
        /// Gets the command to register the plugin license.
        /// </summary>
        /// <value>
        /// The command to register the license.
        /// </value>
        public LicenseCommand RegisterLicenseCommand => this.ViewModel?.RegisterLicenseCommand;

        /// <summary>
        /// Gets the remove plugin command.
        /// </summary>
        /// <value>
        /// The remove plugin command.
        /// </value>
        public MelmevoCommand RemovePluginCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance.
                if (this.removePluginCommand == null)
                {
                    this.removePluginCommand = new Melmevo.Core.Win.MelmevoCommand(this.RemovePlugin, this.CanRemovePlugin);
                }

                return this.removePluginCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [requires activation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [requires activation]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresActivation => !this.IsPreSetting && this.ViewModel.RequiresActivation;

        /// <summary>
        /// Gets a value indicating whether license is registered and it is not available i.e. feature is expired.
        /// </summary>
        /// <value>
        /// <c>true</c> if license is registered and not available else, <c>false</c>.
        /// </value>
        public bool RequiresActivationAndNotAvailable => this.ViewModel != null && this.ViewModel.RequiresActivationAndNotAvailable;

        /// <summary>
        /// Gets a value indicating whether license is registered and is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if license is registered and is available else, <c>false</c>.
        /// </value>
        public bool RequiresActivationAndAvailable => this.ViewModel != null && this.ViewModel.RequiresActivationAndAvailable;

        /// <summary>
        /// Gets a value indicating whether the feature has permanent registration.
        /// </summary>
        /// <value><c>true</c> if the feature has permanent registration; otherwise, <c>false</c>.</value>
        public bool HavePermenantLicence => this.ViewModel != null && this.ViewModel.HavePermenantLicence;

        /// <summary>
        /// Gets a value indicating whether [requires a license].
        /// </summary>
        /// <value>
        /// <c>true</c> if [requires a license]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresLicense => this.ViewModel != null && this.ViewModel.RequiresLicense;

        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        public string Details
        {
            get
            {
                // Falls back to Description and caches it. If Description is also null or empty,
                // the fallback is tried again on every read.
                if (string.IsNullOrEmpty(this.details))
                {
                    this.details = this.Description;
                }

                return this.details;
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(this.version))
                {
                    // Product version of the file that holds the view model's assembly. It is read
                    // once and cached; an empty result is read again next time.
                    this.version = System.Diagnostics.FileVersionInfo.GetVersionInfo(this.ViewModel.GetType().Assembly.Location).ProductVersion;
                }

                return this.version;
            }
        }

        /// <summary>
        /// Gets the license information.
        /// </summary>
        /// <value>
        /// The license information.
        /// </value>
        public string Licence => this.ViewModel != null ? this.ViewModel.Licence : string.Empty;

        /// <summary>
        /// Gets a value indicating whether this instance requires registration.
        /// </summary>
        /// <value><c>true</c> if this instance requires registration; otherwise, <c>false</c>.</value>
        public bool RequiresRegistration => !this.IsPreSetting && this.ViewModel.RequiresRegistration;

        /// <summary>
        /// Gets a value indicating whether software is registered or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if requires software registration;otherwise, <c>false</c>.
        /// </value>
        public bool RequiresSoftwareRegistration => this.ViewModel.RequiresSoftwareRegistration;

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        public UserControl View { get; private set; }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        [DataMember]
        public VBoxFileProcessorPluginBase ViewModel { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Plugin"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                // Raises Visible only when the value actually changes.
                if (value != this.visible)
                {
                    this.visible = value;

                    this.OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Determines whether [can have item After] [the specified prequisite data].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [can have item After] [the specified prequisite data]; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHaveItemAfter
        {
            get
            {
                // Nothing may follow a plugin whose view model marks it as the last plugin.
                return !this.ViewModel.IsLastPlugin;
            }
        }

        /// <summary>
        /// Determines whether [can have item before] [the specified prerequisite data].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [can have item before] [the specified prerequisite data]; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHaveItemBefore
        {
            get
            {
                // Nothing may come before a plugin whose view model marks it as the first plugin.
                return !this.ViewModel.IsFirstPlugin;
            }
        }

        /// <summary>
        /// The refresh availability.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void RefreshAvailability(object sender, EventArgs args)
        {
            // Raises a change for every licence-dependent property, so bound controls re-read them
            // after AvailabilityChanged. A new licence-dependent property also has to be added
            // here, or it will not refresh.
            this.OnPropertyChanged("IsAvailable");
            this.OnPropertyChanged("RequiresLicense");
            this.OnPropertyChanged("RequiresActivation");
            this.OnPropertyChanged("RequiresActivationAndNotAvailable");
            this.OnPropertyChanged("RequiresActivationAndAvailable");
            this.OnPropertyChanged("RequiresSoftwareRegistration");
            this.OnPropertyChanged("ExpiryDate");
            this.OnPropertyChanged("Licence");
            this.OnPropertyChanged("HavePermenantLicence");
        }

        /// <summary>
        /// Determines whether [can double clicked] [the specified parameter].
        /// </summary>
        /// <param name="prm">The parameters.</param>
        /// <returns>
        /// <c>true</c> if [can double clicked] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanDoubleClicked(object prm)
        {
            // The command is always enabled; whether anything happens depends on the action.
            return true;
        }

        /// <summary>
        /// The can remove plugin.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// <c>true</c> if plugin can be removed; otherwise false.
        /// </returns>
        private bool CanRemovePlugin(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Doubles the clicked.
        /// </summary>
        /// <param name="prm">The perameter.</param>
        private void DoubleClicked(object prm)
        {
            // The action may be null, as in a pre-setting entry; the command then does nothing.
            if (this.doubleclickedAction != null)
            {
                this.doubleclickedAction(this);
            }
        }

        /// <summary>
        /// Initialise the Plugin.
        /// </summary>
        private void Initialise()
        {
            // Only IsAvailable and BaseLevelValidationMessage are passed on from the view model.
            // They are matched by this class's property names, so the view model must raise them
            // under exactly those names.
            this.ViewModel.PropertyChanged += (s, e) =>
            {
                if (Equals(e.PropertyName, nameof(this.IsAvailable)))
                {
                    this.RaisePropertyChangedOnUi(nameof(this.IsAvailable));
                }

                if (Equals(e.PropertyName, nameof(this.BaseLevelValidationMessage)))
                {
                    this.RaisePropertyChangedOnUi(nameof(this.BaseLevelValidationMessage));
                }
            };

            // The view binds straight to the view model, not to this Plugin.
            this.View.DataContext = this.ViewModel;

            var @namespace = this.ViewModel.GetType();

            // Builds a relative pack URI to Image.png inside the assembly named by the view
            // model's namespace, with every ".Plugins." segment collapsed to "." first. For
            // example, namespace X.Plugins.Y gives "/X.Y;component/Image.png". WPF reads the text
            // before ";component" as an assembly name, so the plugin assembly must carry that
            // reduced name.
            this.Icon = @"/" + @namespace.Namespace?.Replace(".Plugins.", ".") + ";component/Image.png";
        }

        /// <summary>
        /// The raise property changed on UI thread.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void RaisePropertyChangedOnUi(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// The remove plugin command should be handled by the MainWindow; hence OnRemovePlugin
        /// is invoked.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void RemovePlugin(object parameter)
        {
            // Removal is carried out by the action the owner supplies. With no action, the command
            // does nothing.
            if (this.removePluginAction != null)
            {
                this.removePluginAction(this);
            }
        }
    }
}
