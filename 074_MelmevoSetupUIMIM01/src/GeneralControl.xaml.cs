/*
 * WPF user control whose constructor only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.MIM01
{
    public partial class GeneralControl : UserControl
    {
        public GeneralControl()
        {
            InitializeComponent();
        }
    }
}
