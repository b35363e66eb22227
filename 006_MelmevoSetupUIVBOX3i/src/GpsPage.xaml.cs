using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for GpsPage.xaml
    /// </summary>
    public partial class GpsPage : UserControl
    {
        /// <summary>
        /// Layout only; the title grid and channel table reveal share row 1 with the GPS control.
        /// </summary>
        public GpsPage()
        {
            InitializeComponent();
        }
    }
}
