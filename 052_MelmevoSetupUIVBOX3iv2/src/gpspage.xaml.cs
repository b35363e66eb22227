/*
 * Code-behind for the GPS page, which only loads its XAML layout.
 */
using System.Windows.Controls;
using Melmevo.VBox.Setup;
using Melmevo.Core.Win.Utilities.Extensions;
using System.Windows.Threading;
using System.Windows;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for GpsPage.xaml
    /// </summary>
    public partial class GpsPage : UserControl
    {
        public GpsPage()
        {
            this.InitializeComponent();
        }

    }
}
