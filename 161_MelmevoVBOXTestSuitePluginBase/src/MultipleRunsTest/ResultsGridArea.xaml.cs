/*
 * Shows the multiple-runs results in three data grids (main per-run results, line results and
 * frequency distribution) whose columns come from GridColumnInfo objects held by the view models.
 * Each grid's Loaded handler stores the grid in a field, builds its columns and registers a
 * refresh callback on the control's MultipleRunsTestViewModel. The main grid also installs copy
 * and column-editing delegates on its ResultGridAreaViewModel, and swaps them when that
 * DataContext changes. Mouse handlers switch between cell selection and a virtual full-row
 * selection, and selection changes are written back to the GridColumnInfo objects so cell styles
 * can refresh. Main-grid column edits run through the application dispatcher and keep the
 * LeftColumn/RightColumn links between neighbouring GridColumnInfo objects.
 */
using QuaneniaSoftware.Windows;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.Licensing;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Win;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.LapTimingReport;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Interaction logic for ResultsGridArea.xaml
    /// </summary>
    public partial class ResultsGridArea : UserControl
    {
        /// <summary>
        /// Set in resultsGrid_Loaded. Every delegate installed by InitialiseDelegates dereferences
        /// it, so they can only run after that handler has run.
        /// </summary>
        private MelmevoDataGrid resultGrid;
        /// <summary>
        /// Set in LineResultGrid_Loaded. ResetSelectionUnit and the line-grid copy methods expect
        /// it to be loaded as well.
        /// </summary>
        private MelmevoDataGrid lineResultGrid;
        private MelmevoDataGrid frequencyDistGrid;
        /// <summary>
        /// Cell under the pointer at the last left-button press made without Ctrl or Shift. Mouse
        /// move and mouse up compare against it to tell a click on one cell from a drag across
        /// cells.
        /// </summary>
        private DataGridCell cellSelectedOnMouseDown;

        public ResultsGridArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the grid, then returns early while the grid has no DataContext, so nothing is
        /// built or registered until a later load with data. Otherwise it builds the columns and
        /// hands the refresh and scroll callbacks to the control's own view model. The control's
        /// view model differs from the grid's, which is a ResultGridAreaViewModel.
        /// </summary>
        private void resultsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            resultGrid = (MelmevoDataGrid)sender;
            if (resultGrid.DataContext == null)
            {
                return;
            }

            resultGrid.SetVirtualRowSelectionMode(DataGridSelectionUnit.Cell);

            RefreshColumnsInMainResultGrid();

            // The control's DataContext is cast directly, so anything other than a
            // MultipleRunsTestViewModel throws here.
            var vm = (MultipleRunsTestViewModel)DataContext;
            vm.RefreshMainResultColumnsInGrid = RefreshColumnsInMainResultGrid;
            vm.ScrollToEnd = ScrollToEnd;

            // The subscription handles later session switches. The context already set raises no
            // change event, so the check below wires it directly.
            resultGrid.DataContextChanged += ResultGrid_DataContextChanged;
            if ((resultGrid.DataContext is ResultGridAreaViewModel grd))
            {
                InitialiseDelegates(grd);
            }
        }


        /// <summary>
        /// Matches by reference: the grid must hold the same DataGridColumn instance that
        /// col.GetGridColumn returns.
        /// </summary>
        private bool HasColumnInTestResult(GridColumnInfo col)
        {
            return resultGrid.Columns.Any(c => c == col.GetGridColumn());
        }

        /// <summary>
        /// Detaches every callback from a view model that is being replaced, so it can no longer
        /// drive this control's grids. Mirrors InitialiseDelegates member by member.
        /// </summary>
        private void ClearDelegates(ResultGridAreaViewModel grd)
        {
            grd.CopyMainResultsToClipBoard = null;
            grd.CopyLineResultsToClipBoard = null;
            grd.CopyMainResultCells = null;
            grd.CopyLineResultCells = null;
            grd.CopySelectedRowInMainResultToClipBoard = null;
            grd.CopySelectedRowInLineResultToClipBoard = null;
            grd.AddSingleDynamicColumnInTestResult = null;
            grd.RemoveColumnInTestResult = null;
            grd.HasColumnInTestResult = null;
            grd.WhenSessionLoaded = null;
            grd.BeforeClearFilter = null;

        }

        /// <summary>
        /// The view model reaches the grids only through these delegates. Both the session-loaded
        /// and before-clear-filter hooks reset the grids to cell selection.
        /// </summary>
        private void InitialiseDelegates(ResultGridAreaViewModel grd)
        {
            grd.CopyMainResultsToClipBoard = CopyMainResults;
            grd.CopyLineResultsToClipBoard = CopyLineResults;
            grd.CopyMainResultCells = CopyMainGridCells;
            grd.CopyLineResultCells = CopyLineGridCells;
            grd.CopySelectedRowInMainResultToClipBoard = CopySelectedRowInMainGrid;
            grd.CopySelectedRowInLineResultToClipBoard = CopySelectedRowInLineGrid;
            grd.AddSingleDynamicColumnInTestResult = AddSingleDynamicColumnInTestResult;
            grd.RemoveColumnInTestResult = RemoveColumn;
            grd.HasColumnInTestResult = HasColumnInTestResult;
            grd.WhenSessionLoaded = ResetSelectionUnit;
            grd.BeforeClearFilter = ResetSelectionUnit;
        }

        /// <summary>
        /// Runs synchronously on the application dispatcher, so callers on other threads wait until
        /// both grids have been switched back to cell selection.
        /// </summary>
        private void ResetSelectionUnit()
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                resultGrid.SetVirtualRowSelectionMode(DataGridSelectionUnit.Cell);
                lineResultGrid.SetVirtualRowSelectionMode(DataGridSelectionUnit.Cell);
            });
        }

        /// <summary>
        /// On a session switch the old view model loses its delegates and its session-based dynamic
        /// columns are removed from the grid. The new view model then gets the delegates, and its
        /// own session columns are appended.
        /// </summary>
        private void ResultGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ResultGridAreaViewModel grd)
            {
                ClearDelegates(grd);
                // Clear all the dynamic columns which are created based on condition in previous session
                var column = resultGrid.Columns.FirstOrDefault(c => grd.SessionBasedDynamicColumns.Any(d => d.GetGridColumn() == c));
                // The search is repeated after each removal rather than removing while enumerating
                // Columns. For example, two matching columns take two passes, and the third search
                // returns null.
                while (column != null)
                {
                    resultGrid.Columns.Remove(column);
                    column = resultGrid.Columns.FirstOrDefault(c => grd.SessionBasedDynamicColumns.Any(d => d.GetGridColumn() == c));
                }
            }

            if (e.NewValue is ResultGridAreaViewModel grd1)
            {
                InitialiseDelegates(grd1);
                //This is done to show the session based dymic columns
                foreach (var col in grd1.SessionBasedDynamicColumns)
                {
                    // Columns already present are skipped. With a null left column and a null
                    // list, AddSingleDynamicColumnInTestResult appends at the end and links to the
                    // current last column.
                    if (resultGrid?.Columns != null && !resultGrid.Columns.Any(c => c == col.GetGridColumn()))
                    {
                        AddSingleDynamicColumnInTestResult(col, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current cell selection without the header row, then restores IncludeHeader so
        /// the full-table and row copies keep their headers.
        /// </summary>
        private void CopyMainGridCells()
        {
            resultGrid.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;
            ApplicationCommands.Copy.Execute(null, resultGrid);
            resultGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        }

        /// <summary>
        /// Same as CopyMainGridCells, for the line result grid.
        /// </summary>
        private void CopyLineGridCells()
        {
            lineResultGrid.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;
            ApplicationCommands.Copy.Execute(null, lineResultGrid);
            lineResultGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        }

        /// <summary>
        /// The row chosen by the virtual full-row mode lives only in SelectedItem2. So this
        /// switches to real FullRow selection, selects that item, copies, then clears the selection
        /// and returns to Cell.
        /// </summary>
        private void CopySelectedRowInMainGrid()
        {
            resultGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            resultGrid.SelectedItem = resultGrid.SelectedItem2;
            ApplicationCommands.Copy.Execute(null, resultGrid);
            resultGrid.SelectedItem = null;
            resultGrid.SelectionUnit = DataGridSelectionUnit.Cell;
        }

        /// <summary>
        /// Same sequence as CopySelectedRowInMainGrid, for the line result grid.
        /// </summary>
        private void CopySelectedRowInLineGrid()
        {
            lineResultGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            lineResultGrid.SelectedItem = lineResultGrid.SelectedItem2;
            ApplicationCommands.Copy.Execute(null, lineResultGrid);
            lineResultGrid.SelectedItem = null;
            lineResultGrid.SelectionUnit = DataGridSelectionUnit.Cell;
        }

        /// <summary>
        /// Selects every cell and copies with the current mode (header included by default), then
        /// rewrites the clipboard text with the header string in front. If the copy left no text,
        /// the header is not written. All cells stay selected afterwards.
        /// </summary>
        private void CopyMainResults(string header)
        {
            resultGrid.SelectAllCells();
            ApplicationCommands.Copy.Execute(null, resultGrid);
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                var text = Clipboard.GetText(TextDataFormat.Text);
                Clipboard.SetText(header + text, TextDataFormat.Text);
            }
        }

        /// <summary>
        /// Selects every cell and copies with the current mode, with no extra header text.
        /// </summary>
        private void CopyLineResults()
        {
            lineResultGrid.SelectAllCells();
            ApplicationCommands.Copy.Execute(null, lineResultGrid);
        }

        /// <summary>
        /// To Refresh columns in Main result grid whenever a condition is Added/Removed/Renamed
        /// </summary>
        private void RefreshColumnsInMainResultGrid()
        {
            // Runs synchronously on the dispatcher, so the column changes happen on the UI thread
            // whatever thread requests them.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                var zxc = (MultipleRunsTestViewModel)DataContext;
                var selectedSession = zxc.SelectedGridSession;
                // The column definitions come from the selected session of the control's view
                // model, not from the grid's DataContext.
                List<GridColumnInfo> gridColumnInfos = selectedSession.GridColumns;
                //Remove all Main result grid columns which are not present in the gridColumnInfos variable
                for (int i = resultGrid.Columns.Count - 1; i >= 0; i--)
                {
                    {
                        // Walks backwards so RemoveAt(i) never shifts a column that is still to be
                        // checked. Columns that are kept are refreshed in place.
                        var colInfo = gridColumnInfos.FirstOrDefault(c => c.GetGridColumn() == resultGrid.Columns[i]);
                        if (colInfo == null)
                        {
                            resultGrid.Columns.RemoveAt(i);
                        }
                        else
                        {
                            colInfo.RefreshGridColumn();
                        }
                    }
                }
                //Renumber the main result grid columns by their order.
                zxc.RenumberMainColumnsByOrder();

                // Ordered by Order after renumbering, so inserts proceed left to right and each
                // one lands after its left neighbours are already placed.
                gridColumnInfos = gridColumnInfos.OrderBy(c => c.Order).ToList();
                foreach (GridColumnInfo column in gridColumnInfos)
                {
                    DataGridColumn gridColumn = column.GetGridColumn();
                    {
                        // Captured before any removal in this pass. A column with a sort direction
                        // installs a RunComparer as the view's CustomSort. Each such column
                        // replaces the previous comparer, so the last sorted column in order
                        // decides.
                        var alreadyHasColumn = resultGrid.Columns.Contains(gridColumn);

                        //Add sorting to the collection view
                        if (gridColumn.SortDirection.HasValue)
                        {
                            (resultGrid.ItemsSource as ListCollectionView).CustomSort = new RunComparer(column, gridColumn.SortDirection.Value);
                        }
                        // Only columns out of position are moved: removed if present, then
                        // inserted at Order, or appended if Order exceeds the count. Example: a
                        // column with Order 1 at DisplayIndex 2 is removed and reinserted at index
                        // 1. With 3 columns, Order 5 is appended.
                        if (gridColumn.DisplayIndex != column.Order)
                        {
                            //Remove column if it exists already on the correct order changes
                            if (alreadyHasColumn && gridColumn.DisplayIndex != column.Order)
                            {
                                resultGrid.Columns.Remove(gridColumn);
                            }
                            if (column.Order > resultGrid.Columns.Count)
                            {
                                resultGrid.Columns.Add(gridColumn);
                            }
                            else
                            {
                                resultGrid.Columns.Insert(column.Order, gridColumn);
                            }
                            // When the notes column is placed, every row currently in the grid
                            // gets this GridColumnInfo as its NotesColumn.
                            if(column.IsNotesColumn)
                            {
                                resultGrid?.Items?.Cast<TestRunResultBase>()?.ToList()?.ForEach(c => c.NotesColumn = column);
                            }
                        }
                    }
                }
                //Left and right Column Update no reactiveness
                for (int i = 0; i < gridColumnInfos.Count; i++)
                {
                    // Rebuilds the neighbour links from the ordered list. For infos A, B, C this
                    // gives A.Left=null, A.Right=B, B.Left=A, B.Right=C, C.Left=B, C.Right=null.
                    var currentColumnInfo = gridColumnInfos[i];
                    if (currentColumnInfo != null)
                    {
                        if (i != 0)
                        {
                            var leftColumnInfo = gridColumnInfos[i - 1];
                            currentColumnInfo.LeftColumn = leftColumnInfo;
                        }
                        else
                        {
                            currentColumnInfo.LeftColumn = null;
                        }
                        // The right link is cleared at the last info and also at the index of the
                        // grid's last column.
                        if (i != resultGrid.Columns.Count - 1 && i != gridColumnInfos.Count - 1)
                        {
                            var rightGridColumninfo = gridColumnInfos[i + 1];
                            currentColumnInfo.RightColumn = rightGridColumninfo;
                        }
                        else
                        {
                            currentColumnInfo.RightColumn = null;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// With no left column, the new column is appended and linked after the info of the grid's
        /// current last column, looked up in the view model's GridColumns. With a left column, it
        /// is linked after that column, and to the column shown just right of it if that one is in
        /// existingDynamicColumns. It is then placed at the left column's DisplayIndex plus one.
        /// Callers that pass a left column must also pass the list whenever a column sits to its
        /// right.
        /// </summary>
        private void AddSingleDynamicColumnInTestResult(GridColumnInfo column, GridColumnInfo leftDynamicColumn, List<GridColumnInfo> existingDynamicColumns)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                if (leftDynamicColumn == null)
                {
                    if (resultGrid.Columns.Count != 0)
                    {
                        var lastGridColumn = resultGrid.Columns[resultGrid.Columns.Count - 1];
                        GridColumnInfo lastColumnInfo = ((ResultGridAreaViewModel)resultGrid.DataContext).GridColumns
                            .FirstOrDefault(c => c.GetGridColumn() == lastGridColumn);

                        if (lastColumnInfo != null)
                        {
                            lastColumnInfo.RightColumn = column;
                            column.LeftColumn = lastColumnInfo;
                        }
                    }

                    DataGridColumn dataGridColumn = column.GetGridColumn();

                    // Add the column to the grid
                    resultGrid.Columns.Add(dataGridColumn);
                }
                else
                {
                    leftDynamicColumn.RightColumn = column;

                    column.LeftColumn = leftDynamicColumn;

                    DataGridColumn leftGridColumn = leftDynamicColumn.GetGridColumn();
                    // Holds the left column's display index; the neighbour to link and the new
                    // position are both one past it.
                    int rightGridColumnIndex = leftGridColumn.DisplayIndex;
                    //Get the column on right of left column
                    DataGridColumn rightGrdColumn = resultGrid.Columns.FirstOrDefault(c => c.DisplayIndex == rightGridColumnIndex + 1);
                    if (rightGrdColumn != null)
                    {
                        GridColumnInfo rightColumnInfo = existingDynamicColumns.FirstOrDefault(c => c.GetGridColumn() == rightGrdColumn);

                        if (rightColumnInfo != null)
                        {
                            column.RightColumn = rightColumnInfo;

                            rightColumnInfo.LeftColumn = column;
                        }
                    }
                    DataGridColumn dataGridColumn = column.GetGridColumn();

                    resultGrid.Columns.Add(dataGridColumn);
                    // Setting DisplayIndex makes the DataGrid shift the other columns. Example:
                    // left at 3 puts the new column at 4, and the column previously at 4 moves to
                    // 5.
                    dataGridColumn.DisplayIndex = rightGridColumnIndex + 1;
                }
            });
        }

        /// <summary>
        /// Clears the links of the neighbours that point at this column, then removes its grid
        /// column. If another column now occupies the vacated collection index, it is linked to the
        /// column before it, or given no left link if it is first. Indices here are positions in
        /// Columns, not DisplayIndex.
        /// </summary>
        private void RemoveColumn(GridColumnInfo columnInfo)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                ResultGridAreaViewModel vm = (ResultGridAreaViewModel)resultGrid.DataContext;

                GridColumnInfo columnInfoOnRight = vm.GridColumns.FirstOrDefault(c => c.LeftColumn == columnInfo);

                if (columnInfoOnRight != null)
                {
                    columnInfoOnRight.LeftColumn = null;
                }

                GridColumnInfo columnInfoOnLeft = vm.GridColumns.FirstOrDefault(c => c.RightColumn == columnInfo);

                if (columnInfoOnLeft != null)
                {
                    columnInfoOnLeft.RightColumn = null;
                }

                DataGridColumn dataGridColumn = columnInfo.GetGridColumn();

                int ind = resultGrid.Columns.IndexOf(dataGridColumn);

                // Remove the dynamic column from the grid
                if (ind != -1)
                {
                    resultGrid.Columns.Remove(dataGridColumn);
                    // Example: removing B from A, B, C (index 1) finds C now at index 1 and A at
                    // index 0, so C.Left=A and A.Right=C. Removing the last column skips this, and
                    // its left neighbour's right link stays cleared.
                    if (resultGrid.Columns.Count - 1 >= ind)
                    {
                        // Get the gridcolumninfo where the gridcolumn needs to inserted
                        var leftGridColumnInfo = vm.GridColumns.Find(c => c.GetGridColumn() == resultGrid.Columns[ind]);

                        if (leftGridColumnInfo != null)
                        {
                            if (ind == 0)
                            {
                                leftGridColumnInfo.LeftColumn = null;
                            }
                            else
                            {
                                var rightGridColumnInfo = vm.GridColumns.Find(c => c.GetGridColumn() == resultGrid.Columns[ind - 1]);
                                if (rightGridColumnInfo != null)
                                {
                                    leftGridColumnInfo.LeftColumn = rightGridColumnInfo;
                                    rightGridColumnInfo.RightColumn = leftGridColumnInfo;
                                }
                                else
                                {
                                    leftGridColumnInfo.LeftColumn = null;
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Writes the dragged column's new position back into Order, so the next
        /// RefreshColumnsInMainResultGrid keeps the user's arrangement. Columns without a
        /// GridColumnInfo are ignored.
        /// </summary>
        private void resultsGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            ResultGridAreaViewModel vm = ((ResultGridAreaViewModel)resultGrid.DataContext);
            if (vm != null)
            {
                GridColumnInfo changedColumn = vm.GridColumns.FirstOrDefault(c => c.GetGridColumn() == e.Column);
                if (changedColumn != null)
                {
                    changedColumn.Order = e.Column.DisplayIndex;
                }
            }
        }

        /// <summary>
        /// Like resultsGrid_Loaded, it skips everything while the grid has no DataContext, but it
        /// installs no delegates and does not watch for DataContext changes.
        /// </summary>
        private void LineResultGrid_Loaded(object sender, RoutedEventArgs e)
        {
            lineResultGrid = (MelmevoDataGrid)sender;
            if (lineResultGrid.DataContext == null)
            {
                return;
            }

            lineResultGrid.SetVirtualRowSelectionMode(DataGridSelectionUnit.Cell);
            RefreshColumnsInLineResultGrid();
            ((MultipleRunsTestViewModel)DataContext).RefreshLineResultColumnsInGrid = RefreshColumnsInLineResultGrid;
        }

        /// <summary>
        /// Unlike the main grid refresh, this runs on the calling thread and places columns by
        /// collection index rather than DisplayIndex. It also rebuilds the view's SortDescriptions
        /// from each column's sort direction.
        /// </summary>
        private void RefreshColumnsInLineResultGrid()
        {
            var vm = (MultipleRunsTestViewModel)DataContext;
            List<GridColumnInfo> gridColumnInfos = vm.LineResultGridColumns.ToList();
            //Remove all line result grid columns which are not present in the gridColumnInfos variable
            for (int i = lineResultGrid.Columns.Count - 1; i >= 0; i--)
            {
                if (!gridColumnInfos.Any(c => c.GetGridColumn() == lineResultGrid.Columns[i]))
                {
                    lineResultGrid.Columns.RemoveAt(i);
                }

            }
            // Sorts with GridColumnInfo's own comparison, then renumbers Order to match list
            // position. For example, three columns get 0, 1 and 2.
            gridColumnInfos.Sort();
            int temp = 0;
            foreach (var item in gridColumnInfos)
            {
                item.Order = temp++;
            }
            var sortDescriptions = lineResultGrid.Items.SortDescriptions;
            // Cleared first so sorts from a previous refresh do not pile up. Several sorted
            // columns become a multi-level sort in column order.
            sortDescriptions.Clear();

            foreach (GridColumnInfo column in gridColumnInfos)
            {
                DataGridColumn gridColumn = column.GetGridColumn();

                int index = lineResultGrid.Columns.IndexOf(gridColumn);
                if (gridColumn.SortDirection != null)
                {
                    sortDescriptions.Add(new SortDescription(column.BindingPropertyName, (ListSortDirection)gridColumn.SortDirection));
                }
                if (index != column.Order)
                {
                    if (index != -1 && index != column.Order) //Remove column if it exists already on the correct order changes
                    {
                        lineResultGrid.Columns.Remove(gridColumn);
                    }
                    // Any Order at or beyond the current count appends the column at the end.
                    if (column.Order >= lineResultGrid.Columns.Count)
                    {
                        lineResultGrid.Columns.Add(gridColumn);
                    }
                    else
                    {
                        lineResultGrid.Columns.Insert(column.Order, gridColumn);
                    }
                }

            }
        }


        /// <summary>
        /// Empties whichever grid is unloading, so its next Loaded rebuilds the columns from the
        /// GridColumnInfo objects.
        /// </summary>
        private void DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            MelmevoDataGrid rdatagrid = (MelmevoDataGrid)sender;
            rdatagrid.Columns.Clear();
        }

        private void LineResultGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // First requires a matching GridColumnInfo for every column the user can drag in the
            // line grid.
            GridColumnInfo changedColumn = ((MultipleRunsTestViewModel)DataContext).LineResultGridColumns.First(c => c.GetGridColumn() == e.Column);
            changedColumn.Order = e.Column.DisplayIndex;
        }

        #region Event Handlers

        /// <summary>
        /// To scroll to the end to show the new columns
        /// </summary>
        private void ScrollToEnd()
        {
            // Reaches the grid's ScrollViewer through the template's first visual child. It does
            // nothing when the grid is not loaded, has no items, or that child chain differs.
            if (resultGrid != null)
            {
                if (resultGrid.Items.Count > 0)
                {
                    var border = VisualTreeHelper.GetChild(resultGrid, 0) as Decorator;
                    if (border != null)
                    {
                        var scroll = border.Child as ScrollViewer;
                        if (scroll != null)
                        {
                            scroll.ScrollToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the GridColumnInfo by the column tag (its binding path), from the main or the line
        /// column list. Only a column whose PropertyName is not "Run" is marked as holding the
        /// single selected cell. For the main grid, SelectedMainGridCell is always reassigned, to
        /// null when the cell is invalid, unmatched or in the Run column, so a stale detail is
        /// cleared.
        /// </summary>
        private void SingleCellSelected(MelmevoDataGrid grid, DataGridCellInfo singleSelectedCell)
        {
            bool isMainGrid = grid == resultGrid;

            var vm = grid.DataContext as ResultGridAreaViewModel;
            if (vm != null)
            {
                GridCellDetail currentCell = null;
                if (singleSelectedCell.IsValid)
                {
                    var bindingPath = (string)MelmevoDataGrid.GetColumnTag(singleSelectedCell.Column);
                    GridColumnInfo column;
                    if (isMainGrid)
                    {
                        column = vm.GridColumns.FirstOrDefault(c => c.BindingPropertyName == bindingPath);
                    }
                    else
                    {
                        column = vm.Parent.LineResultGridColumns.FirstOrDefault(c => c.BindingPropertyName == bindingPath);
                    }
                    if (column != null)
                    {
                        if (column.PropertyName != "Run")
                        {
                            column.IsSingleCellInColumnSelected = true;
                            if (isMainGrid)
                            {
                                var gridResultRow = singleSelectedCell.Item as IGridResultRow;
                                if (gridResultRow != null)
                                {
                                    currentCell = new GridCellDetail(vm, gridResultRow, column);
                                }

                                // If the column is dynamic, we need to snap the cursor to the first lap end
                                if (singleSelectedCell.Item is TestRunResultBase testRunResult && !testRunResult.IsAggregateRow && column.IsLineConditionBasedColumnInTestResult)
                                {
                                    // The cursor is snapped only for non-aggregate run rows in
                                    // line-condition-based columns. Double-click snaps for any
                                    // matched column.
                                    vm.SnapCursorForColumn(testRunResult, column);
                                }
                            }
                        }
                    }
                }
                if (isMainGrid)
                {
                    vm.SelectedMainGridCell = currentCell;
                }
            }
        }

        private void SaveAsImage_Click(object sender, RoutedEventArgs e)
        {
            // Renders the whole control, all grids included, through the shared image helper under
            // the name "Table".
            CommonFunctions.Instance.SaveImageFile(this, "Table");
        }

        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            // Copies a rendered image of the whole control through the shared helper.
            CommonFunctions.Instance.CopyImage(this);
        }

        #endregion Event Handlers

        #region DataGrid events

        private void MelmevoDataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var grid = (MelmevoDataGrid)sender;
            // A drag that started in virtual full-row mode and moves onto a different cell than
            // the one pressed drops back to cell mode, so the drag selects a range of cells.
            if (e.LeftButton == MouseButtonState.Pressed && grid.GetVirtualRowSelectionMode() == DataGridSelectionUnit.FullRow)
            {
                HitTestResult hit = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));

                var cell = hit?.VisualHit.FindVisualParent<DataGridCell>();
                if (cell != null && cellSelectedOnMouseDown != cell)
                {
                    grid.SetVirtualRowSelectionMode(DataGridSelectionUnit.Cell);
                    grid.SelectedItem2 = null;
                }
            }
        }

        /// <summary>
        /// A release without Ctrl or Shift on the same cell that was pressed counts as a click: the
        /// grid enters virtual full-row mode and records that row in SelectedItem2. Whatever the
        /// keys, releasing over a focusable cell outside a text column then moves focus to the
        /// grid.
        /// </summary>
        private void MelmevoDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var grid = (MelmevoDataGrid)sender;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) == false && Keyboard.IsKeyDown(Key.RightCtrl) == false && Keyboard.IsKeyDown(Key.LeftShift) == false && Keyboard.IsKeyDown(Key.RightShift) == false)
            {
                HitTestResult hit = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
                var cell = hit?.VisualHit.FindVisualParent<DataGridCell>();

                if (cell != null && cellSelectedOnMouseDown == cell)
                {
                    if (grid.GetVirtualRowSelectionMode() == DataGridSelectionUnit.Cell)
                    {
                        grid.SetVirtualRowSelectionMode(DataGridSelectionUnit.FullRow);
                    }
                    grid.SelectedItem2 = cell.DataContext;
                    // A click in a checkbox column toggles the first CheckBox in the cell. Because
                    // IsChecked is nullable, true and false swap and null stays null.
                    if (cell.Column is DataGridCheckBoxColumn)
                    {
                        var chkBoxes = cell.FindVisualChildren<CheckBox>();
                        var chkbox = chkBoxes.First();
                        (chkBoxes.First()).IsChecked = !(chkbox.IsChecked);
                    }
                }
            }
            var visual = e.OriginalSource as FrameworkElement;
            if (visual != null)
            {
                DataGridCell parent = visual.FindVisualParent<DataGridCell>();

                if (parent != null)
                {
                    //Setting focus to the datagrid, so that the summary will be updated if the focus changes from a TextBox
                    //Checking the focusable property for a DataGridCell, to make sure whether it is editable.
                    if (parent.Focusable && !(parent.Column is DataGridTextColumn))
                    {
                        grid.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// A plain press records the cell for the click test. A Ctrl or Shift press leaves the
        /// previous recorded cell unchanged and leaves full-row mode, so the modifier extends the
        /// cell selection.
        /// </summary>
        private void MelmevoDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = (MelmevoDataGrid)sender;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) == false && Keyboard.IsKeyDown(Key.RightCtrl) == false && Keyboard.IsKeyDown(Key.LeftShift) == false && Keyboard.IsKeyDown(Key.RightShift) == false)
            {
                HitTestResult hit = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
                cellSelectedOnMouseDown = hit?.VisualHit.FindVisualParent<DataGridCell>();
            }
            else
            {
                if (grid.GetVirtualRowSelectionMode() == DataGridSelectionUnit.FullRow)
                {
                    grid.SetVirtualRowSelectionMode(DataGridSelectionUnit.Cell);
                    grid.SelectedItem2 = null;
                }
            }
        }

        /// <summary>
        /// To Snap Cursor to the line corresponding to the double clicked cell
        /// </summary>
        private void MelmevoDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the main grid snaps the cursor; double-clicks in the other grids are ignored.
            var grid = (MelmevoDataGrid)sender;
            if (grid != resultGrid)
            {
                return;
            }
            HitTestResult hit = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
            var cell = hit?.VisualHit.FindVisualParent<DataGridCell>();
            if (cell == null)
            {
                return;
            }
            // Get the view model context so that the cursor can be snapped to the double clicked cell timestamp.
            var vm = grid.DataContext as ResultGridAreaViewModel;
            var testRunclicked = cell.DataContext as TestRunResultBase;
            if (vm != null && testRunclicked != null)
            {
                // Aggregate rows are skipped because the snap needs a single run.
                if (!testRunclicked.IsAggregateRow)
                {
                    var bindingPath = (string)MelmevoDataGrid.GetColumnTag(cell.Column);
                    var column = vm.GridColumns.FirstOrDefault(c => c.BindingPropertyName == bindingPath);
                    if (column != null)
                    {
                        vm.SnapCursorForColumn(testRunclicked, column);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every column's selection state, runs the single-cell logic when exactly one cell
        /// is selected, then records each selected row's Id in its column's set and refreshes the
        /// column styles. Run rows are matched against the main columns and other rows against the
        /// line columns. For example, three selected cells in one column add three Ids to that
        /// column.
        /// </summary>
        private void MelmevoDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            var grid = (MelmevoDataGrid)sender;
            bool isMainGrid = grid == resultGrid;
            var vm = grid.DataContext as ResultGridAreaViewModel;
            if (vm != null)
            {
                if (isMainGrid)
                {
                    vm.GridColumns.ForEach(c => c.CellsSelectedInthisColumnInMultiSelectMode.Clear());
                    vm.GridColumns.ForEach(c => c.IsSingleCellInColumnSelected = false);
                }
                else
                {
                    vm.Parent.LineResultGridColumns.ToList().ForEach(c => c.CellsSelectedInthisColumnInMultiSelectMode.Clear());
                    vm.Parent.LineResultGridColumns.ToList().ForEach(c => c.IsSingleCellInColumnSelected = false);
                }

                if (grid.SelectedCells.Count == 1)
                {
                    SingleCellSelected(grid, grid.SelectedCells[0]);
                }

                foreach (var cell in grid.SelectedCells)
                {
                    IGridResultRow testRun = cell.Item as IGridResultRow;
                    if (testRun != null)
                    {
                        string bindingPath = (string)MelmevoDataGrid.GetColumnTag(cell.Column);
                        GridColumnInfo column;
                        if (testRun is TestRunResultBase)
                        {
                            column = vm.GridColumns.FirstOrDefault(c => c.BindingPropertyName == bindingPath);
                        }
                        else
                        {
                            column = vm.Parent.LineResultGridColumns.FirstOrDefault(c => c.BindingPropertyName == bindingPath);
                        }
                        if (column != null)
                        {
                            column.CellsSelectedInthisColumnInMultiSelectMode.Add(testRun.Id);
                        }
                    }
                }
                if (isMainGrid)
                {
                    vm.GridColumns.ForEach(c => c.RefreshGridStyle());
                }
                else
                {
                    vm.Parent.LineResultGridColumns.ToList().ForEach(c => c.RefreshGridStyle());
                }
            }
        }

        /// <summary>
        /// Ctrl+C in either grid copies the selected cells without headers. Marking the event
        /// handled keeps the grid's built-in Ctrl+C handling from copying again.
        /// </summary>
        private void MelmevoDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Copying of selected cells to clipboard
            if (e.Key == Key.C)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (sender == resultGrid)
                    {
                        CopyMainGridCells();
                    }
                    else
                    {
                        CopyLineGridCells();
                    }
                    e.Handled = true;
                }
            }
        }

        #endregion DataGrid events

        #region FrequencyDistribution DataGrid

        /// <summary>
        /// Unlike the other Loaded handlers, this one builds the columns even when the grid has no
        /// DataContext.
        /// </summary>
        private void FrequencyDistributionDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            frequencyDistGrid = (MelmevoDataGrid)sender;
            RefreshColumnsInFrequencyDistDataGrid();
            ((MultipleRunsTestViewModel)DataContext).RefreshFreqDistColumnsInGrid = RefreshColumnsInFrequencyDistDataGrid;
        }

        /// <summary>
        /// Rebuilds the grid from scratch each time: it clears every column, then adds the ones the
        /// helper offers for the view model, in the helper's order.
        /// </summary>
        private void RefreshColumnsInFrequencyDistDataGrid()
        {
            ResultGridAreaViewModel vm = frequencyDistGrid.DataContext as ResultGridAreaViewModel;
            frequencyDistGrid.Columns.Clear();
            foreach (DataGridColumn column in FrequencyDistributionHelper.Instance.GetPossibleColumns(vm))
            {
                frequencyDistGrid.Columns.Add(column);
            }
        }

        #endregion FrequencyDistribution DataGrid
    }
}
