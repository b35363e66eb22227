/*
 * User control whose code-behind only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class VehicleSetOriginControl : UserControl
    {
        public VehicleSetOriginControl()
        {
            InitializeComponent();
        }
    }
}
