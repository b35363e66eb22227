using System.Windows.Controls;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// The channel set-up control, in its plainest form: the module expander selected in it (module,
    /// index, unit type), shared by every instance as the send-to-MFD and send-over-serial lists
    /// share theirs.
    /// </summary>
    public partial class ChannelSetupControl : UserControl
    {
        public ChannelSetupControl()
        {
            this.InitializeComponent();
        }

        internal static (RecordId Id, int Index, ushort Offset) SelectedExpander { get; set; }
    }
}
