using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MapsLibrary.Win.Views.Controls;

/// <summary>
/// Interaction logic for ZoomControl.xaml.
/// </summary>
public partial class ZoomControl : UserControl
{
    /// <summary>
    /// Only loads XAML; none of its three buttons gets a handler here.
    /// </summary>
    public ZoomControl()
    {
        this.InitializeComponent();
    }
}
