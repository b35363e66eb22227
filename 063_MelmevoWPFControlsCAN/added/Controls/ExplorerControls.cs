using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.Controls
{
    // The explorer's views of the CAN input set-up (098) over the explorer's view model, in their
    // plainest form: the signals of DBC and reference files, and the signals the user made.

    /// <summary>The signals of the DBC and reference files loaded in the explorer.</summary>
    public class DbcOrRefControl : UserControl
    {
        /// <summary>Whether the chosen signal's details show beside the explorer.</summary>
        public Visibility SignalDetailsVisiblity { get; set; }

        /// <summary>The widest the explorer's tree is drawn.</summary>
        public double ExplorerMaximumWidth { get; set; }
    }

    /// <summary>The signals the user made.</summary>
    public class UserCreatedControl : UserControl
    {
        /// <summary>Whether the chosen signal's details show beside the explorer.</summary>
        public Visibility SignalDetailsVisiblity { get; set; }

        /// <summary>The widest the explorer's tree is drawn.</summary>
        public double ExplorerMaximumWidth { get; set; }
    }
}
