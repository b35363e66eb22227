using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Live data of the edited CAN channel, docked under its properties dialog (plainest form: the view is not in the tree).
    /// </summary>
    public partial class CanChannelLiveDataDialog : Window
    {
        public CanChannelLiveDataDialog()
        {
            InitializeComponent();
        }
    }
}
