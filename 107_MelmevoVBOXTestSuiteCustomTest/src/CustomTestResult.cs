using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    using System.Linq;

    /// <summary>
    /// The Custom Test Result.
    /// </summary>
    /// <remarks>
    /// Inherits from the <see cref="TestRunResultBase"/> class.
    /// </remarks>
    public class CustomTestResult : TestRunResultBase
    {
        /// <summary>
        /// The Time.
        /// </summary>
        private TimeAlwaysInSeconds? time;

        /// <summary>
        /// The Distance.
        /// </summary>
        private DistanceMetres? distance;

        /// <summary>
        /// Gets or sets the Time.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.Time), typeof(Resources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds? Time
        {
            get => time;
            set
            {
                var leftValue = time;
                var rightValue = value;

                // Compared as nullable doubles so a change to or from null counts as a change, and
                // setting an equal value raises no PropertyChanged.
                if ((double?)leftValue != (double?)rightValue)
                {
                    time = value;

                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Distance.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.Distance), typeof(Resources))]
        [ResultColumn(2)]
        public DistanceMetres? Distance
        {
            get => distance;
            set
            {
                var leftValue = distance;
                var rightValue = value;

                // Same rule as Time: null versus a value is a change, and an equal value raises no
                // event.
                if ((double?)leftValue != (double?)rightValue)
                {
                    distance = value;

                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        /// <summary>
        /// Sets the Result.
        /// </summary>
        /// <param name="setup">
        /// The setup.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);

            // The base handling runs first, and the time then comes from TestTime rather than from
            // the result passed in.
            Time = (TimeAlwaysInSeconds?)TestTime;

            // Any link in the parent chain may be null, and a setting of another type also gives
            // null, which leads to the fallback branch below.
            var customTestSetting = this.parent?.Parent?.MySetting as CustomTestSettings;

            // GetValueOrDefault makes a null condition list count as false. Gate, time, immediate
            // or end-of-session conditions take distance from the Distance channel instead.
            if ((customTestSetting?.StartConditions?.Any(c => c.HasGateOrTimeEventOrImmediately)).GetValueOrDefault() ||
                (customTestSetting?.EndConditions?.Any(c => c.HasGateOrTimeEventOrEndOfSessionOrTimeSinceTestStart)).GetValueOrDefault())
            {
                var endOfTestDistance = result.EndOfTest.GetChannelValue(Session, (PluginViewModelBase)Plugin, ChannelNames.Distance);
                var startOfTestDistance = result.StartOfTest.GetChannelValue(Session, (PluginViewModelBase)Plugin, ChannelNames.Distance);

                // A missing channel value counts as 0. For example, start 120 and end 470 give
                // 350; a missing start with end 350 also gives 350.
                Distance = (DistanceMetres)(endOfTestDistance.GetValueOrDefault() - startOfTestDistance.GetValueOrDefault());
            }
            else
            {
                // Only the first null found is logged. The distance below is set in every case.
                if (customTestSetting is null)
                {
                    RLLogger.GetLogger().LogMessage($"Custom Test: OnResultRecieved method, warning, setting is null. parent = {this.parent}  grandparent={this.parent?.Parent}");
                }
                else if (customTestSetting.StartConditions is null)
                {
                    RLLogger.GetLogger().LogMessage($"Custom Test: OnResultRecieved method, warning, setting.StartConditions is null.");
                }
                else if (customTestSetting.EndConditions is null)
                {
                    RLLogger.GetLogger().LogMessage($"Custom Test: OnResultRecieved method, warning, setting.EndConditions is null.");
                }

                Distance = (DistanceMetres?)result.DistanceTravelled;
            }
        }
    }
}
