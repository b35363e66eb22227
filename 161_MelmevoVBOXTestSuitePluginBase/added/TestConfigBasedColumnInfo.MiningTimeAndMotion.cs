using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class TestConfigBasedColumnInfo
    {
        /// <summary>
        /// A column of a value the plug-in works out, which the user may sort by and edit or not.
        /// </summary>
        public TestConfigBasedColumnInfo(string propertyName, ParameterUnitType unitType, ResultColumnAttribute resultColumn, ResourceMapper description, bool isSortable, bool isReadOnly)
            : this(propertyName, unitType, resultColumn, description)
        {
            this.IsSortable = isSortable;
            this.IsReadOnly = isReadOnly;
        }

        /// <summary>Whether the user may sort the results by this column (as the grid's columns are unless told otherwise).</summary>
        public bool IsSortable { get; } = true;

        /// <summary>Whether the user may not edit this column's values.</summary>
        public bool IsReadOnly { get; }
    }
}
