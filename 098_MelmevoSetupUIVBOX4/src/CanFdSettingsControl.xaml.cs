using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanFdSettingsControl.xaml
    /// </summary>
    public partial class CanFdSettingsControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this control adds no logic of its own.
        /// </summary>
        public CanFdSettingsControl()
        {
            InitializeComponent();
        }
    }
}
