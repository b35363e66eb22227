using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Map;
/// <summary>
/// Interaction logic for PathFollowSettingsDialog.xaml
/// </summary>
public partial class PathFollowSettingsDialog : Window
{
    /// <summary>
    /// Only loads the XAML layout; no other setup happens here.
    /// </summary>
    public PathFollowSettingsDialog()
    {
        InitializeComponent();
    }
}
