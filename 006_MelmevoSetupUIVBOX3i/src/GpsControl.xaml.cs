/*
 * Hosts the GPS tab control and listens on the default messenger for page-name strings, switching
 * to the engineering tab when "engineeringdiagnostics" arrives.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for GpsControl.xaml
    /// </summary>
    public partial class GpsControl : UserControl
    {
        public GpsControl()
        {
            InitializeComponent();
            Messenger.Default.Register<string>(this, DisplayPage);
        }

        private void DisplayPage(string page)
        {
            switch (page)
            {
                // Only this name is handled; any other string leaves the current tab selection
                // unchanged.
                case "engineeringdiagnostics":
                    GpsTabControl.SelectedItem = GpsEngineeringTabItem;
                    break;
            }
        }
    }
}
