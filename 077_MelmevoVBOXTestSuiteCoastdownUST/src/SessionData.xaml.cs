using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// The view is defined entirely in XAML.
        /// </summary>
        public SessionData()
        {
            InitializeComponent();
        }
    }
}
