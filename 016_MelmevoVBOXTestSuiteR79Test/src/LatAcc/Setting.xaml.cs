using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Builds the settings view from its XAML.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
        }
    }
}
