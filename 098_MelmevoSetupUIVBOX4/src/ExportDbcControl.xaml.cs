/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class ExportDbcControl : UserControl
    {
        public ExportDbcControl()
        {
            InitializeComponent();
        }
    }
}
