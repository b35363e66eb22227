/*
 * Picks context-menu item styles for the main grid: a ColumnGroup item gets the group style, and
 * every other item gets the main-result column style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    public class MainGridContextMenuItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {                                   
            if (item is ColumnGroup)
                return ((FrameworkElement)container).FindResource("GroupItemStyle") as Style;
            return ((FrameworkElement)container).FindResource("MainResultColumnItemStyle") as Style;
        }
    }
}
