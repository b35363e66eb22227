using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The connection group of a module view's general page: the port the unit is on (plainest form: the view is not in the tree).
    /// </summary>
    public partial class ConnectionGroupBox : UserControl
    {
        public ConnectionGroupBox()
        {
            InitializeComponent();
        }
    }
}
