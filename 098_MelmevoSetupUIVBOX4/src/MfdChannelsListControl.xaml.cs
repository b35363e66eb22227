using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for MfdChannelsListControl.xaml
    /// </summary>
    public partial class MfdChannelsListControl
    {
        /// <summary>
        /// Creates a new instance of the <see cref="MfdChannelsListControl"/> class.
        /// </summary>
        public MfdChannelsListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This handles both Checked and Unchecked. It runs the command only when the switch state
        /// differs from the pair's IsBeingSentOverCan, so a switch that is only catching up with
        /// the model does not toggle it back. The command comes from Tag and must accept the pair.
        /// </summary>
        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton toggle && toggle.DataContext is VBoxApiChannelPair pair && toggle.IsChecked != pair.IsBeingSentOverCan && toggle.Tag is System.Windows.Input.ICommand command && command.CanExecute(pair))
            {
                command.Execute(toggle.DataContext);
            }
        }
    }
}
