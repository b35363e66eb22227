using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Map;
/// <summary>
/// Interaction logic for PathOrOutlineDialog.xaml
/// </summary>
public partial class PathOrOutlineDialog : Window
{
    /// <summary>
    /// Commands and data reach this window only through DataContext bindings.
    /// </summary>
    public PathOrOutlineDialog()
    {
        InitializeComponent();
    }
}
