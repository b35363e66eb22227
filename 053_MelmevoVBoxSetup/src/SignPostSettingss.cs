namespace Melmevo.VBox.Setup
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.Utilities.Win;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    /// <summary>
    /// SignPosting settings class.
    /// </summary>
    public partial class SignPostSettingss : BasePropertyChanged, IAddRemoveItem, ILoadSettings, ISaveSettings, IClearSettings
    {
        /// <summary>
        /// Local variable for SignPosts.
        /// </summary>
        private ObservableCollection<Geodetic> signPosts = new ObservableCollection<Geodetic>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SignPostSettingss" /> class.
        /// </summary>
        public SignPostSettingss()
        {
            this.AddItem = new MelmevoCommand(this.ExecuteAddItem, this.CanAddItem);
            this.RemoveItem = new MelmevoCommand(this.ExecuteRemoveItem, this.CanRemoveItem);
            this.ClearSettings = new MelmevoCommand(this.ExecuteClearSettings, this.CanClearSettings);
            this.LoadSettings = new MelmevoCommand(this.ExecuteLoadSettings, this.CanLoadSettings);
            this.SaveSettings = new MelmevoCommand(this.ExecuteSaveSettings, this.CanSaveSettings);
            // The handler is attached to the collection that exists at construction, so replacing
            // the list through the private setter would leave the new collection without this
            // notification.
            this.SignPosts.CollectionChanged += (s, e) =>
            {
                // Adding or removing a position raises a change for the whole SignPosts property
                // as well as the collection event.
                this.RaisePropertyChanged("SignPosts");
            };
        }

        /// <summary>
        /// Gets the maximum number of sign posts allowed.
        /// </summary>
        public int MaximumSignPostsAllowed { get; } = 9;

        /// <summary>
        /// Gets the SignPosts property.
        /// </summary>
        public ObservableCollection<Geodetic> SignPosts
        {
            get
            {
                return this.signPosts;
            }

            private set
            {
                this.signPosts = value;
                this.RaisePropertyChanged("SignPosts");
            }
        }

        /// <summary>
        /// Gets the AddItem property.
        /// </summary>
        public ICommand AddItem { get; private set; }

        /// <summary>
        /// Gets the ClearSettings property.
        /// </summary>
        public ICommand ClearSettings { get; private set; }

        /// <summary>
        /// Gets the LoadSettings property.
        /// </summary>
        public ICommand LoadSettings { get; private set; }

        /// <summary>
        /// Gets the RemoveItem property.
        /// </summary>
        public ICommand RemoveItem { get; private set; }

        /// <summary>
        /// Gets the SaveSettings property.
        /// </summary>
        public ICommand SaveSettings { get; private set; }

        /// <summary>
        /// Executes an action to add a sign post.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        private void ExecuteAddItem(object param)
        {
            // The new position is a default Geodetic that the user edits afterwards; only
            // CanAddItem keeps the count within MaximumSignPostsAllowed.
            this.SignPosts.Add(new Geodetic());
        }

        /// <summary>
        /// Executes an action to remove a sign post.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        private void ExecuteRemoveItem(object param)
        {
            // The cast relies on CanRemoveItem having checked the type; a parameter of another
            // type would throw InvalidCastException here.
            this.SignPosts.Remove((Geodetic)param);
        }

        /// <summary>
        /// Determines if add item can be executed.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        /// <returns>True if you can add item else false.</returns>
        private bool CanAddItem(object param)
        {
            // With a limit of 9, adding is enabled for counts 0 to 8 and disabled once the ninth
            // position is in the list.
            return this.signPosts.Count < this.MaximumSignPostsAllowed;
        }

        /// <summary>
        /// Determines if clear settings can be executed.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        /// <returns>True if you can execute clear settings else false.</returns>
        private bool CanClearSettings(object param)
        {
            // Clearing is always disabled, so ExecuteClearSettings is never reached through the
            // command.
            return false;
        }

        /// <summary>
        /// Determines if load settings can be executed.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        /// <returns>True if you can execute load settings else false.</returns>
        private bool CanLoadSettings(object param)
        {
            // Loading is always disabled, so ExecuteLoadSettings is never reached through the
            // command.
            return false;
        }

        /// <summary>
        /// Determines if remove item can be executed.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        /// <returns>True if you can remove item else false.</returns>
        private bool CanRemoveItem(object param)
        {
            // Removal is allowed only for a Geodetic that is already in the list, so a null or
            // foreign parameter disables the command instead of reaching the cast in
            // ExecuteRemoveItem.
            if ((this.signPosts.Count > 0) && (param is Geodetic))
            {
                return this.signPosts.Contains((Geodetic)param);
            }

            return false;
        }

        /// <summary>
        /// Determines if save settings can be executed.
        /// </summary>
        /// <param name="param">The object which is associated with the event.</param>
        /// <returns>True if you can execute save settings else false.</returns>
        private bool CanSaveSettings(object param)
        {
            // Saving is always disabled, so ExecuteSaveSettings is never reached through the
            // command.
            return false;
        }
    }
}
