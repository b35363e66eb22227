using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanPage.xaml
    /// </summary>
    public partial class CanPage : UserControl
    {
        public CanPage()
        {
            // All content comes from the XAML; there is no code-behind logic.
            InitializeComponent();
        }
    }
}
