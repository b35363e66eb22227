using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// The dialog of LatLongSwapViewModel: the position channels that replace a session's
    /// latitude and longitude, or that it is compared with.
    /// </summary>
    public partial class LatLongSwapDialog : Window
    {
        public LatLongSwapDialog()
        {
            InitializeComponent();
        }
    }
}
