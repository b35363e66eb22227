/*
 * WPF user control, tagged with product identifier "BAK", that only loads its XAML markup.
 */
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    [PluginView(ProductIdentifier = "BAK")]
    public partial class J2909BrakeTest : UserControl
    {
        public J2909BrakeTest()
        {
            // Builds the XAML-defined content; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
