/*
 * Per-run friction result that exposes time, distance, peak force, slip at peak force and peak
 * speed as ordered report columns, plus throttle rate statistics with optional pass bands.
 * Validation runs the base checks and then marks the average or standard deviation column failed
 * when its value lies outside its band. The throttle values are internal, so other code reaches
 * them by name through the late-binding lookup rather than as columns.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Properties = Melmevo.VBOXTestSuite.FrictionTest.Properties;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    public class FrictionTestResult : TestRunResultBase
    {
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;
        private DataWithoutUnit forceMax;
        private DataWithoutUnit slipAtForceMax;
        private SpeedKilometresPerHour speedMax;

        internal DataWithoutUnit ThrottleRateMax { get; set; }
        internal DataWithoutUnit ThrottleRateAvg { get; set; }
        internal DataWithoutUnit ThrottleRateStdDev { get; set; }
        /// <summary>
        /// Pass band bounds; leaving both values of a pair at 0 disables that check.
        /// </summary>
        internal double ThrottleRateAvgMax { get; set; }
        internal double ThrottleRateAvgMin { get; set; }
        internal double ThrottleRateStdDevMax { get; set; }
        internal double ThrottleRateStdDevMin { get; set; }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            if (ThrottleRateAvgMax != 0 || ThrottleRateAvgMin != 0)
            {
                // The band is inclusive: with Min 2 and Max 8, an average of 8 passes, while 8.5
                // marks the ThrottleRateAvg column failed.
                if ((double)ThrottleRateAvg < ThrottleRateAvgMin || (double)ThrottleRateAvg > ThrottleRateAvgMax) { AddFailedColumn(nameof(ThrottleRateAvg)); }
            }
            if (ThrottleRateStdDevMax != 0 || ThrottleRateStdDevMin != 0)
            {
                // Same inclusive band test for the standard deviation, flagging its own column.
                if ((double)ThrottleRateStdDev < ThrottleRateStdDevMin || (double)ThrottleRateStdDev > ThrottleRateStdDevMax) { AddFailedColumn(nameof(ThrottleRateStdDev)); }
            }
        }

        /// <summary>
        /// Resolves result values by property name, serving the three internal throttle statistics
        /// itself and passing every other name to the base lookup.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            switch(property_name)
            {
                case nameof(ThrottleRateAvg):
                    return ThrottleRateAvg;
                case nameof(ThrottleRateMax):
                    return ThrottleRateMax;
                case nameof(ThrottleRateStdDev):
                    return ThrottleRateStdDev;
                default:
                    return base.GetLateBindingPropertyValue(property_name);
            }
        }
        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Time), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1.0, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time { get => time; set { if ((double?)time != (double?)value) { time = value; OnPropertyChanged(nameof(Time)); } } }
        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Distance), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(2.0, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance { get => distance; set { if ((double?)distance != (double?)value) { distance = value; OnPropertyChanged(nameof(Distance)); } } }
        [LocalizableDescription(nameof(Properties.Resources.ForceMax), typeof(Properties.Resources))]
        [ResultColumn(3.0)]
        public DataWithoutUnit ForceMax { get => forceMax; set { if ((double)forceMax != (double)value) { forceMax = value; OnPropertyChanged(nameof(ForceMax)); } } }
        [LocalizableDescription(nameof(Properties.Resources.SlipAtForceMax), typeof(Properties.Resources))]
        [ResultColumn(4.0)]
        public DataWithoutUnit SlipAtForceMax { get => slipAtForceMax; set { if ((double)slipAtForceMax != (double)value) { slipAtForceMax = value; OnPropertyChanged(nameof(SlipAtForceMax)); } } }
        [LocalizableDescription(nameof(Properties.Resources.SpeedMax), typeof(Properties.Resources))]
        [ResultColumn(5.0)]
        public SpeedKilometresPerHour SpeedMax { get => speedMax; set { if ((double)speedMax != (double)value) { speedMax = value; OnPropertyChanged(nameof(SpeedMax)); } } }
    }
}
