using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for ModulesPage.xaml
    /// </summary>
    public partial class ModulesPage : UserControl
    {
        public ModulesPage()
        {
            InitializeComponent();
        }
    }
}
