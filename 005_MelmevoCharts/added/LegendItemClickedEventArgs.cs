using System.Windows;

namespace Melmevo.Charts
{
    /// <summary>
    /// The arguments of a click on a legend item (Legend.LegendItemClickedEvent): the element
    /// clicked is the original source, and its DataContext is the series collection it stands for.
    /// </summary>
    public class LegendItemClickedEventArgs : RoutedEventArgs
    {
        public LegendItemClickedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
