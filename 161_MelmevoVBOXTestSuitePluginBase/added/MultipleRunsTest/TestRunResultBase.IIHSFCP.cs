using System.Collections.Generic;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The plug-ins' hooks on a run: the result as the test setup gave it, and the validation of
    /// their own columns against the test's limits (a failed column makes the run invalid).
    /// </summary>
    public abstract partial class TestRunResultBase
    {
        private readonly HashSet<string> failedColumns = new HashSet<string>();

        /// <summary>The columns (property names or dynamic column keys) that failed the last validation.</summary>
        public IReadOnlyCollection<string> FailedColumns => failedColumns;

        /// <summary>True when the named column failed the last validation.</summary>
        public bool IsColumnFailed(string propertyName)
        {
            return failedColumns.Contains(propertyName);
        }

        /// <summary>Called with the run's result from the test setup, for the plug-in to compute its values.</summary>
        protected virtual void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
        }

        /// <summary>Called on validation, for the plug-in to mark the columns outside its limits.</summary>
        protected virtual void OnValidateResult()
        {
        }

        /// <summary>Called once the run is validated (IsValid is set), for the plug-in to show the outcome.</summary>
        protected virtual void OnAfterResultValidation()
        {
        }

        /// <summary>Marks a fixed column (by property name) as failed.</summary>
        protected void AddFailedColumn(string propertyName)
        {
            failedColumns.Add(propertyName);
        }

        /// <summary>Marks a dynamic column (by its key) as failed.</summary>
        protected void AddFailedDynamicColumn(string columnKey)
        {
            failedColumns.Add(columnKey);
        }
    }
}
