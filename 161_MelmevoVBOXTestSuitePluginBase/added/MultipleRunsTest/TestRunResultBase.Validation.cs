using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The hooks of the test plug-ins' run results: the run's grid area (parent) and measured
    /// result (result), the received-result and validation hooks, and the columns whose values
    /// failed the test's limits. A run with a failed column is not valid, and the failed column's
    /// cell is drawn in the failed colour (the grid binds a cell's background to
    /// "column_Background").
    /// </summary>
    public abstract partial class TestRunResultBase
    {
        private const string BackgroundSuffix = "_Background";

        private readonly HashSet<string> failedColumns = new HashSet<string>();

        /// <summary>The grid area of the session the run belongs to.</summary>
        protected ResultGridAreaViewModel parent => Parent;

        /// <summary>The run as the test setup measured it; null until the run is complete.</summary>
        protected ITestResult result => testConditionResult;

        /// <summary>The columns (binding names) whose values failed the test.</summary>
        public IEnumerable<string> FailedColumns => failedColumns;

        /// <summary>Called when the run's result has been received, for the plug-in to compute its columns.</summary>
        protected virtual void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
        }

        /// <summary>Called when the run is validated, after its result: the plug-in checks its limits and marks the failed columns.</summary>
        protected virtual void OnValidateResult()
        {
        }

        /// <summary>Marks a column (a property of the run) as failed: the run is not valid.</summary>
        protected void AddFailedColumn(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }
            failedColumns.Add(columnName);
            IsValid = false;
            OnPropertyChanged(columnName + BackgroundSuffix);
        }

        /// <summary>Marks a late-bound column (a value of GetLateBindingPropertyValue) as failed: the run is not valid.</summary>
        protected void AddFailedDynamicColumn(string columnName)
        {
            AddFailedColumn(columnName);
        }

        /// <summary>True when the run has failed at the column.</summary>
        public bool IsColumnFailed(string columnName)
        {
            return failedColumns.Contains(columnName);
        }

        private bool IsFailedColumnBackground(string name)
        {
            return name != null && name.EndsWith(BackgroundSuffix) && failedColumns.Contains(name.Substring(0, name.Length - BackgroundSuffix.Length));
        }

        /// <summary>The colour of a failed cell (made when asked for: the run's fields hold no drawing types).</summary>
        private static object FailedColumnBrush => CreateFailedColumnBrush();

        private static object CreateFailedColumnBrush()
        {
            var brush = new SolidColorBrush(Color.FromRgb(0xFF, 0x99, 0x99));
            brush.Freeze();
            return brush;
        }
    }
}
