/*
 * Code-behind for a settings page that keeps a button's command parameter and visibility in step
 * with the selected settings tab, showing the button only for the General tab.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        #region Constructors

        public SettingsPage()
        {
            InitializeComponent();
        }

        #endregion

        private void SettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Recomputed on every tab change, and called once right away so the button matches
            // whichever tab is already selected at load.
            GlobalControl.SettingsTabControl.SelectionChanged += (s, args) => SetMindTouchCommandParameter();

            SetMindTouchCommandParameter();
        }

        private void SetMindTouchCommandParameter()
        {
            if (GlobalControl.GeneralSettingsTabItem.IsSelected)
            {
                MindTouchButton.CommandParameter = "Settings\\General";
            }
            else
            {
                MindTouchButton.CommandParameter = string.Empty;
            }

            // The parameter decides visibility: empty, as for any tab other than General,
            // collapses the button.
            MindTouchButton.Visibility = string.IsNullOrEmpty((string)MindTouchButton.CommandParameter) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
