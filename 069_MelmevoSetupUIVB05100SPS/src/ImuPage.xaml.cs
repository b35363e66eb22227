/*
 * Code-behind for a WPF user control that adds no code of its own; everything shown on it comes
 * from its XAML.
 */
using System.Windows.Controls;
using Melmevo.MVVM;
using Melmevo.Core;
using Melmevo.SetupUI.VB05_100SPS.Imu;
using Melmevo.SetupUI.VB05_100SPS.Properties;
using static Melmevo.SetupUI.VB05_100SPS.Imu.ImuViewModel;
using Melmevo.Setup;
using System.Windows;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for ImuPage.xaml
    /// </summary>
    public partial class ImuPage : System.Windows.Controls.UserControl
    {
        public ImuPage()
        {
            // Any code that touches named elements must run after this call.
            InitializeComponent();
        }
    }
}
