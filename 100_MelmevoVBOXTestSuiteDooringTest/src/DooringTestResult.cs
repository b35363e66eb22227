using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DooringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    /// <summary>
    /// Represents a set of results for a single test run.
    /// </summary>
    public class DooringTestResult : TestRunResultBase
    {
        /// <summary>
        /// Gets or sets the time from the start of the region to the end.
        /// </summary>
        [ResultColumn(1, null, false)]
        [LocalizableDescription("Column_RunDuration", typeof(Resources))]
        public TimeAlwaysInSeconds RunDuration { get; set; }

        /// <summary>
        /// Gets or sets the distance from the final target position to its subsiquent end point, when the visual alert occured.
        /// </summary>
        [ResultColumn(2, null, false)]
        [LocalizableDescription("Column_VisualRange", typeof(Resources))]
        public DistanceMetres? VisualRange { get; set; }

        /// <summary>
        /// Gets or sets the time to collision when the visual alert was shown.
        /// </summary>
        [ResultColumn(3, null, false)]
        [LocalizableDescription("Column_VisualAlert", typeof(Resources))]
        public TimeAlwaysInSeconds? VisualAlert { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the visual warning or information was displayed.
        /// </summary>
        [ResultColumn(4, null, false)]
        [LocalizableDescription("Column_VisualFlashed", typeof(Resources))]
        public string VisualFlashed { get; set; }

        /// <summary>
        /// Gets or sets the time to collision when the audio alert occured.
        /// </summary>
        [ResultColumn(5, null, false)]
        [LocalizableDescription("Column_AudioRange", typeof(Resources))]
        public TimeAlwaysInSeconds? AudioTime { get; set; }

        /// <summary>
        /// Gets or sets the time to collision when the haptic alert occured.
        /// </summary>
        [ResultColumn(6, null, false)]
        [LocalizableDescription("Column_HapticRange", typeof(Resources))]
        public TimeAlwaysInSeconds? HapticTime { get; set; }

        /// <summary>
        /// Gets or sets the distance from the final target position to its subsiquent end point, when the handle first operated.
        /// </summary>
        [ResultColumn(7, null, false)]
        [LocalizableDescription("Column_Toperate", typeof(Resources))]
        public DistanceMetres? ToperateRange { get; set; }

        /// <summary>
        /// Gets or sets the distance from the final target position to its subsiquent end point, when the hand latched.
        /// </summary>
        [ResultColumn(8, null, false)]
        [LocalizableDescription("Column_Tlatch", typeof(Resources))]
        public DistanceMetres? TlatchRange { get; set; }

        /// <summary>
        /// Gets or sets the distance from the final target position to its subsiquent end point, when the handle opened.
        /// </summary>
        [ResultColumn(9, null, false)]
        [LocalizableDescription("Column_Topen", typeof(Resources))]
        public DistanceMetres? TopenRange { get; set; }

        /// <summary>
        /// Gets or sets the time to collision when the door opened.
        /// </summary>
        [ResultColumn(10, null, false)]
        [LocalizableDescription("Column_Door", typeof(Resources))]
        public TimeAlwaysInSeconds? Door { get; set; }

        /// <summary>
        /// Gets the distance from the specified target lane that the driver was within that specified leniency.
        /// </summary>
        [ResultColumn(11, null, false)]
        [LocalizableDescription("Column_LateralDeviation", typeof(Resources))]
        public DistanceMetres? LateralDeviation { get; set; }

        /// <summary>
        /// Gets the speed below the specified target.
        /// </summary>
        [ResultColumn(12, null, false)]
        [LocalizableDescription("Column_MinimumSpeed", typeof(Resources))]
        public SpeedKilometresPerHour? MinimumSpeed { get; set; }

        /// <summary>
        /// Gets the speed above the specified target.
        /// </summary>
        [ResultColumn(13, null, false)]
        [LocalizableDescription("Column_MaximumSpeed", typeof(Resources))]
        public SpeedKilometresPerHour? MaximumSpeed { get; set; }

        /// <summary>
        /// Gets a value indicating whether the test passed.
        /// </summary>
        [ResultColumn(99, null, false)]
        [LocalizableDescription("Column_PassFail", typeof(Resources))]
        public string PassOrFail { get; private set; }

        /// <summary>
        /// Handler for the result being received
        /// </summary>
        /// <param name="iTestSetup"></param>
        /// <param name="iTestResult"></param>
        protected override void OnResultRecieved(ITestSetup iTestSetup, ITestResult iTestResult)
        {
            // The base class runs first so that StartTime, EndTime, Session and Category are set
            // before they are used below.
            base.OnResultRecieved(iTestSetup, iTestResult);

            // Get handle and visual details.
            if (!(((PluginViewModelBase)parent.Parent).MySetting is DooringSettings settings))
                return;

            (double max, double min)? handleChannel = this.GetMinMaxValueFromStartOfTest(settings.HandleChannel?.Channel);
            // A handle minimum below the operate bound marks the information category; when no
            // handle data is found, the run is treated as retention.
            var initialHandleState = handleChannel != null && handleChannel.Value.min < settings.HandleOperateLowerBound;

            // Set the category from the initial handle state.
            base.Category = initialHandleState ? "Category_Information" : "Category_Retention";

            // Computed before the result type check below, so RunDuration is still set when there
            // are no line results.
            RunDuration = EndTime - StartTime;

            (double min, double max) lateralRange = settings.TargetLateralRangeChannel != null
                                ? this.GetMinMaxValueFromStartOfTest(settings.TargetLateralRangeChannel) ?? (0d, 0d)
                                : (0d, 0d);
            // The largest absolute lateral value is used, so a lateral range of (-0.2, 0.1) gives
            // a deviation of 0.2.
            LateralDeviation = (DistanceMetres)Math.Max(Math.Abs(lateralRange.max), Math.Abs(lateralRange.min));

            (double max, double min) targetSpeed = this.GetMinMaxValueFromStartOfTest(settings.TargetSpeedChannel) ?? (0d, 0d);
            // When no speed data is found, min and max are both 0, so MinimumSpeed is 0 km/h and a
            // positive speed target fails it.
            var targetMin = (SpeedKilometresPerHour)targetSpeed.min;
            var targetMax = (SpeedKilometresPerHour)targetSpeed.max;
            MinimumSpeed = targetMin;
            MaximumSpeed = targetMax;

            // Leaving here skips every alert and range column, so they stay null and the nullable
            // comparisons in validation are false.
            if (!(iTestResult is TestResult result) || !result.LineResults.Any())
                return;

            // The visual channel checked depends on the category: retention uses the warning line
            // and information uses the information line.
            var visualLine = string.Equals(Category, "Category_Retention") ? "Condition_VisualWarning" : "Condition_VisualInformation";
            // Collected as a list so its count can also be used for VisualFlashed.
            var visualLineResults = result.LineResults.Where(r => r.Description.Contains(visualLine)).ToList();
            (VisualAlert, VisualRange) = FindFirstLineResult(visualLine, visualLineResults);
            // Flashed is Yes only when there is more than one matching line result; a single match
            // counts as No.
            VisualFlashed = visualLineResults.Count > 1 ? Resources.Yes : Resources.No;
            (_, ToperateRange) = FindFirstLineResult("Condition_Handle_Toperate");
            // TlatchRange is filled only when latch validation is enabled.
            if (settings.ValidateTlatch)
            {
                (_, TlatchRange) = FindFirstLineResult("Condition_Handle_Tlatch");
            }
            // TopenRange is filled only when open validation is enabled.
            if (settings.ValidateTopen)
            {
                (_, TopenRange) = FindFirstLineResult("Condition_Handle_Topen");
            }
            // DoorChannel itself is dereferenced without a null check.
            if (settings.DoorChannel.Channel != null)
            {
                (Door, _) = FindFirstLineResult("Condition_Door");
            }
            (AudioTime, _) = FindFirstLineResult("Condition_Audio");
            (HapticTime, _) = FindFirstLineResult("Condition_Haptic");

            // Gets the time to collision and longitudinal range at the first matching line result.
            (TimeAlwaysInSeconds?, DistanceMetres?) FindFirstLineResult(string conditionName, IEnumerable<LineResult> lineResults = null)
            {
                // A list passed in takes priority, and its first entry is used without filtering
                // by conditionName.
                var lineResult = lineResults != null
                                    ? lineResults.FirstOrDefault()
                                    : result.LineResults.FirstOrDefault(r => r.Description.Contains(conditionName));
                // A missing line result, or one with no required channels, gives (null, null).
                if (lineResult.RequiredChannels == null)
                    return (null, null);

                // A null channel name is passed through when the channel setting is unset.
                var timeToCollision = lineResult.GetChannelValue(Session, (PluginViewModelBase)Plugin, settings.TimeToCollisionChannel?.ChannelName);
                var longitudinalRange = lineResult.GetChannelValue(Session, (PluginViewModelBase)Plugin, settings.TargetLongitudinalRangeChannel?.ChannelName);
                // Each value is converted separately, so either one can be null on its own.
                return (timeToCollision.HasValue ? (TimeAlwaysInSeconds)timeToCollision.Value : (TimeAlwaysInSeconds?)null,
                        longitudinalRange.HasValue ? (DistanceMetres)longitudinalRange.Value : (DistanceMetres?)null);
            }
        }

        /// <summary>
        /// Called when the results are being validated.
        /// </summary>
        protected override void OnValidateResult()
        {
            // In the retention category only, the operate range, the audio alert and the haptic
            // alert are checked.
            if (string.Equals(Category, "Category_Retention"))
            {
                // The operate range passes only from -8.5 to -7.5 inclusive; a null range never
                // fails this check.
                if (ToperateRange < -8.5 || ToperateRange > -7.5)
                    AddFailedColumn(nameof(ToperateRange));

                // An audio time of exactly 1.7 passes; a null time does not fail.
                if (AudioTime < 1.7)
                    AddFailedColumn(nameof(AudioTime));

                // Uses the same 1.7 threshold as audio; null passes.
                if (HapticTime < 1.7)
                    AddFailedColumn(nameof(HapticTime));
            }

            // Target Deviations
            double threshold = 0.15;
            // When the settings are unavailable, the 0.15 fallback is used and the speed checks
            // are skipped.
            if (((PluginViewModelBase)parent.Parent).MySetting is DooringSettings settings)
            {
                // The configured tolerance replaces the 0.15 fallback.
                threshold = settings.TargetLateralDeviationTolerance;

                // A minimum speed equal to the target minus the tolerance passes; with a 15 target
                // and a tolerance of 1, 14 passes.
                if (MinimumSpeed < settings.TargetSpeed - settings.TargetSpeedTolerance)
                    AddFailedColumn(nameof(MinimumSpeed));
                // A maximum speed equal to the target plus the tolerance passes.
                if (MaximumSpeed > settings.TargetSpeed + settings.TargetSpeedTolerance)
                    AddFailedColumn(nameof(MaximumSpeed));
            }

            // The information category requires the visual alert at 2.3 or later; a null alert
            // passes.
            if (string.Equals(Category, "Category_Information"))
            {
                // Exactly 2.3 passes.
                if (VisualAlert < 2.3)
                    AddFailedColumn(nameof(VisualAlert));
            }

            // The retention category requires a visual alert of 1.7 or more and more than one
            // visual line result.
            if (string.Equals(Category, "Category_Retention"))
            {
                // A null visual alert does not fail.
                if (VisualAlert < 1.7)
                    AddFailedColumn(nameof(VisualAlert));

                // Compared against the localised No string that OnResultRecieved assigned.
                if (string.Equals(VisualFlashed, Resources.No))
                    AddFailedColumn(nameof(VisualFlashed));
            }

            // The test is >=, so a deviation exactly at the tolerance fails, unlike the speed and
            // alert checks.
            if (LateralDeviation >= threshold)
                AddFailedColumn(nameof(LateralDeviation));

            // A null door time becomes double.MaxValue, so a missing door result never fails.
            if (Door.GetValueOrDefault(double.MaxValue) < 1.7)
                AddFailedColumn(nameof(Door));

            // Called last, so the failed columns added above are present when the base validation
            // runs.
            base.OnValidateResult();
        }

        /// <summary>
        /// When the results have been validated, set the pass or fail property.
        /// </summary>
        protected override void OnAfterResultValidation()
        {
            // The base call runs first because IsValid depends on base validation.
            base.OnAfterResultValidation();

            // The localised text is stored, so it follows the UI language.
            PassOrFail = IsValid ? Resources.Pass : Resources.Fail;
        }
    }
}
