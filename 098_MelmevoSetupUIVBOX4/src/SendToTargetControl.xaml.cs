using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SendToTargetControl.xaml
    /// </summary>
    public partial class SendToTargetControl : UserControl
    {
        /// <summary>
        /// The constructor only loads the XAML. There is no code-behind logic.
        /// </summary>
        public SendToTargetControl()
        {
            InitializeComponent();
        }
    }
}
