using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// Builds the session data view from its XAML.
        /// </summary>
        public SessionData()
        {
            InitializeComponent();
        }
    }
}
