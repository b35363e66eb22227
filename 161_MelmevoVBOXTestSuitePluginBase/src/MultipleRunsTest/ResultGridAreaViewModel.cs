/*
 * Models one cell of a result grid as a filter source and wraps a column header so it prints as
 * markup. GridCellDetail keeps its parent view model, the row and the column, and reads the cell
 * value once when it is built. Items turns that value into menu entries, and all of them run the
 * same lazily created command with their own FilterCondition as parameter. Running it records the
 * condition, asks for text through a dialog for Contains, and hands the cell to the parent's
 * AddThisCellToFilter when a condition and value are present. GridColumnHeader is a Grid whose
 * ToString returns its caption control's Html.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infralution.Localization.Wpf;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Libraries.Adas;
using Melmevo.SessionManager;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Dialogs;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.Reports;
using Melmevo.WPF.Controls;
using Microsoft.Win32;
using Melmevo.WPF.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;


namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class GridCellDetail
    {
        private IGridResultRow row;
        private GridColumnInfo col;
        private ResultGridAreaViewModel parent;
        private FilterCondition selectedFilterCondition;
        private object filterValue;

        private MelmevoCommand filterByCellCommand;

        public GridCellDetail(ResultGridAreaViewModel parent, IGridResultRow row, GridColumnInfo col)
        {
            this.parent = parent;
            this.row = row;
            this.col = col;
            // The value is captured here and not re-read, so later changes to the row are not
            // seen; only the Contains dialog replaces it.
            this.filterValue = row.GetPropertyValue(this.col);
        }

        public IGridResultRow Row
        {
            get { return row; }
        }

        /// <summary>
        /// The category of the row for this grid cell, otherwise null if the row is not a test run result.
        /// </summary>
        public string Category
        {
            get
            {
                if (row is TestRunResultBase)
                {
                    return ((TestRunResultBase)row).Category;
                }

                return null;
            }
        }

        public GridColumnInfo Col
        {
            get { return col; }
        }

        public FilterCondition SelectedFilterCondition
        {
            get { return selectedFilterCondition; }
        }

        public object FilterValue
        {
            get { return filterValue; }
        }

        public string FilterText
        {
            get
            {
                return string.Format(Resources.FilterByNumericCellMenuCaption, col.Caption);
            }
        }

        /// <summary>
        /// A new list is built on each read; captions pad the symbol to three characters, so "="
        /// shows as "=  5" and "&gt;=" as "&gt;= 5".
        /// </summary>
        public List<GridCellDetailSubItem> Items
        {
            get
            {
                // Data objects and numeric primitives both get =, >= and <= entries; a null value
                // fails every type test here and lands in the last branch.
                if (filterValue is IMelmevoData)
                {
                    return new List<GridCellDetailSubItem>
                    {
                        new GridCellDetailSubItem(GetConditionText(FilterCondition.EqualTo).PadRight(3) + (filterValue).ToString(), FilterByCellCommand, FilterCondition.EqualTo),
                       new GridCellDetailSubItem(GetConditionText(FilterCondition.GreaterOrEqualTo).PadRight(3) + (filterValue).ToString(), FilterByCellCommand, FilterCondition.GreaterOrEqualTo),
                       new GridCellDetailSubItem(GetConditionText(FilterCondition.LesserOrEqualTo).PadRight(3) + (filterValue).ToString(), FilterByCellCommand, FilterCondition.LesserOrEqualTo),
                    };

                }
                else if ((filterValue is double) || (filterValue is int) || (filterValue is decimal) || (filterValue is float))
                {
                    return new List<GridCellDetailSubItem>
                    {
                        new GridCellDetailSubItem(GetConditionText(FilterCondition.EqualTo).PadRight(3) + (filterValue).ToString(), FilterByCellCommand, FilterCondition.EqualTo),
                       new GridCellDetailSubItem(GetConditionText(FilterCondition.GreaterOrEqualTo).PadRight(3) + (filterValue).ToString(), FilterByCellCommand, FilterCondition.GreaterOrEqualTo),
                       new GridCellDetailSubItem(GetConditionText(FilterCondition.LesserOrEqualTo).PadRight(3) + (filterValue).ToString(), FilterByCellCommand, FilterCondition.LesserOrEqualTo),
                    };
                }
                else
                {
                    // Other values, null included, only get equality and Contains;
                    // Convert.ToString turns null into an empty string instead of throwing. The
                    // Contains entry shows no value because its text comes from the dialog.
                    return new List<GridCellDetailSubItem>
                    {
                        new GridCellDetailSubItem(GetConditionText(FilterCondition.EqualTo).PadRight(3) + Convert.ToString(filterValue), FilterByCellCommand, FilterCondition.EqualTo),
                       new GridCellDetailSubItem(GetConditionText(FilterCondition.Contains), FilterByCellCommand, FilterCondition.Contains)
                    };
                }
            }
        }

        public MelmevoCommand FilterByCellCommand
        {
            get
            {
                // One instance is shared by every sub item, so the chosen condition arrives only
                // through the command parameter.
                if (filterByCellCommand == null)
                {
                    filterByCellCommand = new Melmevo.Core.Win.MelmevoCommand(OnFilterByCell, CanFilterByCell);
                }

                return filterByCellCommand;
            }
        }

        private bool CanFilterByCell(object parameter)
        {
            return true;
        }

        private void OnFilterByCell(object parameter)
        {
            // The parameter is unboxed straight to FilterCondition, so it must be a sub item's
            // CommandParam.
            selectedFilterCondition = (FilterCondition)parameter;

            if( selectedFilterCondition == FilterCondition.Contains)
            {
                GridCellFilterDialogViewModel model = new GridCellFilterDialogViewModel();
                // If the dialog is not confirmed the method returns before the parent is told, and
                // the cell's earlier value is left as it was.
                if (DialogService.MyInstance.ShowDialog(this, model) == true)
                {
                    this.filterValue = model.FilterText;
                }
                else
                {
                    return;
                }
            }

            // A cell is passed on only with a real condition and a non-null value, so equality on
            // an empty cell adds nothing.
            if (this.selectedFilterCondition != FilterCondition.None && this.FilterValue != null)
            {
                parent.AddThisCellToFilter(this);
            }
        }

        internal void ClearFilter()
        {
            // Only the condition is reset; the value, possibly text typed for Contains, stays.
            this.selectedFilterCondition = FilterCondition.None;
        }

        /// <summary>
        /// None and unknown values fall to the default and read as "=", so ConditionText of a
        /// cleared cell is "="; Contains gets its localized word plus a trailing space.
        /// </summary>
        private string GetConditionText(FilterCondition condition)
        {
            switch (condition)
            {
                case FilterCondition.EqualTo:
                    return "=";
                case FilterCondition.GreaterOrEqualTo:
                    return ">=";
                case FilterCondition.LesserOrEqualTo:
                    return "<=";
                case FilterCondition.Contains:
                    return Resources.FilterByText_Contains + " ";
                default:
                    return "=";
            }
        }

        internal string ConditionText
        {
            get { return GetConditionText(selectedFilterCondition); }
        }
        /// <summary>
        /// None is the default value, the state before any entry is chosen and after ClearFilter.
        /// </summary>
        public enum FilterCondition
        {
            None,
            EqualTo,
            GreaterOrEqualTo,
            LesserOrEqualTo,
            Contains
        }

        /// <summary>
        /// Pairs a display caption with the shared command and the condition to pass when that
        /// entry is run.
        /// </summary>
        public class GridCellDetailSubItem
        {
            private MelmevoCommand command;
            private FilterCondition commandParam;
            private string caption;

            public GridCellDetailSubItem(string caption, MelmevoCommand command, FilterCondition commandParam)
            {
                this.caption = caption;
                this.command = command;
                this.commandParam = commandParam;
            }

            public string Caption
            {
                get { return caption; }
            }

            public MelmevoCommand Command
            {
                get { return command; }
            }

            public FilterCondition CommandParam
            {
                get { return commandParam; }
            }
        }
    }

    /// <summary>
    /// A header cell that carries a UnitText caption alongside its Grid layout.
    /// </summary>
    public class GridColumnHeader : System.Windows.Controls.Grid
    {
        private UnitText captionControl;

        public GridColumnHeader(UnitText captionControl)
        {
            this.captionControl = captionControl;
        }

        /// <summary>
        /// Returning the caption's Html means any text conversion of the header gives its markup
        /// rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return captionControl.Html;
        }
    }
}
