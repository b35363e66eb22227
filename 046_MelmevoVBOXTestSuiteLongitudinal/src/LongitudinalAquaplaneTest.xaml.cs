/*
 * Code-behind for a WPF user control. Its constructor only loads the XAML layout, and it holds no
 * logic or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    /// <summary>
    /// Interaction logic for LongitudinalAquaplaneTest.xaml
    /// </summary>
    public partial class LongitudinalAquaplaneTest : UserControl
    {
        public LongitudinalAquaplaneTest()
        {
            InitializeComponent();
        }
    }
}
