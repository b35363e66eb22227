/*
 * Holds the four measured values of one acceleration run, each nullable so that a value the run
 * did not produce stays null. The ResultColumn attributes, not the order of declaration, place the
 * values in the results table: time first, then end speed, distance and average acceleration.
 * Every setter compares before it assigns and calls OnPropertyChanged only on a real change.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    public class AccelTestResult : TestRunResultBase
    {
        #region Private Fields

        /// <summary>
        /// Backing fields for the properties below; each stays null until a value is assigned.
        /// </summary>
        private TimeAlwaysInSeconds? time;

        private DistanceMetres? distance;

        private AccelerationG? avgAccel;

        private SpeedKilometresPerHour? endSpeed;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Leaves all four values null.
        /// </summary>
        public AccelTestResult()
        {
        }

        #endregion Constructor

        #region Properties

        [LocalizableDescription(nameof(Resources.Time), typeof(Resources))]
        [ResultColumn(1, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get { return time; }
            set
            {
                // Because of this comparison, assigning the same value twice raises only one
                // notification; the other three setters use the same pattern.
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        [LocalizableDescription(nameof(Resources.Distance), typeof(Resources))]
        [ResultColumn(3, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get { return distance; }
            set
            {
                if (distance != value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        [LocalizableDescription(nameof(Resources.AvgAccel), typeof(Resources))]
        [ResultColumn(4, TestResultColumnContent.AverageAcceleration)]
        public AccelerationG? AvgAccel
        {
            get { return avgAccel; }
            set
            {
                if (avgAccel != value)
                {
                    avgAccel = value;
                    OnPropertyChanged(nameof(AvgAccel));
                }
            }
        }

        [LocalizableDescription(nameof(Resources.EndSpeed), typeof(Resources))]
        [ResultColumn(2, TestResultColumnContent.EndSpeed)]
        public SpeedKilometresPerHour? EndSpeed
        {
            get { return endSpeed; }
            set
            {
                if (endSpeed != value)
                {
                    endSpeed = value;
                    OnPropertyChanged(nameof(EndSpeed));
                }
            }
        }

        #endregion Properties
    }
}
