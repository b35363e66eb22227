using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for MfdAccelDecelTab.xaml
    /// </summary>
    public partial class MfdAccelDecelTab : UserControl
    {
        public MfdAccelDecelTab()
        {
            InitializeComponent();

            // Loaded fires each time the tab re-enters the tree, so the first preset is reselected
            // each time.
            Loaded += OnControlLoaded;
        }

        void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            //Select the 1st item in the list so something is shown in the preset group
            if (PresetListBox.Items.Count > 0)
                PresetListBox.SelectedIndex = 0;
        }
    }
}
