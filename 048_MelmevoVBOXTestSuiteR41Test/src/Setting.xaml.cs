using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R41Test
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Creates the settings panel from its XAML.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
        }
    }
}
