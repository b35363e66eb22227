using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Picks a vehicle database for the CAN channel database panel (plainest form: the view is not in the tree).
    /// </summary>
    public partial class VehicleDatabaseControl : UserControl
    {
        public VehicleDatabaseControl()
        {
            InitializeComponent();
        }
    }
}
