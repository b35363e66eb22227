using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R41Test
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// Creates the session data panel from its XAML.
        /// </summary>
        public SessionData()
        {
            InitializeComponent();
        }
    }
}
