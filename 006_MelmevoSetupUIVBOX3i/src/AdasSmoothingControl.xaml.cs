using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for AdasSmoothingControl.xaml
    /// </summary>
    public partial class AdasSmoothingControl : UserControl
    {
        public AdasSmoothingControl()
        {
            // Named elements such as the expander exist only after this call.
            InitializeComponent();
        }
    }
}
