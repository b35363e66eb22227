using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for LogConditionLine.xaml
    /// </summary>
    public partial class LogConditionLine : UserControl
    {
        /// <summary>
        /// Nothing beyond loading the XAML happens here.
        /// </summary>
        public LogConditionLine()
        {
            InitializeComponent();
        }
    }
}
