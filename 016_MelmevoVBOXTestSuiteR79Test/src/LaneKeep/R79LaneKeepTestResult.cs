/*
 * Validates one Lane Keep run and supplies the values shown in its result columns.
 * OnValidateResult reads speed, absolute lateral acceleration and lateral jerk extremes relative
 * to the run's last line result, and the lane-cross maximum from the start of the test. It stores
 * them in fields and then flags failed columns against the settings. GetLateBindingPropertyValue
 * later returns those stored fields by column key, so it relies on validation having run first.
 */
using System;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

using Properties = Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
	/// <summary>
	/// The test run result for the R79 Lane Keep
	/// </summary>
	/// <seealso cref="Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestRunResultBase" />
	public class R79LaneKeepTestResult : TestRunResultBase
	{
		#region Private Members

		/// <summary>
		/// Each field starts at 0 and keeps that value when its lookup returns null, and that 0 is
		/// what the threshold checks then compare.
		/// </summary>
		private double minimumSpeed;
		private double maximumSpeed;
		private double minimumLateralAcceleration;
		private double maximumLateralAcceleration;
		private double maximumLateralJerk;
		private TimeAlwaysInSeconds runDuration = 0;
		private string laneCross = string.Empty;

		#endregion

		/// <summary>
		/// Called to validate the test result.
		/// </summary>
		protected override void OnValidateResult()
		{
			base.OnValidateResult();
			TestResult testResult = result as TestResult;

			// Each lookup is passed the last line result. Item1 is stored as the maximum and Item2
			// as the minimum.
			var minAndMaxSpeed = this.GetMinMaxValueFromPreviousLine(VBoxChannel.Speed, testResult.LineResults.Last());
			if (minAndMaxSpeed != null)
			{
				minimumSpeed = minAndMaxSpeed.Value.Item2;
				maximumSpeed = minAndMaxSpeed.Value.Item1;
			}

			var minAndMaxLateralAcceleration = this.GetMinMaxValueFromPreviousLine("Absolute Lateral Acceleration", testResult.LineResults.Last());
			if (minAndMaxLateralAcceleration != null)
			{
				minimumLateralAcceleration = minAndMaxLateralAcceleration.Value.Item2;
				maximumLateralAcceleration = minAndMaxLateralAcceleration.Value.Item1;
			}

			var minAndMaxLateralJerk = this.GetMinMaxValueFromPreviousLine("Lateral Jerk", testResult.LineResults.Last());

			if (minAndMaxLateralJerk != null)
			{
				maximumLateralJerk = minAndMaxLateralJerk.Value.Item1;
			}

			// A null lookup counts as 0. Negative maps to No, positive to Yes, and exactly 0 to
			// Not Applicable. For example, a maximum of 1 gives Yes, which fails the lane-cross
			// column below.
			var laneCrossStartOfTest = this.GetMaxValueFromStartOfTest("Lane Cross");
			var dataPointValue = laneCrossStartOfTest != null ? laneCrossStartOfTest.Value.Item1 : 0;
			laneCross = dataPointValue < 0 ? new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_No)).Text : dataPointValue > 0 ? new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_Yes)).Text : new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_NotApplicable)).Text;

			runDuration = TestTime.Value;

			// Without Lane Keep settings, the measured values are still kept for display, but no
			// column is marked as failed.
			var testSettings = ((PluginViewModelBase)parent.Parent).MySetting as R79LaneKeepSettings;
			if (testSettings == null)
			{
				return;
			}

			if (minimumSpeed < testSettings.Vsmin) { AddFailedColumn(nameof(Properties.Resources.Column_MinimumSpeed)); }

			if (maximumSpeed > testSettings.Vsmax) { AddFailedColumn(nameof(Properties.Resources.Column_MaximumSpeed)); }

			// The lateral acceleration must stay inside the 80% to 90% band. With the default
			// AYsmax of 3 that is 2.4 to 2.7, so a minimum of 2.35 fails here.
			if (minimumLateralAcceleration < testSettings.AYsmax80) { AddFailedColumn(nameof(Properties.Resources.Column_MinimumLateralAcceleration)); }

			if (maximumLateralAcceleration > testSettings.AYsmax90) { AddFailedColumn(nameof(Properties.Resources.Column_MaximumLateralAcceleration)); }

			if (maximumLateralJerk > AccelerationConstants.ConvertFromDefaultAccelerationUnit(0.5098581064889641, AccelerationUnit.MetresPerSecondSquared))
			{
				AddFailedColumn(nameof(Properties.Resources.Column_LateralJerk));
			}

			if (string.Equals(laneCross, Properties.Resources.Caption_Yes, StringComparison.InvariantCultureIgnoreCase))
			{
				AddFailedColumn(nameof(Properties.Resources.Column_LaneCross));
			}
		}

		/// <summary>
		/// Gets the late binding property value.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>The value</returns>
		protected override object GetLateBindingPropertyValue(string propertyName)
		{
			// Accelerations and jerk are rounded to 3 decimals with midpoint away from zero, so
			// 2.71849 shows as 2.718. Keys not handled here fall through to the base class.
			switch (propertyName)
			{
				case nameof(Properties.Resources.Column_RunDuration):
					return runDuration;

				case nameof(Properties.Resources.Column_MinimumSpeed):
					return new SpeedKilometresPerHour(minimumSpeed);

				case nameof(Properties.Resources.Column_MaximumSpeed):
					return new SpeedKilometresPerHour(maximumSpeed);

				case nameof(Properties.Resources.Column_MinimumLateralAcceleration):
					return new AccelerationG(Math.Round(minimumLateralAcceleration, 3, MidpointRounding.AwayFromZero));

				case nameof(Properties.Resources.Column_MaximumLateralAcceleration):
					return new AccelerationG(Math.Round(maximumLateralAcceleration, 3, MidpointRounding.AwayFromZero));

				case nameof(Properties.Resources.Column_LateralJerk):
					return Math.Round(maximumLateralJerk, 3, MidpointRounding.AwayFromZero);

				case nameof(Properties.Resources.Column_LaneCross):
					return laneCross;

				default:
					return base.GetLateBindingPropertyValue(propertyName);
			}
		}
	}
}
