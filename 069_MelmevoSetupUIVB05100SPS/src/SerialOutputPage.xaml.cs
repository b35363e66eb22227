using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for SerialOutputPage.xaml
    /// </summary>
    public partial class SerialOutputPage : UserControl
    {
        /// <summary>
        /// Hosts a SerialOutputControl under a title and load/save config buttons.
        /// </summary>
        public SerialOutputPage()
        {
            InitializeComponent();
        }
    }
}
