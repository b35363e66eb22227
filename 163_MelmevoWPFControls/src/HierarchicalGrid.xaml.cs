using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Data grid showing nested child grids for rows holding collections
    /// </summary>
    public partial class HierarchicalGrid
    {
        /// <summary>
        /// Identifies <see cref="SelectedChildItem"/> dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedChildItemProperty = DependencyProperty.Register(
            "SelectedChildItem",
            typeof(object),
            typeof(HierarchicalGrid),
            new PropertyMetadata(null));

        /// <summary>
        /// Focus events closer together than this many milliseconds are treated as one click.
        /// </summary>
        const int MillisecondsbeforeNextClick = 100;

        /// <summary>
        /// Static field, so the debounce time is shared by every grid in the process, not kept per
        /// instance.
        /// </summary>
        private static DateTime? clicktime;

        private readonly List<HierarchicalGrid> childDataGrids = new List<HierarchicalGrid>();

        /// <summary>
        /// Set while a selection is being cleared in code, so the resulting SelectionChanged does
        /// not overwrite the parent's SelectedChildItem with null.
        /// </summary>
        private bool dontSetChildSelection;

        private HierarchicalGrid parentDataGrid;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchicalGrid"/> class.
        /// </summary>
        public HierarchicalGrid()
        {
            InitializeComponent();

            CanSelectMultipleItems = false;
            GotFocus += HierarchicalGrid_GotFocus;
            SelectionChanged += HierarchicalGrid_SelectionChanged;
            Unloaded += HierarchicalGrid_OnUnloaded;
        }

        /// <summary>
        /// Gets or sets the property that reflects the value of the expander to indicate that the
        /// clicked node is actually the node that has been selected by the expander.
        /// </summary>
        /// <value>
        /// The selected child item.
        /// </value>
        public object SelectedChildItem
        {
            get { return GetValue(SelectedChildItemProperty); }
            set { SetValue(SelectedChildItemProperty, value); }
        }

        /// <summary>
        /// Shows the expander button when the first non-dictionary ICollection property holds
        /// items. It returns true once any such property is found, even when that collection is
        /// null or empty. Strings are not ICollection, so they never count.
        /// </summary>
        private bool CheckForCollectionExistance(PropertyInfo[] propertyInfos, object mainrowObject, System.Windows.Controls.Primitives.ToggleButton button)
        {
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                if (!typeof(IDictionary).IsAssignableFrom(propertyInfo.PropertyType)
                    && typeof(ICollection).IsAssignableFrom(propertyInfo.PropertyType))
                {
                    var collection = propertyInfo.GetValue(mainrowObject, null) as ICollection;
                    if (collection != null && collection.Count != 0)
                    {
                        button.Visibility = Visibility.Visible;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recursive function to clear all the selection for all of the children
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="callingByparent">if set to <c>true</c> [calling byparent].</param>
        private void ClearAllOtherChildGridSelection(HierarchicalGrid source, bool callingByparent)
        {
            // Clears selection in descendants, except in the grid that took focus and in grids on
            // the ancestor path from that grid to the root.
            if (callingByparent && !ExistInParentLine(source))
            {
                dontSetChildSelection = true;
                UnselectAll();
                UnselectAllCells();
                dontSetChildSelection = false;
            }

            foreach (HierarchicalGrid child in childDataGrids)
            {
                child.ClearAllOtherChildGridSelection(source, true);
            }

            // Walking upward goes only from the grid that started the call, so the tree is visited
            // without loops and selection stays in one grid.
            if (!callingByparent && parentDataGrid != null)
            {
                parentDataGrid.ClearAllOtherChildGridSelection(source, false);
            }
        }

        /// <summary>
        /// Determines whether [is in parent line] [the specified source].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns><c>true</c> if [is in parent line] [the specified source]; otherwise, <c>false</c>.</returns>
        private bool ExistInParentLine(HierarchicalGrid source)
        {
            // True when this grid is the source or one of its ancestors.
            bool returnvalue = (source == this);
            if (!returnvalue && source.parentDataGrid != null)
            {
                returnvalue = ExistInParentLine(source.parentDataGrid);
            }

            return returnvalue;
        }

        #region Events
        private void HierarchicalGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Workaround because on TreeViewLink Click it is raised two times and the second time every thing is selected.
            // New logic - Check the time between the two clicks.
            if (!clicktime.HasValue || (DateTime.Now - clicktime.Value).TotalMilliseconds > MillisecondsbeforeNextClick)
            {
                clicktime = DateTime.Now;
                if (parentDataGrid != null)
                {
                    parentDataGrid.ClearAllOtherChildGridSelection(this, false);
                }

                // Always check from top
                foreach (HierarchicalGrid child in childDataGrids)
                {
                    child.ClearAllOtherChildGridSelection(this, true);
                }
            }
        }

        private void HierarchicalGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The parent grid is expected in Tag; a Tag of another type throws here. Registration
            // happens on each Loaded and is undone on Unloaded, so a grid is listed at most once.
            parentDataGrid = (HierarchicalGrid)Tag;
            if (parentDataGrid != null)
            {
                parentDataGrid.RegisterAsChild(this);
            }
        }

        private void HierarchicalGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (parentDataGrid != null && !dontSetChildSelection)
            {
                // Reports this grid's selection to its direct parent only.
                parentDataGrid.SelectedChildItem = SelectedItem;
            }
        }

        private void HierarchicalGrid_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (parentDataGrid != null)
            {
                parentDataGrid.childDataGrids.Remove(this);
            }
        }

        private void RegisterAsChild(HierarchicalGrid child)
        {
            if (!childDataGrids.Contains(child))
            {
                childDataGrids.Add(child);
            }
        }

        private void toggleButtonLoaded(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Primitives.ToggleButton)sender;
            var datagridRow = (DataGridRow)button.Tag;
            if (datagridRow == null)
            {
                return;
            }

            // A row without a DataContext throws here.
            object mainrowObject = datagridRow.DataContext;
            // Properties declared on the row type itself are checked first; inherited ones are
            // searched only when none of those is a collection.
            PropertyInfo[] propertyInfos = mainrowObject.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            if (!CheckForCollectionExistance(propertyInfos, mainrowObject, button))
            {
                propertyInfos = mainrowObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                CheckForCollectionExistance(propertyInfos, mainrowObject, button);
            }
        }
        #endregion
    }
}
