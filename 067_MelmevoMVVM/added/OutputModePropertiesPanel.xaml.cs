using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The channel's output mode properties in the CAN channel dialog (plainest form: the view is not in the tree).
    /// </summary>
    public partial class OutputModePropertiesPanel : UserControl
    {
        public OutputModePropertiesPanel()
        {
            InitializeComponent();
        }
    }
}
