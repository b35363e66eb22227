/*
 * Code-behind that only loads the control's XAML layout and adds no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    public partial class GeneralControl
    {
        #region Constructor
        public GeneralControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
