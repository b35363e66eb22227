using System.Windows;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Walks up the element tree (the edit and delete buttons look for the button that holds the
    /// clicked element).
    /// </summary>
    internal static class TreeHelper
    {
        /// <summary>
        /// The element's parent: a content element's logical parent, else its visual parent, else its
        /// logical parent; null at the top of the tree.
        /// </summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            if (child is ContentElement contentElement)
            {
                return ContentOperations.GetParent(contentElement) ?? (contentElement as FrameworkContentElement)?.Parent;
            }

            return (child is Visual ? VisualTreeHelper.GetParent(child) : null) ?? (child as FrameworkElement)?.Parent;
        }
    }
}
