using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    // Controls of the CAN input set-up that the UI's files name (as a message token and as the origin
    // of a message) and the tree lacks, in their plainest form.

    /// <summary>The editor of a CAN input module's channel.</summary>
    public class ChannelSetupChannelEditor : UserControl
    {
    }

    /// <summary>The list of a CAN input module's channels.</summary>
    public class ChannelSetupChannelsListControl : UserControl
    {
    }
}
