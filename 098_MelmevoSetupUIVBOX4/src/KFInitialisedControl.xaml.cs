using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for KFInitialisedControl.xaml
    /// </summary>
    public partial class KFInitialisedControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the control has no logic here.
        /// </summary>
        public KFInitialisedControl()
        {
            InitializeComponent();
        }
    }
}
