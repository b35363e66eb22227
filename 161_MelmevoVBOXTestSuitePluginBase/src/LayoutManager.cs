using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Attached properties that mark a Grid as the layout root, tag its panels with a LayoutContext
    /// and track where a swapped panel came from, plus the swap logic that moves panels between
    /// cells and nested grids.
    /// </summary>
    public class LayoutManager
    {
        /// <summary>
        /// Apply swappings that were done by executing <see cref="SwapElements"/> in previous app execution.
        /// </summary>
        private static void ApplyAllSwappigs(Grid topLevelGrid, LayoutContainer topLevelLayoutContainer)
        {
            // Each pair is applied as a full two-way exchange, so pairs are replayed in the order
            // the container returns them; a panel named in two pairs moves twice.
            foreach (var pair in topLevelLayoutContainer.GetAllSwappedContexts())
            {
                // Getting the elements that were swapped in previous application execution
                var fromElement = GetElementByContext(pair.Item1, topLevelGrid, out var fromElemImmediateParent);
                // Both lookups return null when no panel carries the context; such a pair is
                // skipped and Apply then decides whether the saved layout still fits the grid.
                var toElement = GetElementByContext(pair.Item2, topLevelGrid, out var toElemImmediateParent);
                if (fromElement == null || toElement == null)
                    continue;

                // Saving their layout properties in order to apply them later
                var fromElementRow = Grid.GetRow(fromElement);
                var fromElementRowSpan = Grid.GetRowSpan(fromElement);
                var fromElementColumn = Grid.GetColumn(fromElement);
                var fromElementColumnSpan = Grid.GetColumnSpan(fromElement);
                // Grid positions are read before removal, since they are attached values on the
                // child and are carried with it into the other parent.
                fromElemImmediateParent.Children.Remove(fromElement);

                var toElementRow = Grid.GetRow(toElement);
                var toElementRowSpan = Grid.GetRowSpan(toElement);
                var toElementColumn = Grid.GetColumn(toElement);
                var toElementColumnSpan = Grid.GetColumnSpan(toElement);
                toElemImmediateParent.Children.Remove(toElement);

                // Applying layout properties that were saved before
                Grid.SetRow(toElement, fromElementRow);
                Grid.SetColumn(toElement, fromElementColumn);
                Grid.SetRowSpan(toElement, fromElementRowSpan);
                Grid.SetColumnSpan(toElement, fromElementColumnSpan);
                // The moved panel records the context of the slot it now occupies, which lets a
                // later swap trace the original slot.
                SetPreviousContext(toElement, pair.Item1);

                Grid.SetRow(fromElement, toElementRow);
                Grid.SetColumn(fromElement, toElementColumn);
                Grid.SetRowSpan(fromElement, toElementRowSpan);
                Grid.SetColumnSpan(fromElement, toElementColumnSpan);
                SetPreviousContext(fromElement, pair.Item2);

                // Finishing swapping - adding elements to a targeted positions
                fromElemImmediateParent.Children.Add(toElement);
                toElemImmediateParent.Children.Add(fromElement);
            }
        }

        /// <summary>
        /// Runs only when the LayoutGrid flag changes; the work waits for DataContextChanged
        /// because the view model, not the grid, holds the saved layout.
        /// </summary>
        private static void LayoutGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var attachedControl = d as Grid;
            // A new handler is attached on every flag change and never removed, so toggling the
            // flag more than once runs this block more than once per context change.
            attachedControl.DataContextChanged += (o, args) =>
            {
                // A hard cast: any non-null DataContext that is not a PluginViewModelBase throws
                // here.
                var dataContext = (PluginViewModelBase)attachedControl.DataContext;
                if (dataContext != null)
                {
                    if (dataContext.Layout == null)
                    {
                        dataContext.Layout = new LayoutContainer(attachedControl);
                        // Needed is there was a case when the application was NOT properly closed and serialized layout required re-arrangements
                        if (dataContext.Layout.RequiresReArranging)
                            dataContext.Layout.ReArrangeElements();
                    }
                    else
                    {
                        // If there were swappings in previous app execution, first they should be rolled back for a correct further layout.
                        ApplyAllSwappigs(attachedControl, dataContext.Layout);

                        // Saved swaps are replayed before Apply so the grid matches the saved
                        // state; when Apply returns false the saved layout is discarded and
                        // rebuilt from the current grid.
                        if (dataContext.Layout.Apply(attachedControl))
                        {
                            dataContext.Layout.ReArrangeElements();
                        }
                        else
                        {
                            dataContext.Layout = new LayoutContainer(attachedControl);
                            // Needed is there was a case when the application was NOT properly closed and serialized layout required re-arrangements
                            if (dataContext.Layout.RequiresReArranging)
                                dataContext.Layout.ReArrangeElements();
                        }
                    }
                    // Set on every path, including when an existing layout was reused, so the
                    // container always points at the current view model.
                    dataContext.Layout.OwnerViewModel = dataContext;
                }
            };
        }

        /// <summary>
        ///     Determines whether or not the layout should be used to create
        ///     UI for a specified value.
        /// </summary>
        public static readonly DependencyProperty LayoutGridProperty =
            DependencyProperty.RegisterAttached(
                "LayoutGrid",
                typeof(bool),
                typeof(LayoutManager),
                new FrameworkPropertyMetadata(false, LayoutGridChanged));

        /// <summary>
        /// Default value LayoutContext.Default means "never swapped"; SwapElements checks for it
        /// and falls back to the element's own Context.
        /// </summary>
        public static readonly DependencyProperty PreviousContextProperty =
            DependencyProperty.RegisterAttached(
                "PreviousContext",
                typeof(LayoutContext),
                typeof(LayoutManager),
                new FrameworkPropertyMetadata(LayoutContext.Default));

        /// <summary>
        ///     Sets the layout label to the UI container.
        /// </summary>
        public static void SetLayoutGrid(Grid element, bool value)
        {
            element.SetValue(LayoutGridProperty, value);
        }

        /// <summary>
        ///     The Layout Label to use when generating UI for the specified value.
        /// </summary>
        public static bool GetLayoutGrid(Grid element)
        {
            return (bool)element.GetValue(LayoutGridProperty);
        }

        public static void SetPreviousContext(UIElement element, LayoutContext value)
        {
            element.SetValue(PreviousContextProperty, value);
        }

        public static LayoutContext GetPreviousContext(UIElement element)
        {
            return (LayoutContext)element.GetValue(PreviousContextProperty);
        }

        /// <summary>
        ///     Context property, that is used to assign the layout rules to container
        ///     if the <see cref="LayoutGridProperty" /> is set to true.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached(
                "Context",
                typeof(LayoutContext),
                typeof(LayoutManager),
                new FrameworkPropertyMetadata(LayoutContext.Default, ContextChanged));

        private static void ContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        ///     Sets the layout label to the UI container.
        /// </summary>
        public static void SetContext(UIElement element, LayoutContext value)
        {
            element.SetValue(ContextProperty, value);
        }

        /// <summary>
        ///     Context property, that is used to assign the layout rules to container
        ///     if the <see cref="LayoutGridProperty" /> is set to true.
        /// </summary>
        public static LayoutContext GetContext(UIElement element)
        {
            return (LayoutContext)element.GetValue(ContextProperty);
        }

        #region CustomCaption Methods
        /// <summary>
        ///     Sets the element's property and its caption.
        /// </summary>
        public static void SetCustomLayoutCaption(UIElement element, string value)
        {
            element.SetValue(CustomLayoutCaptionProperty, value);
        }

        /// <summary>
        ///     The label to use when generating a caption for the specified element.
        /// </summary>
        public static readonly DependencyProperty CustomLayoutCaptionProperty =
            DependencyProperty.RegisterAttached(
                "CustomLayoutCaption",
                typeof(string),
                typeof(LayoutManager),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        ///     The label to use when generating a caption for the specified element.
        /// </summary>
        public static string GetCustomLayoutCaption(UIElement element)
        {
            return (string)element.GetValue(CustomLayoutCaptionProperty);
        }
        #endregion

        public static readonly DependencyProperty VisibleByDefaultProperty =
            DependencyProperty.RegisterAttached(
                "VisibleByDefault",
                typeof(bool),
                typeof(LayoutManager),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        ///     Sets the layout's element VisibilityByDefault flag.
        /// </summary>
        public static void SetVisibleByDefault(UIElement element, bool value)
        {
            element.SetValue(VisibleByDefaultProperty, value);
        }

        /// <summary>
        ///     Returns the layout's element value of VisibilityByDefault flag.
        /// </summary>
        public static bool GetVisibleByDefault(UIElement element)
        {
            return (bool)element.GetValue(VisibleByDefaultProperty);
        }

        /// <summary>
        /// Depth-first search through nested Grids, skipping GridSplitters. A nested Grid is only
        /// searched and never matched itself, so a context set on a Grid is never found.
        /// </summary>
        public static FrameworkElement GetElementByContext(LayoutContext context, Grid mainContainer,
            out Grid immedieteContainer)
        {
            for (int i = 0; i < mainContainer.Children.Count; i++)
            {
                if (mainContainer.Children[i] is FrameworkElement child && child is not GridSplitter)
                {
                    if (child is Grid grid)
                    {
                        // The out value from the nested search is used only when that search finds
                        // a match; a miss there is overwritten by a later match or by null at the
                        // end.
                        var foundElement = GetElementByContext(context, grid, out immedieteContainer);
                        if (foundElement != null)
                        {
                            return foundElement;
                        }
                    }
                    else
                    {
                        if (GetContext(child) == context)
                        {
                            immedieteContainer = mainContainer;
                            return child;
                        }
                    }
                }

            }
            immedieteContainer = null;
            return null;
        }

        /// <summary>
        /// Exchanges two panels' cells and parents, then rebuilds the layout. DashboardPanel
        /// building is suppressed for the whole swap and always released in finally, including on
        /// early return or exception.
        /// </summary>
        public static void SwapElements(LayoutElement fromElement, LayoutElement toElement)
        {
            Melmevo.WPF.Controls.DashboardPanel.suppressLayoutBuild = true;
            try
            {
                // Swapping a panel with itself does nothing; the finally block still clears the
                // flag.
                if (fromElement.Context == toElement.Context) return;

                var layoutContainer = (fromElement.Element.DataContext as PluginViewModelBase).Layout;
                // All panels are made visible first so both panels take part in the swap; the list
                // of those visible before is used to restore visibility at the end.
                layoutContainer.ShowAllElements(out var allVisibleElements);

                // Saving Layout properties of 'from' and 'to' elements
                var fromElementContainer = fromElement.Element.FindVisualParent<Grid>();
                var fromElementRow = Grid.GetRow(fromElement.Element);
                var fromElementRowSpan = Grid.GetRowSpan(fromElement.Element);
                var fromElementColumn = Grid.GetColumn(fromElement.Element);
                var fromElementColumnSpan = Grid.GetColumnSpan(fromElement.Element);

                var toElementContainer = toElement.Element.FindVisualParent<Grid>();
                var toElementRow = Grid.GetRow(toElement.Element);
                var toElementRowSpan = Grid.GetRowSpan(toElement.Element);
                var toElementColumn = Grid.GetColumn(toElement.Element);
                var toElementColumnSpan = Grid.GetColumnSpan(toElement.Element);

                var fromPrevCtx = GetPreviousContext(fromElement.Element);
                // A panel that has already been swapped keeps its first origin, so repeated swaps
                // always point back to the slot it started in rather than the last one.
                if (fromPrevCtx == LayoutContext.Default)
                {
                    fromPrevCtx = GetContext(fromElement.Element);
                }

                var toElementPrevCtx = GetPreviousContext(toElement.Element);
                if (toElementPrevCtx == LayoutContext.Default)
                {
                    toElementPrevCtx = GetContext(toElement.Element);
                }

                // Moving 'from' element's properties to 'to' element
                fromElementContainer.Children.Remove(fromElement.Element);
                // Both panels are detached before either is re-added, because a WPF element can
                // have only one parent at a time.
                toElementContainer.Children.Remove(toElement.Element);
                // At the moment children where added to other container - they do not have proper Layout properties yet. They haven't have sizes etc.
                fromElementContainer.Children.Add(toElement.Element);


                Grid.SetRow(toElement.Element, fromElementRow);
                Grid.SetColumn(toElement.Element, fromElementColumn);
                Grid.SetRowSpan(toElement.Element, fromElementRowSpan);
                Grid.SetColumnSpan(toElement.Element, fromElementColumnSpan);
                SetPreviousContext(toElement.Element, fromPrevCtx);

                // Applying Layout properties to 'from' element
                toElementContainer.Children.Add(fromElement.Element);
                Grid.SetRow(fromElement.Element, toElementRow);
                Grid.SetColumn(fromElement.Element, toElementColumn);
                Grid.SetRowSpan(fromElement.Element, toElementRowSpan);
                Grid.SetColumnSpan(fromElement.Element, toElementColumnSpan);
                SetPreviousContext(fromElement.Element, toElementPrevCtx);

                // Rebuilt after both moves so the saved container matches the new arrangement.
                layoutContainer.RecreateLayout();

                // Below methods update the state of layout buttons to which an element was restored, e.g. enables the 'Visibility' button.
                // It is a bit hackish way of updating state, but it is the most efficient way of doing it after swapping
                CommandManager.InvalidateRequerySuggested();
                // Restores the previous visibility from the captured contexts; panels that were
                // hidden before the swap are presumably hidden again by passing false.
                layoutContainer.ShowOrHideElementWithContextIfExists(allVisibleElements.Select(c => c.Context).ToList(), false);
            }
            finally
            {
                // Always reset the flag
                WPF.Controls.DashboardPanel.suppressLayoutBuild = false;
            }
        }
    }
}
