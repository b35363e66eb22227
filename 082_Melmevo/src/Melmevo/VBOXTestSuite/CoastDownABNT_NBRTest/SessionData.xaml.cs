using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        public SessionData()
        {
            // Loads the XAML layout. Named elements exist only after this call.
            InitializeComponent();
        }
    }
}
