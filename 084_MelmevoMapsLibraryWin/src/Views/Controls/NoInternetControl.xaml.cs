using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace Melmevo.MapsLibrary.Win.Views.Controls;

/// <summary>
/// Interaction logic for NoInternetControl.
/// </summary>
public partial class NoInternetControl : UserControl
{
    /// <summary>
    /// Does nothing beyond loading its XAML, a single NoInternetIcon grid.
    /// </summary>
    public NoInternetControl()
    {
        this.InitializeComponent();
    }
}
