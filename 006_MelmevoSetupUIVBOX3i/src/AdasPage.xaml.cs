using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for AdasPage.xaml
    /// </summary>
    public partial class AdasPage : UserControl
    {
        public AdasPage()
        {
            // Builds the named children from AdasPage.xaml; they are null until this runs.
            InitializeComponent();
        }
    }
}
