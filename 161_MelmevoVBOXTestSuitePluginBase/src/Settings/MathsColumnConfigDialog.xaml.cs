/*
 * Code-behind window for the maths column configuration dialog; only loads its XAML.
 */
using System.Windows;
namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    public partial class MathsColumnConfigDialog : Window
    {
        public MathsColumnConfigDialog()
        {
            InitializeComponent();
        }
    }
}
