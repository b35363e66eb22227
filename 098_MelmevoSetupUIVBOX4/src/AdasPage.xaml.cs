using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for AdasPage.xaml
    /// </summary>
    public partial class AdasPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdasPage"/> class.
        /// </summary>
        public AdasPage()
        {
            // Loads the XAML content. The page has no code-behind logic beyond this.
            InitializeComponent();
        }
    }
}
