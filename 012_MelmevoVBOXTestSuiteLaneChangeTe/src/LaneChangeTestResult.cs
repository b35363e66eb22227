/*
 * Stores the overall result of one lane change run: a nullable time and a nullable distance. These
 * are shown as result columns 1.0 and 3.0 and tagged as test time and distance travelled. Each
 * setter notifies only when the new value differs.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    public class LaneChangeTestResult : TestRunResultBase
    {
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;

        [LocalizableDescriptionAttribute("Time", typeof(Resources))]
        [ResultColumnAttribute(1.0, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get
            {
                return time;
            }
            set
            {
                // Nullable comparison: null against a value counts as a change, two nulls do not.
                if (this.time != value)
                {
                    this.time = value;
                    OnPropertyChanged("Time");
                }
            }
        }

        [LocalizableDescriptionAttribute("Distance", typeof(Resources))]
        [ResultColumnAttribute(3.0, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get
            {
                return distance;
            }
            set
            {
                if (this.distance != value)
                {
                    this.distance = value;
                    OnPropertyChanged("Distance");
                }
            }
        }
    }
}
