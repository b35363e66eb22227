/*
 * Returning false here makes the control wrap every item, even a UI element, in a generated
 * container, so the item template applies.
 */
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    public class DataTemplatedItemsControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
