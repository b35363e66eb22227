using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for LoggingPage.xaml
    /// </summary>
    public partial class LoggingPage : UserControl
    {
        /// <summary>
        /// Creates a new instance of the <see cref="LoggingPage"/> class.
        /// </summary>
        public LoggingPage()
        {
            // Named elements in the XAML, such as ChannelUsageTable, exist only after this call.
            InitializeComponent();
        }
    }
}
