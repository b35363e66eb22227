using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Searches of the visual tree.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/> at most <paramref name="maxLevels"/>
        /// levels up (the element itself not included); null when there is none.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child, int maxLevels = int.MaxValue)
            where T : DependencyObject
        {
            DependencyObject current = child;
            for (int level = 0; level < maxLevels && current != null; level++)
            {
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
                if (current is T match)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest logical-tree ancestor of type <typeparamref name="T"/> (the element itself not
        /// included); null when there is none.
        /// </summary>
        public static T FindLogicalParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            for (DependencyObject current = LogicalTreeHelper.GetParent(child); current != null; current = LogicalTreeHelper.GetParent(current))
            {
                if (current is T match)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// The descendants of type <typeparamref name="T"/> down to <paramref name="maxDepth"/>
        /// levels, in tree order. With <paramref name="searchInsideMatches"/> false the search
        /// does not go on into a match's own children.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent, int maxDepth = int.MaxValue, bool searchInsideMatches = true)
            where T : DependencyObject
        {
            if (parent == null || maxDepth <= 0)
            {
                yield break;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    yield return match;
                    if (!searchInsideMatches)
                    {
                        continue;
                    }
                }
                foreach (T descendant in FindVisualChildren<T>(child, maxDepth - 1, searchInsideMatches))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>Whether an adorner of type <typeparamref name="T"/> is on <paramref name="element"/> in this layer.</summary>
        public static bool ContainsAdorner<T>(this AdornerLayer layer, UIElement element)
            where T : Adorner
        {
            return layer?.GetAdorners(element)?.OfType<T>().Any() == true;
        }
    }
}
