using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// What the plug-ins' services and reports read of a run: its session's data and the caption
    /// (with unit) of one of its columns, as the line results give theirs.
    /// </summary>
    public abstract partial class TestRunResultBase
    {
        /// <summary>The data of the run's session.</summary>
        public SessionDataBase SessionData => Parent?.SessionData;

        /// <summary>
        /// The caption of a column of the runs grid, found by its property name among the grid's
        /// columns, then among the columns a user can add; null when neither has it.
        /// </summary>
        public string GetColumnCaptionWithUnit(string ColumnPropertyName)
        {
            var column = Parent?.Parent?.GridColumns?.FirstOrDefault(c => c.PropertyName == ColumnPropertyName);

            if (column == null)
            {
                column = Parent?.Parent?.TestBasedMainGridColumnsAddableByUser?.Find(c => c.PropertyName == ColumnPropertyName);
            }

            return column?.Caption;
        }
    }
}
