using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// The channel usage table of the CAN and logging pages, in its plainest form.
    /// </summary>
    public partial class ChannelUsageTable : Grid
    {
        public ChannelUsageTable()
        {
            this.InitializeComponent();
        }
    }
}
