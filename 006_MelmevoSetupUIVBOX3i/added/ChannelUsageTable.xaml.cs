namespace Melmevo.SetupUI.VBOX3i
{
    using System.Windows.Controls;

    /// <summary>
    /// The ChannelUsageTable that the UI's pages place by name; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class ChannelUsageTable : Grid
    {
        public ChannelUsageTable()
        {
            this.InitializeComponent();
        }
    }
}
