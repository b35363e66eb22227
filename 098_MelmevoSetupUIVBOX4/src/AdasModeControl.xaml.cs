using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for AdasModeControl.xaml
    /// </summary>
    public partial class AdasModeControl : UserControl
    {
        /// <summary>
        /// The constructor only loads the XAML. There is no code-behind logic.
        /// </summary>
        public AdasModeControl()
        {
            InitializeComponent();
        }
    }
}
