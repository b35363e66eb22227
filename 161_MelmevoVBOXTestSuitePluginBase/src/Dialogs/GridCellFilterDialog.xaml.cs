using System.Windows;

/// <summary>
/// Interaction logic for GridCellFilterDialog.xaml
/// </summary>
namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs
{
    public partial class GridCellFilterDialog : Window
    {
        /// <summary>
        /// Only loads the XAML; the window defines no content.
        /// </summary>
        public GridCellFilterDialog()
        {
            InitializeComponent();
        }
    }
}
