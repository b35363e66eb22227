using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    /// <summary>
    /// Defines test run results of each test run performed for Park Assist test.
    /// </summary>
    public class ParkAssistTestResult : TestRunResultBase
    {
        /// <summary>
        /// Backing fields are compared before being set so PropertyChanged fires only when a value
        /// actually changes.
        /// </summary>
        private TimeAlwaysInSeconds? time;

        /// <summary>
        /// Gets or sets the time of each test run.
        /// </summary>
        [LocalizableDescription("Time", typeof(Resources))]
        [ResultColumn(1, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get
            {
                return this.time;
            }

            set
            {
                if (this.time != value)
                {
                    this.time = value;
                    this.OnPropertyChanged("Time");
                }
            }
        }

        /// <summary>
        /// The distance is shown in result column 2, tagged as the InterpolatedLatitude content
        /// type.
        /// </summary>
        private DistanceMetres? distance;

        /// <summary>
        /// Gets or sets the distance of each test run.
        /// </summary>
        [LocalizableDescription("Distance", typeof(Resources))]
        [ResultColumn(2, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get
            {
                return this.distance;
            }

            set
            {
                if (this.distance != value)
                {
                    this.distance = value;
                    this.OnPropertyChanged("Distance");
                }
            }
        }
    }
}
