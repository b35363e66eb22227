using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for CanControl.xaml
    /// </summary>
    public partial class CanControl : UserControl
    {
        /// <summary>
        /// Builds the settings, identifier and pass-through tabs declared in CanControl.xaml.
        /// </summary>
        public CanControl()
        {
            InitializeComponent();
        }
        
    }
}
