using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Represents a GUI for displaying when the updating channels popup is active.
    /// </summary>
    public partial class UpdatingChannelsControl : UserControl
    {
        public UpdatingChannelsControl()
        {
            // Loads the XAML layout; the control has no further code-behind.
            InitializeComponent();
        }
    }
}
