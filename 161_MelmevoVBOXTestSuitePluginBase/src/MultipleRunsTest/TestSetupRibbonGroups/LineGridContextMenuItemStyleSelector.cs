/*
 * Picks context-menu item styles for the line grid: a ColumnGroup item gets the group style, and
 * any other item gets the line-result column style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    public class LineGridContextMenuItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {                                   
            if (item is ColumnGroup)
            {
                // The container must be a FrameworkElement or the cast throws; FindResource
                // searches up from the container and throws if the key is not found.
                return ((FrameworkElement)container).FindResource("GroupItemStyle") as Style;
            }

            return ((FrameworkElement)container).FindResource("LineResultColumnItemStyle") as Style;
        }
    }
}
