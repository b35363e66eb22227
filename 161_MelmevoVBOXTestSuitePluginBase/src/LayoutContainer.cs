/*
 * Models a WPF Grid as a tree of layout elements and rearranges the grid when element visibility
 * changes. RecreateLayout walks the grid's direct children and builds the tree: GridSplitters
 * become splitter elements, nested Grids with the Default context become nested LayoutContainers
 * built recursively, and other children with a non-Default context become content elements. Apply
 * instead binds a deserialized tree back to a live grid, and returns false if the structure does
 * not match. Both paths tie each content element's visibility to the view model in the grid's
 * DataContext. A Visible change on a tracked element reaches element_PropertyChanged, which calls
 * ReArrangeElements so visible elements spread over the cells of hidden ones, then recomputes this
 * container's own Visible.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core.Win;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Grid = System.Windows.Controls.Grid;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    [DataContract]
    public partial class LayoutContainer : LayoutElement
    {
        /// <summary>
        /// Raised with null event args when any direct child of the grid changes size, from
        /// handlers added in RecreateLayout and Apply.
        /// </summary>
        public event EventHandler LayoutSizeChanged;

        /// <summary>
        /// MaximiseOrRestore copies this onto nested containers whose value is still null before
        /// recursing into them.
        /// </summary>
        public PluginViewModelBase OwnerViewModel { get; set; }

        /// <summary>
        /// The base element is created with the Container context and as visible. The grid's
        /// children are then read into the model at once.
        /// </summary>
        public LayoutContainer(Grid containergrid, bool firstTime) : base(containergrid, LayoutContext.Container, LayoutContext.Default, true, firstTime)
        {
            // Must be assigned before RecreateLayout, which reads the grid's definitions and
            // children through this field.
            containerGrid = containergrid;
            RecreateLayout(firstTime);
        }

        /// <summary>
        /// Rebuilds as a non-first creation. Toolboxes are removed first, and each element's
        /// visibility is read from its current WPF Visibility rather than its default.
        /// </summary>
        public void RecreateLayout()
        {
            RecreateLayout(false);
        }

        /// <summary>
        /// Replaces the rows, columns and element lists with fresh ones read from containerGrid.
        /// With firstCreation true, elements take their default visibility; otherwise they take
        /// their current visibility.
        /// </summary>
        internal void RecreateLayout(bool firstCreation)
        {
            if (!firstCreation)
            {
                // Removing a toolbox changes the visual tree, so the search restarts after each
                // removal until no LayoutToolBox is left under the grid.
                LayoutToolBox tb = containerGrid.FindVisualChildren<LayoutToolBox>().FirstOrDefault();
                while (tb != null)
                {
                    Grid g = tb.FindVisualParent<Grid>();
                    g.Children.Remove(tb);
                    tb = containerGrid.FindVisualChildren<LayoutToolBox>().FirstOrDefault();
                }
            }
            // New lists drop every element tracked before, together with the
            // element_PropertyChanged subscriptions held by the old list.
            rows = new List<LayoutRowOrColumn>();
            columns = new List<LayoutRowOrColumn>();
            layoutElements = new List<LayoutElement>();

            // A grid without row definitions is modelled as one row with a null definition, so
            // rows always holds at least one entry. Columns below follow the same rule.
            if (containerGrid.RowDefinitions.Count > 0)
                foreach (RowDefinition rd in containerGrid.RowDefinitions)
                    rows.Add(new LayoutRowOrColumn(rd));
            else
                rows.Add(new LayoutRowOrColumn(null));
            if (containerGrid.ColumnDefinitions.Count > 0)
                foreach (ColumnDefinition cd in containerGrid.ColumnDefinitions)
                    columns.Add(new LayoutRowOrColumn(cd));
            else
                columns.Add(new LayoutRowOrColumn(null));

            // Only direct children are read here. Children of nested grids are handled by the
            // nested LayoutContainer built for that grid.
            for (int i = 0; i < containerGrid.Children.Count; i++)
            {
                FrameworkElement child = containerGrid.Children[i] as FrameworkElement;
                // On every size change of the child, the listeners are told first, then each
                // column and row model re-reads its size from its definition.
                child.SizeChanged += (o, args) =>
                {
                    LayoutSizeChanged?.Invoke(this, null);

                    foreach (LayoutRowOrColumn c in columns)
                        c.ExtractHeightOrWidthFromDefenition();
                    foreach (LayoutRowOrColumn r in rows)
                        r.ExtractHeightOrWidthFromDefenition();
                };
                
                // A splitter stretched horizontally spans across the grid between rows and is
                // tagged HorizontalSplitter. Any other alignment is tagged VerticalSplitter.
                if (child is GridSplitter)
                {
                    if (child.HorizontalAlignment == HorizontalAlignment.Stretch)
                        layoutElements.Add(new LayoutElement(child, LayoutContext.HorizontalSplitter, LayoutContext.Default, true, firstCreation));
                    else
                        layoutElements.Add(new LayoutElement(child, LayoutContext.VerticalSplitter, LayoutContext.Default, true, firstCreation));
                }
                else if (child is Grid)
                {
                    // Only a Grid with the Default context becomes a nested container. A Grid with
                    // any other context matches none of the branches and is not tracked at all.
                    if (child.GetContext() == LayoutContext.Default)
                    {
                        LayoutContainer container = new LayoutContainer(child as Grid, firstCreation);
                        AddLayoutElement(container);
                    }
                }
                else if (child.GetContext() != LayoutContext.Default)
                {
                    // When not first creation, both Hidden and Collapsed count as not visible,
                    // because only Visibility.Visible gives true.
                    bool vis = firstCreation ? child.GetVisibleByDefault() : child.Visibility == Visibility.Visible;
                    LayoutElement element = new LayoutElement(child, child.GetContext(), child.GetPreviousContext(), vis, firstCreation);
                    
                    // One hidden element is enough to mark this container for rearranging. The
                    // flag stays set until ReArrangeElements clears it.
                    if (!vis)
                        requiresReArranging = true;

                    // The grid's DataContext must be a PluginViewModelBase here. The hard cast
                    // throws for any other type, and a null DataContext fails at the call below.
                    var vm = (PluginViewModelBase)containerGrid.DataContext;

                    AddLayoutElement(element);
                    // The view model is told the element's starting visibility once. The handler
                    // after this forwards each later Visible change under the same context.
                    vm.LayoutContentVisibilityChangedMain(element.Context, element.Visible);
                    element.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == nameof(LayoutElement.Visible))
                            vm.LayoutContentVisibilityChangedMain(element.Context, element.Visible);
                    };

                    // A mouse press on the element makes its context current. A press that arrives
                    // within 10 ms of RibbonMenuLastClosedTime is ignored.
                    child.PreviewMouseDown += (_, _) =>
                    {
                        if ((DateTime.UtcNow - vm.RibbonMenuLastClosedTime).TotalMilliseconds > 10)
                            vm.CurrentContext = child.GetContext();
                    };
                }
            }
        }

        public List<LayoutElement> LayoutElements { get { return layoutElements; } }
        /// <summary>
        /// After RecreateLayout this holds at least one entry, even for a grid without row
        /// definitions.
        /// </summary>
        public List<LayoutRowOrColumn> Rows { get { return rows; } }

        /// <summary>
        /// True when this container's own flag is set, or when any nested container, checked
        /// recursively, requires it. The search stops at the first nested container that reports
        /// true.
        /// </summary>
        public bool RequiresReArranging
        {
            get
            {
                bool reaRange = requiresReArranging;
                if (!reaRange && LayoutElements != null)
                {
                    foreach (LayoutElement le in LayoutElements)
                    {
                        if (le is LayoutContainer)
                        {
                            reaRange = (le as LayoutContainer).RequiresReArranging;
                            if (reaRange)
                                break;
                        }
                    }
                }
                return reaRange;
            }
        }

        public List<LayoutRowOrColumn> Columns { get { return columns; } }

        #region DataContract Deserialisation Code ...
        /// <summary>
        /// Event subscriptions are not part of the data contract, so each deserialized element is
        /// re-subscribed here. containerGrid is still null at this point, so until Apply runs, a
        /// Visible change only updates this container's Visible and does not rearrange.
        /// </summary>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            if (layoutElements != null)
                foreach (LayoutElement element in layoutElements)
                    element.PropertyChanged += element_PropertyChanged;
        }
        #endregion

        /// <summary>
        /// Searches the whole tree depth first and returns true at the first visible element with
        /// the given context. A nested container is searched whatever its own visibility, and its
        /// own Container context is never compared.
        /// </summary>
        public bool IsAnyElementVisible(LayoutContext context)
        {
            if (layoutElements == null) return false;
            foreach(var item in layoutElements)
            {
                if(item is LayoutContainer)
                {
                    var vis = (item as LayoutContainer).IsAnyElementVisible(context);
                    if (vis)
                        return true;
                }
                else if(item.Context == context)
                {
                    if(item.Visible)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Collects, depth first in list order, the context of every visible element whose context
        /// passes IsContentArea. A context appears once for each visible element that carries it,
        /// so it can repeat.
        /// </summary>
        public List<LayoutContext> GetVisibleContentContexts()
        {
            var result = new List<LayoutContext>();
            void CollectVisible(LayoutContainer c, List<LayoutContext> sink)
            {
                if (c?.layoutElements == null) return;
                foreach (var item in c.layoutElements)
                {
                    if (item is LayoutContainer child)
                    {
                        CollectVisible(child, sink);
                    }
                    else if (item.Visible && item.Context.IsContentArea())
                    {
                        sink.Add(item.Context);
                    }
                }
            }
            CollectVisible(this, result);
            return result;
        }
        /// <summary>
        /// Sets Visible on every element in the tree with the given context, not only the first.
        /// Each change that the element raises runs element_PropertyChanged in its own container.
        /// </summary>
        public void ShowOrHideElementWithContextIfExists(LayoutContext context, bool visible)
        {
            if (layoutElements == null) return;
            foreach (LayoutElement le in layoutElements)
            {
                if (le is LayoutContainer)
                    (le as LayoutContainer).ShowOrHideElementWithContextIfExists(context, visible);
                else if (le.Context == context)
                    le.Visible = visible;
            }
        }

        /// <summary>
        /// Same walk as the single-context overload. An element matches when its context is
        /// anywhere in the list, and an empty list matches nothing.
        /// </summary>
        internal void ShowOrHideElementWithContextIfExists(List<LayoutContext> contexts, bool visible)
        {
            if (layoutElements == null) return;
            foreach (LayoutElement le in layoutElements)
            {
                if (le is LayoutContainer)
                    (le as LayoutContainer).ShowOrHideElementWithContextIfExists(contexts, visible);
                else if (contexts.Contains(le.Context))
                    le.Visible = visible;
            }
        }

        /// <summary>
        /// Each matching element is flipped from its own current state. Two matches that differ
        /// beforehand still differ afterwards.
        /// </summary>
        public void ToggleVisibilityOfContextIfExists(LayoutContext context)
        {
            if (layoutElements == null) return;
            foreach (LayoutElement le in layoutElements)
            {
                if (le is LayoutContainer)
                    (le as LayoutContainer).ToggleVisibilityOfContextIfExists(context);
                else if (le.Context == context)
                    le.Visible = !le.Visible;
            }
        }

        /// <summary>
        /// Walks the tree depth first. The first element with the context at a given level calls
        /// MaximiseOrRestore with its immediate container, and the return ends only that level's
        /// loop. A match found inside a nested container lets the outer loop continue.
        /// </summary>
        public void MaximiseOrRestore(LayoutContext context)
        {
            if (layoutElements != null)
                foreach (LayoutElement le in layoutElements)
                {
                    if (le is LayoutContainer)
                    {
                        var lc = (le as LayoutContainer);
                        if (lc.OwnerViewModel == null)
                        {
                            lc.OwnerViewModel = OwnerViewModel;

                        }
                        (le as LayoutContainer).MaximiseOrRestore(context);
                    }
                    else if (le.Context == context)
                    {
                        le.MaximiseOrRestore(this);
                        return;
                    }
                }
        }

        /// <summary>
        /// Recursively hides every visible element in the tree except the given one, and returns
        /// those it hid so the caller can restore exactly them. Splitters are skipped here because
        /// HideGridSplittersNotInuse sets their visibility during rearranging.
        /// </summary>
        internal void HideAllElementsExcept(LayoutElement element, out List<LayoutElement> elementsHidden)
        {
            elementsHidden = new List<LayoutElement>();
            foreach (LayoutElement le in LayoutElements)
            {
                // Containers are found by their Container context and cast. This relies on only
                // LayoutContainer instances carrying that context.
                if (le.Context == LayoutContext.Container)
                {
                    List<LayoutElement> hidden;
                    (le as LayoutContainer).HideAllElementsExcept(element, out hidden);
                    elementsHidden.AddRange(hidden);
                }
                else if (le.Context != LayoutContext.VerticalSplitter && le.Context != LayoutContext.HorizontalSplitter)
                {
                    // Elements that are already hidden are not listed, so restoring from
                    // elementsHidden leaves them hidden.
                    if (le != element)
                        if (le.Visible)
                        {
                            elementsHidden.Add(le);
                            le.Visible = false;
                        }
                }
            }
        }

        /// <summary>
        /// Recursively makes every hidden non-splitter element visible. It returns those that were
        /// hidden beforehand, so a caller can hide them again.
        /// </summary>
        internal void ShowAllElements(out List<LayoutElement> elementsHiddenBefore)
        {
            elementsHiddenBefore = new List<LayoutElement>();
            foreach (LayoutElement le in LayoutElements)
            {
                if (le.Context == LayoutContext.Container)
                {
                    List<LayoutElement> _elementsHiddenBefore;
                    (le as LayoutContainer).ShowAllElements(out _elementsHiddenBefore);
                    elementsHiddenBefore.AddRange(_elementsHiddenBefore);
                }
                else if (le.Context != LayoutContext.VerticalSplitter && le.Context != LayoutContext.HorizontalSplitter)
                {
                    if (!le.Visible)
                    {
                        elementsHiddenBefore.Add(le);
                        le.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// With the grid reference cleared, element_PropertyChanged no longer rearranges anything
        /// and only updates Visible.
        /// </summary>
        public override void Release()
        {
            base.Release();
            containerGrid = null;
        }

        /// <summary>
        /// Lists pairs of (Context, PreviousContext) for elements whose context differs from a
        /// non-Default previous context, including those found in nested containers. Pairs are kept
        /// regardless of order: an element with Context A and PreviousContext B adds (A,B), and a
        /// later element with Context B and PreviousContext A matches it reversed and is skipped.
        /// </summary>
        internal List<Tuple<LayoutContext, LayoutContext>> GetAllSwappedContexts()
        {
            List<Tuple<LayoutContext, LayoutContext>> contexts = new List<Tuple<LayoutContext, LayoutContext>>();

            foreach (LayoutElement el in LayoutElements)
                if (el is LayoutContainer)
                {
                    var elContexts = (el as LayoutContainer).GetAllSwappedContexts();
                    foreach (var itm in elContexts)
                       if (!contexts.Any(c=> (c.Item1 == itm.Item1 && c.Item2 == itm.Item2) || (c.Item2 == itm.Item1 && c.Item1 == itm.Item2)))
                           contexts.Add(itm);
                }
                else if(el.PreviousContext != LayoutContext.Default && el.PreviousContext != el.Context)
                    if (!contexts.Any(c => (c.Item1 == el.PreviousContext && c.Item2 == el.Context) || (c.Item2 == el.PreviousContext && c.Item1 == el.Context)))
                        contexts.Add(new Tuple<LayoutContext, LayoutContext>(el.Context, el.PreviousContext));
            return contexts;
        }


        /// <summary>
        /// Binds this deserialized model to a live grid and returns false as soon as the structure
        /// differs. The checks cover row and column counts, each definition, and each child matched
        /// by context and by grid row, column and spans. A false return can come after some
        /// definitions, elements and handlers have already been applied.
        /// </summary>
        internal bool Apply(Grid containergrid)
        {
            base.Apply(containergrid);

            // A grid without definitions counts as one row or column. This matches the single
            // null-definition entry that RecreateLayout stores for it, so rows.Count 1 against
            // zero RowDefinitions passes.
            int rowsCount = containergrid.RowDefinitions.Count == 0 ? 1 : containergrid.RowDefinitions.Count;
            int colsCount = containergrid.ColumnDefinitions.Count == 0 ? 1 : containergrid.ColumnDefinitions.Count;

            if (rows.Count != rowsCount || columns.Count != colsCount)
                return false;
            // Only real definitions are applied, so the placeholder entry for a definition-less
            // grid is never applied.
            for (int i = 0; i < containergrid.RowDefinitions.Count; i++)
                if (!rows[i].Apply(containergrid.RowDefinitions[i]))
                    return false;
            for (int i = 0; i < containergrid.ColumnDefinitions.Count; i++)
                if (!columns[i].Apply(containergrid.ColumnDefinitions[i]))
                    return false;

            // The grid is stored only after the row and column checks have passed.
            containerGrid = containergrid;
            int verticalsplits = 0;
            int horizontalsplits = 0;
            int containers = 0;
            int children = 0;
            for (int i = 0; i < containergrid.Children.Count; i++)
            {
                FrameworkElement child = containergrid.Children[i] as FrameworkElement;

                // Adds the same size-change handler as RecreateLayout does, for the newly bound
                // grid's children.
                child.SizeChanged += (o, args) =>
                {
                    LayoutSizeChanged?.Invoke(this, null);

                    foreach (LayoutRowOrColumn c in columns)
                        c.ExtractHeightOrWidthFromDefenition();
                    foreach (LayoutRowOrColumn r in rows)
                        r.ExtractHeightOrWidthFromDefenition();
                };

                if (child is GridSplitter)
                {
                    if (child.HorizontalAlignment == HorizontalAlignment.Stretch)
                    {
                        // A saved horizontal splitter matches the live one by exact row, column,
                        // row span and column span. Any difference makes Apply fail.
                        LayoutElement element = LayoutElements.FirstOrDefault(c => c.Context == LayoutContext.HorizontalSplitter && c.GridRow == Grid.GetRow(child) &&
                            c.GridColumn == Grid.GetColumn(child) && c.RowSpan == Grid.GetRowSpan(child) && c.ColumnSpan == Grid.GetColumnSpan(child));
                        if (element == null)
                            return false;
                        if (!element.Apply(child))
                            return false;
                        horizontalsplits++;
                    }
                    else
                    {
                        LayoutElement element = LayoutElements.FirstOrDefault(c => c.Context == LayoutContext.VerticalSplitter && c.GridRow == Grid.GetRow(child) &&
                            c.GridColumn == Grid.GetColumn(child) && c.RowSpan == Grid.GetRowSpan(child) && c.ColumnSpan == Grid.GetColumnSpan(child));
                        if (element == null)
                            return false;
                        if (!element.Apply(child))
                            return false;
                        verticalsplits++;
                    }
                }
                else if (child is Grid)
                {
                    // As in RecreateLayout, only Default-context grids are matched to nested
                    // containers. The nested container is applied recursively, and its failure
                    // fails this one.
                    if (child.GetContext() == LayoutContext.Default)
                    {
                        Grid subgrid = child as Grid;
                        LayoutContainer container = LayoutElements.FirstOrDefault(c => c.Context == LayoutContext.Container && c.GridRow == Grid.GetRow(child) &&
                            c.GridColumn == Grid.GetColumn(child) && c.RowSpan == Grid.GetRowSpan(child) && c.ColumnSpan == Grid.GetColumnSpan(child)) as LayoutContainer;
                        if (container == null)
                            return false;

                        if (!container.Apply(subgrid))
                            return false;
                        containers++;
                    }
                }
                else if (child.GetContext() != LayoutContext.Default)
                {
                    // Counted before the lookup, so the totals below compare live tracked children
                    // with saved ones.
                    children++;
                    LayoutElement childelement = LayoutElements.FirstOrDefault(c => c.Context == child.GetContext() && c.GridRow == Grid.GetRow(child) &&
                        c.GridColumn == Grid.GetColumn(child) && c.RowSpan == Grid.GetRowSpan(child) && c.ColumnSpan == Grid.GetColumnSpan(child));
                    if (childelement == null)
                        return false;
                    if (!childelement.Apply(child))
                        return false;


                    // Same requirement as in RecreateLayout: the DataContext must be a
                    // PluginViewModelBase.
                    var vm = (PluginViewModelBase)containergrid.DataContext;

                    vm.LayoutContentVisibilityChangedMain(childelement.Context, childelement.Visible);
                    childelement.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == nameof(LayoutElement.Visible))
                            vm.LayoutContentVisibilityChangedMain(childelement.Context, childelement.Visible);
                    };

                    child.PreviewMouseDown += (_, _) =>
                    {
                        if ((DateTime.UtcNow - vm.RibbonMenuLastClosedTime).TotalMilliseconds > 10)
                            vm.CurrentContext = child.GetContext();
                    };
                }
            }

            // These counts make sure every saved element of each kind had a live match. For
            // example, with three saved content elements but two matching live children, children
            // is 2 against 3 and Apply returns false.
            if(horizontalsplits != LayoutElements.Count(c => c.Context == LayoutContext.HorizontalSplitter))
                return false;
            if (verticalsplits != LayoutElements.Count(c => c.Context == LayoutContext.VerticalSplitter))
                return false;
            if (containers != LayoutElements.Count(c => c.Context == LayoutContext.Container))
                return false;
            // Content elements are everything that is neither a container nor a splitter, the same
            // grouping that the children counter uses.
            if (children != LayoutElements.Count(c => c.Context != LayoutContext.Container && c.Context != LayoutContext.VerticalSplitter && c.Context != LayoutContext.HorizontalSplitter))
                return false;
            return true;
        }

        /// <summary>
        /// An element that is not a container replaces the first existing element with the same
        /// Caption, which is unsubscribed and removed first. Containers are always appended.
        /// </summary>
        internal void AddLayoutElement(LayoutElement element)
        {
            if (element is not LayoutContainer)
            {
                LayoutElement el = layoutElements.FirstOrDefault(c => c.Caption == element.Caption);
                if (el != null)
                {
                    el.PropertyChanged -= element_PropertyChanged;
                    layoutElements.Remove(el);

                }
            }
            // Every added element is watched so that its Visible changes rearrange this container.
            element.PropertyChanged += element_PropertyChanged;
            layoutElements.Add(element);
        }

        /// <summary>
        /// Runs when a direct child's Visible changes. With a live grid, it marks the view model as
        /// rearranging, rearranges this level only, and then sets this container's Visible to
        /// whether any child is visible. An empty list gives false.
        /// </summary>
        void element_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LayoutElement.Visible))
            {
                if (containerGrid != null)
                {
                    if (containerGrid.DataContext is PluginViewModelBase vm)
                    {
                        ((LayoutElement)sender).Element.IsVisibleChanged += Element_IsVisibleChanged;
                        vm.LayoutReArranging = true;
                    }
                    ReArrangeElements(false);
                }
                // Setting this container's own Visible lets its parent, which subscribed through
                // AddLayoutElement, rearrange its level in the same way.
                Visible = layoutElements.Count > 0 && layoutElements.Any(c => c.Visible);
            }
        }

        /// <summary>
        /// Unsubscribes itself first so it runs once per subscription. It then clears
        /// LayoutReArranging at Background priority, which the dispatcher runs after work of higher
        /// priority that is already queued.
        /// </summary>
        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((FrameworkElement)sender).IsVisibleChanged -= Element_IsVisibleChanged;
            Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (containerGrid.DataContext is PluginViewModelBase vm)
                {
                    vm.LayoutReArranging = false;
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// A splitter stays visible only when at least one visible element lies entirely before it
        /// and at least one lies entirely after it. These elements can be splitters or containers.
        /// All returns true on an empty set, so a splitter with nothing on one side is hidden.
        /// </summary>
        private void HideGridSplittersNotInuse()
        {
            foreach (LayoutElement element in LayoutElements.Where(c => c.Context == LayoutContext.HorizontalSplitter))
            {
                // Example: a horizontal splitter at row 1 with span 1, a hidden element at row 0
                // and a visible element at row 2. Everything above is hidden, so the splitter is
                // hidden.
                if (LayoutElements.Where(c => c.GridRow + (c.RowSpan - 1) < element.GridRow).All(d => d.Visible == false) ||
                    LayoutElements.Where(c => c.GridRow > element.GridRow + (element.RowSpan - 1)).All(d => d.Visible == false))
                    element.Visible = false;
                else
                    element.Visible = true;
            }
            foreach (LayoutElement element in LayoutElements.Where(c => c.Context == LayoutContext.VerticalSplitter))
            {
                if (LayoutElements.Where(c => c.GridColumn + (c.ColumnSpan - 1) < element.GridColumn).All(d => d.Visible == false) ||
                    LayoutElements.Where(c => c.GridColumn > element.GridColumn + (element.ColumnSpan - 1)).All(d => d.Visible == false))
                    element.Visible = false;
                else
                    element.Visible = true;
            }
        }

        /// <summary>
        /// Recomputes the grid placement of this container's elements so that visible elements take
        /// over the cells of hidden ones. Passing recursive true repeats this in every nested
        /// container afterwards.
        /// </summary>
        internal void ReArrangeElements(bool recursive) 
        {
            requiresReArranging = false;

            // Splitters are updated first because their visibility decides whether their cells
            // count as occupied in the passes below.
            HideGridSplittersNotInuse();

            // The passes below read and grow the Proposed values, starting from the reset layout.
            // Nothing reaches the elements' real placement until CommitProposedLayout at the end.
            layoutElements.ForEach(c => c.ResetProposedLayout());
            int ix = 0;
            // Restores each row definition's height from its model: Auto, or Value as Star or
            // Pixel. ix advances in step with rows, and for a grid without definitions the single
            // placeholder is skipped.
            foreach (LayoutRowOrColumn r in rows)
            {
                if (containerGrid.RowDefinitions.Count > 0)
                {
                    if (r.IsAuto)
                        containerGrid.RowDefinitions[ix].Height = new GridLength(0, GridUnitType.Auto);
                    else
                        containerGrid.RowDefinitions[ix].Height = new GridLength(r.Value, r.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
                }

                ix++;
            }
            ix = 0;
            foreach (LayoutRowOrColumn r in Columns)
            {
                if (containerGrid.ColumnDefinitions.Count > 0)
                {
                    if (r.IsAuto)
                        containerGrid.ColumnDefinitions[ix].Width = new GridLength(0, GridUnitType.Auto);
                    else
                        containerGrid.ColumnDefinitions[ix].Width = new GridLength(r.Value, r.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
                }
                ix++;
            }

            // Horizontal pass. Each row is scanned left to right. An empty cell after an element
            // lets that element grow right. Empty cells before the next element are gathered and
            // that element grows left over them. Example, columns 0 to 3 with A at 0, col 1
            // hidden, B at 2 and col 3 empty: A gets span 2 and B gets span 2.
            for (int row = 0; row < rows.Count; row++)
            {
                int? startSpan = null;//Find an empty space.
                int spanLength = 1;//How big is the empty space?
                LayoutElement el = null;
                for (int col = 0; col < columns.Count; col++)
                {
                    // The visible element whose proposed rectangle covers this cell, taking the
                    // first in list order. Hidden elements are ignored, so their cells count as
                    // empty.
                    LayoutElement item = LayoutElements.FirstOrDefault(c => c.Visible && row >= c.ProposedGridRow && row <= c.ProposedGridRow + (c.ProposedRowSpan - 1) &&
                    col >= c.ProposedGridColumn && col <= c.ProposedGridColumn + (c.ProposedColumnSpan - 1));

                    if (item == null)
                    {
                        if (el != null)
                        {
                            bool doit = true;
                            // For an element spanning several rows, it grows only if the same
                            // column is also empty in the rows below the current one within its
                            // RowSpan. Otherwise it would cover a visible element there.
                            if (el.RowSpan > 1)
                            {
                                //Check that all other elements contained in extra rows that are spanned also end at the same column.
                                for (int ix62 = 1; ix62 < el.RowSpan; ix62++)
                                {
                                    int xrow = row + ix62;
                                    LayoutElement xitem = LayoutElements.FirstOrDefault(c => c.Visible && xrow >= c.ProposedGridRow && xrow <= c.ProposedGridRow + (c.ProposedRowSpan - 1) &&
                                     col >= c.ProposedGridColumn && col <= c.ProposedGridColumn + (c.ProposedColumnSpan - 1));
                                    if (xitem != null)
                                        doit = false;
                                    if (!doit)
                                        break;
                                }
                            }
                            if (doit)
                            {
                                el.ProposedColumnSpan++;
                                continue;
                            }
                        }
                        // A gap the element has grown into is not counted, so a later element in
                        // the same row cannot also claim these cells.
                        if (!startSpan.HasValue)
                            startSpan = col;
                        else
                            spanLength++;//We have another empty space.
                    }
                    else
                    {
                        // The element just found becomes the one that later empty cells in this
                        // row may extend.
                        el = item;
                        if (startSpan.HasValue)
                        {
                            bool doit = true;
                            if (el.RowSpan > 1)
                            {
                                //Check that all other elements contained in extra rows that are spanned also line up with the same start row and end at the same row.
                                for (int ix2 = 1; ix2 < el.RowSpan; ix2++)
                                {
                                    int xrow = row + ix2;
                                    for (int ix3 = 0; ix3 < spanLength; ix3++)
                                    {
                                        int xcol = startSpan.Value + ix3;
                                        LayoutElement xitem = LayoutElements.FirstOrDefault(c => c.Visible && xrow >= c.ProposedGridRow && xrow <= c.ProposedGridRow + (c.ProposedRowSpan - 1) &&
                                            xcol >= c.ProposedGridColumn && xcol <= c.ProposedGridColumn + (c.ProposedColumnSpan - 1));
                                        if (xitem != null)
                                            doit = false;
                                        if (!doit)
                                            break;
                                    }
                                    if (!doit)
                                        break;
                                }
                            }
                            if (doit)
                            {
                                // Example: col 0 empty and A at col 1 with span 1. startSpan is 0
                                // and spanLength is 1, so A moves to column 0 with span 1 + 1 = 2.
                                el.ProposedGridColumn = startSpan.Value;
                                el.ProposedColumnSpan = spanLength + el.ProposedColumnSpan;
                            }

                            // The gap is dropped whether or not the element could grow over it, so
                            // a gap that was refused is never filled by a later element.
                            startSpan = null;
                            spanLength = 1;
                        }
                    }
                }
            }

            // Vertical pass. It works like the horizontal pass but scans each column top to
            // bottom, growing elements down over empty cells and up over gaps above them. It uses
            // the column spans the horizontal pass proposed.
            for (int column = 0; column < columns.Count; column++)
            {
                int? spanStart = null;
                int spanLength = 1;
                LayoutElement el = null;
                for (int row = 0; row < rows.Count; row++)
                {
                    LayoutElement item = LayoutElements.FirstOrDefault(c => c.Visible && row >= c.ProposedGridRow && row <= c.ProposedGridRow + (c.ProposedRowSpan - 1) &&
                        column >= c.ProposedGridColumn && column <= c.ProposedGridColumn + (c.ProposedColumnSpan - 1));
                    if (item == null)
                    {
                        if (el != null)
                        {
                            bool doit = true;
                            // For a multi-column element every other column it spans must also be
                            // empty in this row. Otherwise growing down would cover a visible
                            // element. This checks the proposed span from the horizontal pass.
                            if (el.ProposedColumnSpan > 1)
                            {
                                //Check that all other elements contained in extra columns that are spanned also end at the same row.
                                for (int col = 0; col < el.ProposedColumnSpan; col++)
                                {
                                    // Checks every column of the element's proposed span in the
                                    // current row, its own column included.
                                    int xcol = el.ProposedGridColumn + col;
                                    LayoutElement xitem = LayoutElements.FirstOrDefault(c => c.Visible && row >= c.ProposedGridRow && row <= c.ProposedGridRow + (c.ProposedRowSpan - 1) &&
                                        xcol >= c.ProposedGridColumn && xcol <= c.ProposedGridColumn + (c.ProposedColumnSpan - 1));
                                    if (xitem != null)
                                        doit = false;
                                    if (!doit)
                                        break;
                                }
                            }
                            if (doit)
                            {
                                el.ProposedRowSpan++;
                                continue;
                            }
                        }
                        if (!spanStart.HasValue)
                            spanStart = row;
                        else
                            spanLength++;
                    }
                    else
                    {
                        // The element just found becomes the one that later empty cells in this
                        // column may extend.
                        el = item;
                        if (spanStart.HasValue)
                        {
                            bool doit = true;
                            // Growing up is refused if any cell of the gap in another spanned
                            // column holds a visible element.
                            if (el.ProposedColumnSpan > 1)
                            {
                                //Check that all other elemnts contained in extra columns that are spanned also line up with the same start row and end at the same row.
                                for (int col = 0; col < el.ProposedColumnSpan; col++)
                                {
                                    int xcol = el.ProposedGridColumn + col;
                                    for (int ix4 = 0; ix4 < spanLength; ix4++)
                                    {
                                        int xrow = spanStart.Value + ix4;
                                        LayoutElement xitem = LayoutElements.FirstOrDefault(c => c.Visible && xrow >= c.ProposedGridRow && xrow <= c.ProposedGridRow + (c.ProposedRowSpan - 1) &&
                                            xcol >= c.ProposedGridColumn && xcol <= c.ProposedGridColumn + (c.ProposedColumnSpan - 1));
                                        if (xitem != null) doit = false;
                                        if (!doit)
                                            break;
                                    }
                                    if (!doit)
                                        break;
                                }
                            }
                            if (doit)
                            {
                                // Example: rows 0 and 1 empty in this column and A at row 2 with
                                // span 1. spanStart is 0 and spanLength is 2, so A moves to row 0
                                // with span 2 + 1 = 3.
                                el.ProposedGridRow = spanStart.Value;
                                el.ProposedRowSpan = spanLength + el.ProposedRowSpan;
                            }
                            spanStart = null;
                            spanLength = 1;
                        }
                    }

                }
            }

            // Only now do the proposed positions become the elements' real layout.
            layoutElements.ForEach(c => c.CommitProposedLayout());

            // Nested containers are rearranged after this level, each over its own grid.
            // element_PropertyChanged passes false, so only the container whose child changed is
            // redone.
            if (recursive)
            {
                foreach (LayoutElement le in layoutElements)
                {
                    if (le is LayoutContainer)
                        (le as LayoutContainer).ReArrangeElements(true);
                }
            }
            
        }
        /// <summary>
        /// Serialized direct children only. Each nested LayoutContainer in this list holds and
        /// serializes its own elements.
        /// </summary>
        [DataMember]
        private List<LayoutElement> layoutElements;

        /// <summary>
        /// One entry per RowDefinition, or a single placeholder when the grid has none. Apply
        /// requires the same count again.
        /// </summary>
        [DataMember]
        private List<LayoutRowOrColumn> rows;
        [DataMember]
        private List<LayoutRowOrColumn> columns;

        /// <summary>
        /// Not serialized. It is null after deserialization until Apply succeeds, and again after
        /// Release. element_PropertyChanged skips rearranging while it is null.
        /// </summary>
        private Grid containerGrid;
        /// <summary>
        /// Set when RecreateLayout finds a hidden element, and cleared at the start of
        /// ReArrangeElements. It is not serialized.
        /// </summary>
        private bool requiresReArranging = false;
    }
}
