using System.Windows.Controls;

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for ChannelsPage.xaml
    /// </summary>
    public partial class ChannelsPage : UserControl
    {
        /// <summary>
        /// Page wrapping the channel editor under a title with load and save buttons.
        /// </summary>
        public ChannelsPage()
        {
            InitializeComponent();
        }
    }
}
