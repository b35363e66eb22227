/*
 * Condenses the per-line results of the short driver-status test into summary columns and checks
 * them against the test's settings. When a result arrives, discarded lines are left out of every
 * figure. Road and away lines, matched by either of two event keys each, give the longest duration
 * per kind. Lines not marked failed give the summed road and away times. Discarded lines are then
 * removed from LineResults on the UI dispatcher. Validation compares the figures with
 * ShortSettings limits and flags failing columns before the base validation runs.
 */
namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
    using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using System.Linq;
    using System.Windows;

    public class ShortTestResult : BaseTestResult
    {
        [ResultColumn(1)]
        [LocalizableDescription("Column_TotalTime", typeof(Resources))]
        public TimeAlwaysInSeconds TotalTime
        {
            get;
            set;
        }

        [ResultColumn(2)]
        [LocalizableDescription("Column_RoadTime", typeof(Resources))]
        public TimeAlwaysInSeconds RoadTime
        {
            get;
            set;
        }

        [ResultColumn(3)]
        [LocalizableDescription("Column_AwayTime", typeof(Resources))]
        public TimeAlwaysInSeconds AwayTime
        {
            get;
            set;
        }

        [ResultColumn(4)]
        [LocalizableDescription("Column_MaxRoadTime", typeof(Resources))]
        public TimeAlwaysInSeconds MaxRoadTime
        {
            get;
            set;
        }

        [ResultColumn(5)]
        [LocalizableDescription("Column_MaxAwayTime", typeof(Resources))]
        public TimeAlwaysInSeconds MaxAwayTime
        {
            get;
            set;
        }

        [ResultColumn(6)]
        [LocalizableDescription("Column_InactivityTimeout", typeof(Resources))]
        public string InactivityTimeout
        {
            get;
            set;
        }

        protected override void OnResultRecieved(ITestSetup iTestSetup, ITestResult iTestResult)
        {
            // Base handling runs first; the figures below are derived from LineResults afterwards.
            base.OnResultRecieved(iTestSetup, iTestResult);

            // Discarded lines are excluded here, so they count toward neither the maxima nor the
            // sums.
            var permittedLineResults = LineResults.OfType<ShortLineResult>().Where(r =>
              !string.Equals(r.Status, ShortViewModel.DISCARD)).ToList();

            var roadLineResults = permittedLineResults.Where(r =>
                new[] { ShortViewModel.CONDITION_ROAD, ShortViewModel.T_ROAD_KEY }.Contains(r.EventKey)).ToList();

            var awayLineResults = permittedLineResults.Where(r =>
                new[] { ShortViewModel.CONDITION_AWAY, ShortViewModel.T_AWAY_KEY }.Contains(r.EventKey)).ToList();

            // Max throws on an empty sequence, so zero is used when there are no road lines; road
            // durations 12 and 30 give 30.
            MaxRoadTime = roadLineResults.Any()
                ? roadLineResults.Max(r => r.Duration)
                : 0;

            MaxAwayTime = awayLineResults.Any()
                ? awayLineResults.Max(r => r.Duration)
                : 0;

            // Failed lines still count toward the maxima above but not toward these sums: road
            // lines of 10 (passed) and 25 (failed) give RoadTime 10 but MaxRoadTime 25.
            var passedLineResults =
                permittedLineResults.Where(r => !string.Equals(r.Status, ShortViewModel.FAIL)).ToList();

            RoadTime = passedLineResults.Where(r =>
                new[] { ShortViewModel.CONDITION_ROAD, ShortViewModel.T_ROAD_KEY }.Contains(r.EventKey))
                .Sum(r => r.Duration);

            AwayTime = passedLineResults.Where(r =>
                new[] { ShortViewModel.CONDITION_AWAY, ShortViewModel.T_AWAY_KEY }.Contains(r.EventKey))
                .Sum(r => r.Duration);

            // Remove invalid results from Line results.
            LineResults.OfType<ShortLineResult>().Where(r => string.Equals(r.Status, ShortViewModel.DISCARD)).ToList()
                .ForEach(d => Application.Current.Dispatcher.Invoke(() => LineResults.Remove(d)));
        }

        protected override void OnValidateResult()
        {
            // Without ShortSettings on the grandparent no column is checked, and the base
            // validation is skipped too.
            var mySetting = this.parent.Parent.MySetting as ShortSettings;

            if (mySetting == null)
            {
                return;
            }

            if (AwayTime < mySetting.AwayTimeTarget)
            {
                AddFailedColumn(nameof(AwayTime));
            }

            if (TotalTime < mySetting.MinimumTestDuration)
            {
                AddFailedColumn(nameof(TotalTime));
            }

            // The longest road duration is tested against two separate limits; exceeding the
            // inactivity timeout also writes YES into its own column, and either, both or neither
            // may fail.
            if (MaxRoadTime > mySetting.InactivityTimeout)
            {
                InactivityTimeout = "YES";
                AddFailedColumn(nameof(InactivityTimeout));
            }

            if (MaxRoadTime > mySetting.MaximumRoadDuration)
            {
                AddFailedColumn(nameof(MaxRoadTime));
            }

            // Base validation runs only after this test's failed columns have been added.
            base.OnValidateResult();
        }
    }
}
