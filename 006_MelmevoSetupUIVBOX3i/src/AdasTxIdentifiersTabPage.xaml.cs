using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for AdasTxIdentifiersTabPage.xaml
    /// </summary>
    public partial class AdasTxIdentifiersTabPage : UserControl
    {
        /// <summary>
        /// Initalises the <see cref="AdasTxIdentifiersTabPage"/> class.
        /// </summary>
        public AdasTxIdentifiersTabPage()
        {
            // Creates the header labels declared in XAML; fields referring to them stay null
            // before this call.
            this.InitializeComponent();
        }
    }
}
