/*
 * A WPF user control tagged with product identifier BAQ, the same identifier that R41TestViewModel
 * carries.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R41Test
{
    /// <summary>
    /// Interaction logic for R41TestView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAQ")]
    public partial class R41TestView : UserControl
    {
        public R41TestView()
        {
            // InitializeComponent loads the XAML layout, so it must run before any named element
            // of the control is used.
            InitializeComponent();
        }
    }
}
