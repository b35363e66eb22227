using System.Windows;

namespace VBOXTestSuite.Dialogs.ChannelManager
{
    /// <summary>
    /// The view of <see cref="VbbAscFileLoadViewModel"/>: DBC files and signals for the ASC files of each VBB session.
    /// </summary>
    public partial class VbbAscFileLoadDialog : Window
    {
        public VbbAscFileLoadDialog()
        {
            InitializeComponent();
        }
    }
}
