using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for CanControl.xaml
    /// </summary>
    public partial class CanControl : UserControl
    {
        /// <summary>
        /// Hosts the four CAN tabs; CanPage reads its tab items by name.
        /// </summary>
        public CanControl()
        {
            InitializeComponent();
        }
    }
}
