/*
 * WPF user control whose constructor only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.MIM01
{
    public partial class SettingsControl : UserControl
    {
        public SettingsControl()
        {
            InitializeComponent();
        }
    }
}
