/*
 * Code-behind for a user control whose constructor only loads its markup layout.
 */
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    public partial class LabSatSpecificationsControl : UserControl
    {
        public LabSatSpecificationsControl()
        {
            this.InitializeComponent();
        }
    }
}
