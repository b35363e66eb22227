/*
 * Holds the summary figures of one deceleration run as three report columns: elapsed time,
 * distance travelled and average acceleration. Each column is tagged with the kind of content it
 * holds. The values start unset, and each setter raises a change notification only when the value
 * actually changes.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using PluginCommonResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class DecelTestResult : TestRunResultBase
    {
        #region Private Fields
        /// <summary>
        /// Every figure starts as null so that a run without a computed value shows nothing.
        /// </summary>
        private TimeAlwaysInSeconds? time = default(TimeAlwaysInSeconds?);
        private DistanceMetres? distance = default(DistanceMetres?);
        private AccelerationG? avgAccel = default(AccelerationG?);
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// The column numbers used are 1, 3 and 4; this class defines no column 2.
        /// </summary>
        [ResultColumn(1D, TestResultColumnContent.TestTime)]
        [LocalizableDescription("Time", typeof(PluginCommonResources))]
        public TimeAlwaysInSeconds? Time
        {
            get { return this.time; }
            set
            {
                // The nullable comparison treats null and a value as different, so setting a first
                // value notifies, while writing an equal value again does not.
                if (this.time != value)
                {
                    this.time = value;
                    OnPropertyChanged("Time");
                }
            }
        }

        [ResultColumn(3D, TestResultColumnContent.DistanceTravelled)]
        [LocalizableDescription("Distance", typeof(PluginCommonResources))]
        public DistanceMetres? Distance
        {
            get { return this.distance; }
            set
            {
                if (this.distance != value)
                {
                    this.distance = value;
                    OnPropertyChanged("Distance");
                }
            }
        }

        [ResultColumn(4D, TestResultColumnContent.AverageAcceleration)]
        [LocalizableDescription("AvgAccel", typeof(PluginCommonResources))]
        public AccelerationG? AvgAccel
        {
            get { return this.avgAccel; }
            set
            {
                if (this.avgAccel != value)
                {
                    this.avgAccel = value;
                    OnPropertyChanged("AvgAccel");
                }
            }
        }

        #endregion Public Properties
    }
}
