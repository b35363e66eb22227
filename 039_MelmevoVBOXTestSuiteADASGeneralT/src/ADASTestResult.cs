/*
 * Holds the per-run totals shown in the results grid: time, end speed, distance and average
 * acceleration, each nullable so that a run can lack a value. Each setter raises a property-change
 * notification only when the value changes, using a name taken from a lambda, so renaming the
 * property keeps the notification matching.
 */
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.ADASGeneralTest.Properties;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// A single result in an iteration
    /// </summary>
    public class ADASTestResult : TestRunResultBase
    {
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;
        private AccelerationG? avgAccel;
        private SpeedKilometresPerHour? endSpeed;

        /// <summary>
        /// Grid order comes from the ResultColumn index, not from declaration order: Time 1,
        /// EndSpeed 2, Distance 3, AvgAccel 4.
        /// </summary>
        [LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time {
            get => this.time; 
            set
            {
                // The nullable comparison treats null and null as equal and null and a value as
                // different, so clearing a value also raises the notification.
                if (this.time != value)
                {
                    this.time = value;
                    OnPropertyChanged(MyHelper.GetPropertyName<ADASTestResult>(a => a.Time));
                }
            }
        }

        [LocalizableDescription("Distance", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(3, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get => this.distance;
            set
            {
                if (this.distance != value)
                {
                    this.distance = value;
                    OnPropertyChanged(MyHelper.GetPropertyName<ADASTestResult>(a => a.Distance));
                }
            }
        }

        [LocalizableDescription("AvgAccel", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(4, TestResultColumnContent.AverageAcceleration)]
        public AccelerationG? AvgAccel
        {
            get => this.avgAccel;
            set
            {
                if (this.avgAccel != value)
                {
                    this.avgAccel = value;
                    OnPropertyChanged(MyHelper.GetPropertyName<ADASTestResult>(a => a.AvgAccel));
                }
            }
        }

        [LocalizableDescription("EndSpeed", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(2, TestResultColumnContent.EndSpeed)]
        public SpeedKilometresPerHour? EndSpeed
        {
            get => this.endSpeed;
            set
            {
                if (this.endSpeed != value)
                {
                    this.endSpeed = value;
                    OnPropertyChanged(MyHelper.GetPropertyName<ADASTestResult>(a => a.EndSpeed));
                }
            }
        }
    }
}
