using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        public Setting()
        {
            // Loads the XAML layout. Named elements exist only after this call.
            InitializeComponent();
        }
    }
}
