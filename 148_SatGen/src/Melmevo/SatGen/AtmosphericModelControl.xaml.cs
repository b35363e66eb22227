/*
 * Code-behind for a user control whose constructor only loads its markup layout.
 */
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    public partial class AtmosphericModelControl : UserControl
    {
        public AtmosphericModelControl()
        {
            this.InitializeComponent();
        }
    }
}
