/*
 * Shows a window whose data context is the given tyre model, set before the XAML components are
 * initialised.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.TxPHTest.TyreInfo
{
    /// <summary>
    /// Interaction logic for TyreDialog.xaml
    /// </summary>
    public partial class TyreDialog : Window
    {
        public TyreDialog(TyreModel model)
        {
            this.DataContext = model;
            InitializeComponent();
        }
    }
}
