using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Shows one copy of its item template for each item of its ItemsSource, stacked.
    /// </summary>
    public class Repeater : ItemsControl
    {
    }
}
