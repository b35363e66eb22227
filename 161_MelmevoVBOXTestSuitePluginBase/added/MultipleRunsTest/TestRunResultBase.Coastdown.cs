using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        /// <summary>The colour of the run's cell in a column (the grid binds it as the column's background property); none by default.</summary>
        protected virtual Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            return null;
        }

        /// <summary>The column of the runs grid whose cell background the name stands for; null when it is no such name.</summary>
        private GridColumnInfo GetColumnOfBackground(string name)
        {
            if (name == null || !name.EndsWith("_Background"))
            {
                return null;
            }
            return Parent?.GridColumns?.FirstOrDefault(c => c.BackgroundColourPropertyName == name);
        }
    }
}
