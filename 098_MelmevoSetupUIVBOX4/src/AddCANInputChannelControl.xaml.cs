using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Represents a GUI for adding a can i/p channel.
    /// </summary>
    public partial class AddCanInputChannelControl : UserControl
    {
        public AddCanInputChannelControl()
        {
            // Loads the XAML layout; the control has no further code-behind.
            InitializeComponent();
        }
    }
}
