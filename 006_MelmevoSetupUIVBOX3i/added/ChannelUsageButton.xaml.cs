namespace Melmevo.SetupUI.VBOX3i
{
    using System.Windows.Controls;

    /// <summary>
    /// The ChannelUsageButton that the UI's views place by name; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class ChannelUsageButton : UserControl
    {
        public ChannelUsageButton()
        {
            this.InitializeComponent();
        }
    }
}
