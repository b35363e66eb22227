/*
 * Code-behind for a WPF user control whose constructor only builds the elements declared in its
 * XAML, so layout and bindings live in the markup.
 */
using System.Windows.Controls;
using Melmevo.MVVM;
using Melmevo.Core;
using Melmevo.SetupUI.VB05_100SPS.Gps;
using Melmevo.SetupUI.VB05_100SPS.Properties;
using static Melmevo.SetupUI.VB05_100SPS.Gps.GpsViewModel;
using Melmevo.Setup;
using System.Windows;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for GpsPage.xaml
    /// </summary>
    public partial class GpsPage : System.Windows.Controls.UserControl
    {
        public GpsPage()
        {
            // Named XAML elements are null until this call builds the tree.
            InitializeComponent();
        }
    }
}
