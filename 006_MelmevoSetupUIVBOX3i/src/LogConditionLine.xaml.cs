/*
 * WPF user control whose content is defined in its XAML; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for LogConditionLine.xaml
    /// </summary>
    public partial class LogConditionLine : UserControl
    {
        public LogConditionLine()
        {
            // Builds the XAML-declared elements, so named children exist only after this call.
            InitializeComponent();
        }
    }
}
