/*
 * WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    public partial class Setting : UserControl
    {
        public Setting()
        {
            InitializeComponent();
        }
    }
}
