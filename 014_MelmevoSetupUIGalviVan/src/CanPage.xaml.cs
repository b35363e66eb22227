/*
 * Sets the CAN page's help button to a topic path that matches whichever tab of the embedded
 * CanControl is selected. The choice is made once the control loads and again on every tab
 * selection change.
 */
using Melmevo.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for CanPage.xaml
    /// </summary>
    public partial class CanPage : UserControl
    {
        public CanPage()
        {
            InitializeComponent();
        }

        private void CanControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing in Loaded means the inner tab control is already built. Each later tab
            // change re-runs the mapping, so the button's parameter stays in step with the visible
            // tab.
            CanControl.CanTabControl.SelectionChanged += (s, args) =>
            {
                SetMindTouchCommandParameter();
            };

            // Sets the parameter for the tab that is already selected at load, since no selection
            // change has fired yet.
            SetMindTouchCommandParameter();
        }

        private void SetMindTouchCommandParameter()
        {
            // The checks run in order, and any tab that matches none of the three named items
            // falls through to the ECU topic.
            if (CanControl.BroadcastTabItem.IsSelected)
            {
                MindTouchButton.CommandParameter = @"CAN\Broadcasts";
            }
            else if (CanControl.ObdRequestTabItem.IsSelected)
            {
                MindTouchButton.CommandParameter = @"CAN\ObdRequests";
            }
            else if (CanControl.VinExtractionTabItem.IsSelected)
            {
                MindTouchButton.CommandParameter = @"CAN\VinExtraction";
            }
            else
            {
                MindTouchButton.CommandParameter = @"CAN\ECUs";
            }

            MindTouchButton.Visibility = string.IsNullOrEmpty((string)MindTouchButton.CommandParameter) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
