using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// The view is defined entirely in XAML.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
        }
    }
}
