using System.Windows.Media;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// What the test plug-ins' run results read: the run's grid area (parent) and measured result
    /// (result); a failed column's cell is drawn in the failed colour (the grid binds a cell's
    /// background to "column_Background").
    /// </summary>
    public abstract partial class TestRunResultBase
    {
        private const string BackgroundSuffix = "_Background";

        /// <summary>The grid area of the session the run belongs to.</summary>
        protected ResultGridAreaViewModel parent => Parent;

        /// <summary>The run as the test setup measured it; null until the run is complete.</summary>
        protected ITestResult result => testConditionResult;

        /// <summary>Called when the run is selected or unselected, for the plug-in to act on the selection.</summary>
        protected virtual void OnSelelectionChange()
        {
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
