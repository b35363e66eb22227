using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ChannelsPage.xaml
    /// </summary>
    public partial class ChannelsPage : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the page adds no behaviour of its own.
        /// </summary>
        public ChannelsPage()
        {
            InitializeComponent();
        }

    }
}
