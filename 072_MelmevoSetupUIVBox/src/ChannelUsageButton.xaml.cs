/*
 * Code-behind for a user control that only loads its XAML-defined layout when constructed.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    public partial class ChannelUsageButton : UserControl
    {
        #region Constructor
        public ChannelUsageButton()
        {
            InitializeComponent();
        }
        #endregion
    }
}
