using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The vehicle CAN connection details in the CAN channel dialog (plainest form: the view is not in the tree).
    /// </summary>
    public partial class VehicleCanConnectionDetailsPanel : UserControl
    {
        public VehicleCanConnectionDetailsPanel()
        {
            InitializeComponent();
        }
    }
}
