/*
 * WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    public partial class SessionData : UserControl
    {
        public SessionData()
        {
            InitializeComponent();
        }
    }
}
