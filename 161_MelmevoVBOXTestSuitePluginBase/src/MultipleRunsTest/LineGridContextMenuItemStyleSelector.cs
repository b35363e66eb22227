using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Style selector to be used by the context menu
    /// on the line grid within the results screen
    /// </summary>
    public class LineGridContextMenuItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Style selector for the context menu
        /// on the line grid within the results screen
        /// </summary>
        /// <param name="item">Item to select a style for</param>
        /// <param name="container">Container holding the style, i.e. the context menu</param>
        /// <returns>The style to use</returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // ColumnGroup items get the shared group style; every other item gets the line-grid
            // column style.
            if (item is ColumnGroup)
            {
                // FindResource searches upward from the container and throws if the key is not
                // found, so the context menu or one of its ancestors must define this key.
                return (Style)((FrameworkElement)container).FindResource("GroupItemStyle");
            }
            else
            {
                // Differs from the main-grid selector only in this resource key.
                return (Style)((FrameworkElement)container).FindResource("LineResultColumnItemStyle");
            }
        }
    }
}
