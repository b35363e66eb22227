using System.Windows;
using System.Windows.Controls;

namespace Melmevo.Charts
{
    /// <summary>
    /// The legend of a chart: its items raise <see cref="LegendItemClickedEvent"/> when clicked.
    /// </summary>
    public partial class Legend : ItemsControl
    {
        public static readonly RoutedEvent LegendItemClickedEvent = EventManager.RegisterRoutedEvent(
            "LegendItemClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Legend));
    }
}
