using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls;
using System.Globalization;
using System.Collections.ObjectModel;
using Melmevo.Core.Win;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>Viewmodel for <see cref="MathsColumnConfigDialog"/>.</summary>
    [DialogView(typeof(MathsColumnConfigDialog))]
    public class MathsColumnConfigDialogViewmodel : INotifyPropertyChanged
    {
        /// <summary>The parent viewmodel.</summary>
        private MultipleRunsTestViewModel parent;

        /// <summary>Backing field for AvailableChannels.</summary>
        private ObservableCollection<IExpressionBuilderChannelItem> availableChannels;

        /// <summary>Backing field for SelectedColumn.</summary>
        private MathsColumn selectedColumn;

        /// <summary>Backing field for SelectedColumnUnitText.</summary>
        private string selectedColumnUnitText;

        /// <summary>Backing field for ColumnsToAdd.</summary>
        private List<ExpressionDataColumn> columnsToAdd;

        /// <summary>Initializes a new instance of the <see cref="MathsColumnConfigDialogViewmodel"/> class.</summary>
        /// <param name="parent">The parent viemodel.</param>
        /// <param name="column">Column to compose.</param>
        public MathsColumnConfigDialogViewmodel(MultipleRunsTestViewModel parent, MathsColumn column)
        {
            this.parent = parent;
            // The channel list is copied into a collection owned by this dialog, so adding or
            // removing items here leaves the parent's collection unchanged.
            this.availableChannels = new ObservableCollection<IExpressionBuilderChannelItem>(this.parent.AvailableChannels);

            // An unnamed column gets the next free default name from the parent's maths columns. A
            // column that already has a name keeps it.
            if (string.IsNullOrEmpty(column.Name))
            {
                column.Name = this.GetNewColumnName();
            }

            // Going through the setter also copies the column's unit into SelectedColumnUnitText.
            // The refresh command is still null at this point, so it is skipped.
            this.SelectedColumn = column;
            this.columnsToAdd = new List<ExpressionDataColumn>();
            if (this.parent.SelectedGridSession != null)
            {
                // Only plain data columns form the fixed base list. Maths columns are appended on
                // each read of ColumnsToAdd, so that part can depend on the selected column.
                foreach (GridColumnInfo info in this.parent.SelectedGridSession.GridColumns.Where(c => !c.IsMathsColumn))
                {
                    this.columnsToAdd.Add(new ExpressionDataColumn(info.BindingPropertyName, info.Caption));
                }
            }
        }

        /// <summary>Gets or sets the current selected MathsColumn.</summary>
        public MathsColumn SelectedColumn
        {
            get
            {
                return this.selectedColumn;
            }

            set
            {
                // Reference comparison: selecting the same column again raises nothing and leaves
                // the unit text alone.
                if (this.selectedColumn != value)
                {
                    this.selectedColumn = value;
                    PropertyChanged.Raise(this, "SelectedColumn");

                    if (this.RefreshColumnExpressionBuilderCommand != null)
                    {
                        this.RefreshColumnExpressionBuilderCommand.Execute(null);
                    }

                    // The offered columns depend on where the selected column sits among the
                    // parent's maths columns, so the list is announced again on every change.
                    PropertyChanged.Raise(this, "ColumnsToAdd");

                    if (this.selectedColumn != null)
                    {
                        this.SelectedColumnUnitText = this.selectedColumn.Unit;
                    }
                    else
                    {
                        this.SelectedColumnUnitText = string.Empty;
                    }
                }
            }
        }

        /// <summary>Gets or sets the column unit.</summary>
        public string SelectedColumnUnitText
        {
            get
            {
                return this.selectedColumnUnitText;
            }

            set
            {
                if (this.selectedColumnUnitText != value)
                {
                    this.selectedColumnUnitText = value;
                    PropertyChanged.Raise(this, "SelectedColumnUnitText");
                    // The unit is written straight into the selected column, so each new value
                    // changes the column object itself.
                    if (this.SelectedColumn != null)
                    {
                        this.SelectedColumn.Unit = value;
                    }
                }
            }
        }

        /// <summary>Gets a value used as the MathsColumn default name.</summary>
        /// <returns>String.</returns>
        private string GetNewColumnName()
        {
            const string DefaultColumnName = "MathsColumn";

            int maxId = 0;
            foreach (MathsColumn column in this.parent.MathsColumns)
            {
                // Case-insensitive prefix match. With existing names MathsColumn2, mathscolumn7
                // and MathsColumnA, the suffixes give 2, 7 and 0, so the result is MathsColumn8.
                // With no maths columns the result is MathsColumn1.
                if (column.Name.StartsWith(DefaultColumnName, true, CultureInfo.InvariantCulture) && column.Name.Length > DefaultColumnName.Length)
                {
                    string name = column.Name.Substring(DefaultColumnName.Length);
                    int columnId = 0;
                    // A suffix that is not a valid Int32, such as letters or a value too large,
                    // throws and counts as 0, so it never raises the maximum.
                    try
                    {
                        columnId = Convert.ToInt32(name);
                    }
                    catch
                    {
                    }

                    if (columnId > maxId)
                    {
                        maxId = columnId;
                    }
                }
            }

            return DefaultColumnName + (maxId + 1).ToString();
        }

        /// <summary>Gets or sets the command used to refresh the whole ExpressionBuilder.</summary>
        public ICommand RefreshExpressionBuilderCommand { get; set; }

        /// <summary>Gets or sets the command used to refresh only the Maths column Expression Builder.</summary>
        public ICommand RefreshColumnExpressionBuilderCommand { get; set; }

        /// <summary>Gets the available channels to put in the formula.</summary>
        public ObservableCollection<IExpressionBuilderChannelItem> AvailableChannels
        {
            get
            {
                return this.availableChannels;
            }
        }

        /// <summary>Gets the columns to add at the starting of the formula.</summary>
        public List<ExpressionDataColumn> ColumnsToAdd
        {
            get
            {
                // A fresh list is built on every read, so callers can change it without touching
                // the base list.
                List<ExpressionDataColumn> columnList = new List<ExpressionDataColumn>(this.columnsToAdd);

                // Only maths columns ahead of the selected one in the parent's order are offered,
                // so a formula can refer to earlier columns but not to itself or later ones. A
                // column not yet in the parent's list sees every existing maths column.
                foreach (MathsColumn col in this.parent.MathsColumns)
                {
                    if (col == this.selectedColumn)
                    {
                        break;
                    }

                    columnList.Add(new ExpressionDataColumn(col.Key, col.Name));
                }

                return columnList;
            }

            internal set
            {
                // Replaces only the base data columns. Maths columns are still appended on read.
                this.columnsToAdd = value;
                PropertyChanged.Raise(this, "ColumnsToAdd");
            }
        }

        /// <summary> Occurs when a property changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Backing field for OKCommand.</summary>
        private Melmevo.Core.MelmevoCommand okCommand;

        /// <summary>Gets the OK command.</summary>
        public Melmevo.Core.MelmevoCommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new Melmevo.Core.Win.MelmevoCommand(this.OK, this.CanOK);
                }

                return this.okCommand;
            }
        }

        /// <summary>Method to determine if the OK command can execute.</summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if the command can execute, else false.</returns>
        private bool CanOK(object parameter)
        {
            // Always enabled. Input is checked when OK runs, so the user gets a message saying
            // what is missing.
            return true;
        }

        /// <summary>Method to perform the OK command.</summary>
        /// <param name="parameter">Command parameter.</param>
        private void OK(object parameter)
        {
            // The name check runs second, so when both the formula and the name are missing only
            // the formula warning is shown.
            bool isColumnNameEmpty = string.IsNullOrEmpty(this.SelectedColumn.Name);

            // An empty formula and a formula that carries any error text are both rejected.
            if (string.IsNullOrEmpty(this.SelectedColumn.Expression) || !string.IsNullOrEmpty(this.SelectedColumn.ExpressionError))
            {
                ShowValidationMessageBox(Resources.MathsChannelExprValidation);

                return;
            }

            if (isColumnNameEmpty)
            {
                ShowValidationMessageBox(Resources.MathsColumnNameValidation);
                return;
            }

            // Reached only when the formula is present and error-free and the column has a name.
            DialogService.MyInstance.CloseDialog(this, true);
        }

        private static void ShowValidationMessageBox(string message)
        {
            MessageBoxHelper.ShowMessage(message, Properties.Resources.MathsColumn, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.OK);
        }

        /// <summary>Backing field for CancelCommand.</summary>
        private Melmevo.Core.MelmevoCommand cancelCommand;

        /// <summary>Gets the Cancel command.</summary>
        public Melmevo.Core.MelmevoCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new Melmevo.Core.Win.MelmevoCommand(this.Cancel, this.CanCancel);
                }

                return this.cancelCommand;
            }
        }

        /// <summary>Method to determine if the Cancel command can execute.</summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if the command can execute, else false.</returns>
        private bool CanCancel(object parameter)
        {
            return true;
        }

        /// <summary>Method to perform the Cancel command.</summary>
        /// <param name="parameter">Command parameter.</param>
        private void Cancel(object parameter)
        {
            // Closes with a false result and runs no checks.
            DialogService.MyInstance.CloseDialog(this, false);
        }
    }
}
