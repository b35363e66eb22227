using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ImuPage.xaml
    /// </summary>
    public partial class ImuPage : UserControl
    {
        public ImuPage()
        {
            InitializeComponent();
        }
    }
}
