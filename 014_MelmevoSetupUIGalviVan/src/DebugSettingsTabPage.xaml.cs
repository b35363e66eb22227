using Infralution.Localization.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for DebugSettingsTabPage.xaml
    /// </summary>
    public partial class DebugSettingsTabPage : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugSettingsTabPage"/> class.
        /// </summary>
        public DebugSettingsTabPage()
        {
            // Must run before the handlers are attached, since the update method reads the toggle
            // button created here.
            InitializeComponent();
            // Subscribing to the culture change on load and dropping it on unload keeps the static
            // event from holding this page alive after removal.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion
        #region Event Handlers        

        /// <summary>
        /// Called when the user control has loaded.
        /// </summary>
        /// <param name="sender">The sender that raised the event.</param>
        /// <param name="e">Additional information about the event.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Sets the caption at once, so the button shows the right text before any culture
            // change or click.
            UpdateLocalisedResources();
            CultureManager.UICultureChanged += OnUICultureChanged;
        }

        /// <summary>
        /// Called when the user control has unloaded.
        /// </summary>
        /// <param name="sender">Sender that raised the event.</param>
        /// <param name="e">Additional information about the event.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CultureManager.UICultureChanged -= OnUICultureChanged;
        }

        /// <summary>
        /// Called when the user culture is changed.
        /// </summary>
        /// <param name="sender">The sender that raised the event.</param>
        /// <param name="e">Additional information about the event.</param>
        private void OnUICultureChanged(object sender, EventArgs e)
        {
            UpdateLocalisedResources();
        }
        /// <summary>
        /// Called when [log debug information button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLogDebugInformationButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateLocalisedResources();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Updates the localised resources.
        /// </summary>
        private void UpdateLocalisedResources()
        {
            // A null or false check state both show Start; only true shows Stop, so the caption
            // always matches the logging state.
            LogDebugInformationButton.Content = LogDebugInformationButton.IsChecked == true ? Properties.Resources.Stop : Properties.Resources.Start;           
        }
        #endregion
    }
}
