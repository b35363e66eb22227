using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for MfdControl.xaml
    /// </summary>
    public partial class MfdControl : UserControl
    {
        /// <summary>
        /// Hosts the General, Screens, Lap Times and Accel/Decel tabs declared in XAML.
        /// </summary>
        public MfdControl()
        {
            this.InitializeComponent();
        }
    }
}
