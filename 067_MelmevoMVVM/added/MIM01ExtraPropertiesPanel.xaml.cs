using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The MIM01 channel's extra properties in the CAN channel dialog (plainest form: the view is not in the tree).
    /// </summary>
    public partial class MIM01ExtraPropertiesPanel : UserControl
    {
        public MIM01ExtraPropertiesPanel()
        {
            InitializeComponent();
        }
    }
}
