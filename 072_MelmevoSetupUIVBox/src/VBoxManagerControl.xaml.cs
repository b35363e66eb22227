/*
 * Code-behind for a user control whose constructor only calls InitializeComponent to build the
 * layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Infralution.Localization.Wpf;
using Melmevo.MVVM;

namespace Melmevo.SetupUI.VBox
{
    public partial class VBoxManagerControl : UserControl
    {
        #region Constructor

        public VBoxManagerControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
