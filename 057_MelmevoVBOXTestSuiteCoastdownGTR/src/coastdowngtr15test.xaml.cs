/*
 * WPF user control whose layout comes from its XAML markup, tagged as a plugin view with product
 * identifier "BAL".
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    /// <summary>
    /// Interaction logic for CoastdownGTR15Test.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAL")]
    public partial class CoastdownGTR15Test : UserControl
    {
        public CoastdownGTR15Test()
        {
            // Builds the XAML-declared content, so it must run before the control's named elements
            // are used.
            InitializeComponent();
        }
    }
}
