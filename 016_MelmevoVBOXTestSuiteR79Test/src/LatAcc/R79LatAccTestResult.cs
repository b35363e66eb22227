/*
 * Turns one lateral-acceleration run into its pass or fail result. After base validation, it reads
 * the run duration and the highest and lowest values of the speed, absolute lateral acceleration,
 * lateral jerk and lane-cross channels from the start of the test into fields. It then compares
 * these with the limits in R79LatAccSettings and flags each column that breaks its limit.
 * GetLateBindingPropertyValue serves the same fields, rounded or wrapped in unit types, for the
 * dynamic columns, using resource-name keys.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R79Test.Properties;
using Math = System.Math;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
    public class R79LatAccTestResult : TestRunResultBase
    {
        #region Member Variables

        private double minimumSpeed;
        private double maximumSpeed;
        /// <summary>
        /// If a channel query returns null, its field keeps its current value, which is 0 (or
        /// empty) on a new instance.
        /// </summary>
        private AccelerationG maximumLateralAcceleration = (AccelerationG)0;
        private double maximumLateralJerk;
        private string laneCross = string.Empty;

        #endregion

        #region Public Properties

        [ResultColumn(1)]
        [LocalizableDescription(nameof(Resources.Column_RunDuration), typeof(Resources))]
        public TimeAlwaysInSeconds RunDuration { get; set; } = 0;

        #endregion
        #region Protected Events

        protected override void OnResultRecieved(TestConditions.ITestSetup setup, TestConditions.ITestResult testResult)
        {
            base.OnResultRecieved(setup, testResult);
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            // A missing TestTime gives a run duration of 0.
            RunDuration = (TimeAlwaysInSeconds)(TestTime ?? 0);

            // Calculate max and min values
            var minMaxSpeed = this.GetMinMaxValueFromStartOfTest(VBoxChannel.Speed);

            if (minMaxSpeed != null)
            {
                // As used here, Item1 holds the maximum and Item2 the minimum.
                minimumSpeed = (double)new SpeedKilometresPerHour(minMaxSpeed.Value.Item2);
                maximumSpeed = (double)new SpeedKilometresPerHour(minMaxSpeed.Value.Item1);
            }

            var maxLatAcceleration = this.GetMaxValueFromStartOfTest("Absolute Lateral Acceleration");
          
            if (maxLatAcceleration != null)
            {
                maximumLateralAcceleration = (AccelerationG)maxLatAcceleration.Value.Item1;
            }
            
            var maxLatJerk = this.GetMaxValueFromStartOfTest("Lateral Jerk");

            if (maxLatJerk != null)
            {
                maximumLateralJerk = maxLatJerk.Value.Item1;
            }

            var maxLaneCross = this.GetMaxValueFromStartOfTest("Lane Cross");

            var value = maxLaneCross?.Item1 ?? 0;
            // Any maximum of 1 or more means the lane was crossed. For example, 0.4 gives No and 1
            // gives Yes. A missing channel counts as 0.
            laneCross = value < 1 ? Resources.Caption_No : Resources.Caption_Yes;

            // The settings come from the grandparent view model. If they are not
            // R79LatAccSettings, the fields are still filled but no column is flagged as failed.
            if (!(((PluginViewModelBase)parent.Parent).MySetting is R79LatAccSettings settings))
            {
                return;
            }

            if (minimumSpeed < settings.Vsmin)
            {
                AddFailedColumn(nameof(Resources.Column_MinimumSpeed));
            }

            if (maximumSpeed > settings.Vsmax)
            {
                AddFailedColumn(nameof(Resources.Column_MaximumSpeed));
            }

            // If AYsmax is null, the lifted comparison is false and this check never fails.
            if (Math.Abs((double)maximumLateralAcceleration) > settings.AYsmax)
            {
                AddFailedColumn(nameof(Resources.Column_LateralAcceleration));
            }

            // The jerk limit is a fixed constant passed through ConvertFromDefaultAccelerationUnit
            // in m/s², not a setting.
            if (maximumLateralJerk > AccelerationConstants.ConvertFromDefaultAccelerationUnit(0.5098581064889641, AccelerationUnit.MetresPerSecondSquared))
            {
                AddFailedColumn(nameof(Resources.Column_LateralJerk));
            }

            // laneCross was just set from one of the two captions, so this fails the run whenever
            // the lane-cross maximum is at least 1.
            if (string.Equals(laneCross, Resources.Caption_Yes, StringComparison.InvariantCultureIgnoreCase))
            {
                AddFailedColumn(nameof(Resources.Column_LaneCross));
            }
        }

        /// <summary>
        /// The keys are resource names. Unknown names go to the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Resources.Column_LaneCross):
                    return laneCross;
                case nameof(Resources.Column_LateralAcceleration):
                    // Values are rounded to 3 places with MidpointRounding.AwayFromZero; for
                    // example, 0.98765 becomes 0.988.
                    return new AccelerationG(Math.Round((double)maximumLateralAcceleration, 3, MidpointRounding.AwayFromZero));
                case nameof(Resources.Column_LateralJerk):
                    return Math.Round(maximumLateralJerk, 3, MidpointRounding.AwayFromZero);
                case nameof(Resources.Column_MaximumSpeed):
                    return new SpeedKilometresPerHour(maximumSpeed);
                case nameof(Resources.Column_MinimumSpeed):
                    return new SpeedKilometresPerHour(minimumSpeed);
                default:
                    return base.GetLateBindingPropertyValue(propertyName);
            }
        }
        #endregion
    }
}
