using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for ImuPage.xaml
    /// </summary>
    public partial class ImuPage : UserControl
    {

        /// <summary>
        /// Code-behind only loads the XAML; the page has no logic here.
        /// </summary>
        public ImuPage()
        {
            InitializeComponent();
        }
    }
}
