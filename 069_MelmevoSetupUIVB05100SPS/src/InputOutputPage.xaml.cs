/*
 * Code-behind for a WPF user control with only a constructor that builds its XAML elements; any
 * display logic sits in the markup.
 */
using System.Windows.Controls;
using Melmevo.MVVM;
using Melmevo.Core;
using Melmevo.SetupUI.VB05_100SPS.Properties;
using Melmevo.Setup;
using System.Windows;
using Melmevo.SetupUI.VB05_100SPS.InputOutput;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for InputOutputPage.xaml
    /// </summary>
    public partial class InputOutputPage : System.Windows.Controls.UserControl
    {
        public InputOutputPage()
        {
            InitializeComponent();
        }
    }
}
