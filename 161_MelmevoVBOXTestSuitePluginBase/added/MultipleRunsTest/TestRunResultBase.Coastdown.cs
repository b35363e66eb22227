using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        private int direction;

        /// <summary>
        /// The way a coastdown run went against the session's first run: 1 the same way, 2 the
        /// opposite way, 0 not yet known. The coastdown tests pair runs of opposite directions.
        /// </summary>
        public int Direction
        {
            get => direction;
            set
            {
                direction = value;
                OnPropertyChanged(nameof(Direction));
            }
        }

        /// <summary>The run's heading in degrees: the mean of the GPS headings at its start and its end.</summary>
        public double? Heading { get; set; }

        /// <summary>
        /// True for a run that did not run its whole length: it was reset, or it has not reached its
        /// end condition. The coastdown tests leave such runs out of the pairs that they select.
        /// </summary>
        public bool IsTooShort => TestWasReset || !RunComplete;

        /// <summary>Tells the grid that the value under the name (a property or a late-bound column's key) has changed.</summary>
        protected void RefreshProperty(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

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
