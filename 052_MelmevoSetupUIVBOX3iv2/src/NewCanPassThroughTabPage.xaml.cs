using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for NewCanPassThroughTabPage.xaml
    /// </summary>
    public partial class NewCanPassThroughTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewCanPassThroughTabPage"/> class.
        /// </summary>
        public NewCanPassThroughTabPage()
        {
            // Builds the controls declared in the XAML; this page has no code logic of its own.
            this.InitializeComponent();
        }
    }
}
