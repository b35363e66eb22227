using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ChannelUsageButton.xaml
    /// </summary>
    public partial class ChannelUsageButton : UserControl
    {
        /// <summary>
        /// Behaviour comes from the XAML; this only loads it.
        /// </summary>
        public ChannelUsageButton()
        {
            this.InitializeComponent();
        }
    }
}
