/*
 * Result row for one run: adds the run duration and checks the Audible and Visual values against
 * the warning window from LongSettings, failing them when they are outside it.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    public class LongTestResult : BaseTestResult
    {
        [ResultColumn(1, null, false)]
        [LocalizableDescription(nameof(Resources.Column_RunDuration), typeof(Resources))]
        public TimeAlwaysInSeconds RunDuration { get; set; }

        protected override void OnResultRecieved(ITestSetup iTestSetup, ITestResult iTestResult)
        {
            base.OnResultRecieved(iTestSetup, iTestResult);
            // Duration is EndTime minus StartTime, recomputed each time a result arrives.
            RunDuration = (TimeAlwaysInSeconds)((double)EndTime - (double)StartTime);
        }
        protected override void OnValidateResult()
        {
            // When the settings are not LongSettings, the base validation is skipped as well.
            if (this.parent.Parent.MySetting is not LongSettings settings)
            {
                return;
            }

            // With a window of 3.0, an Audible value of 3.5 fails while exactly 3.0 passes.
            if ((double)Audible > settings.WarningWindowDuration)
            {
                AddFailedColumn(nameof(Audible));
            }
            if ((double)Visual > settings.WarningWindowDuration)
            {
                AddFailedColumn(nameof(Visual));
            }

            // Both values at 0 within 1e-11 fail both columns, even though each is inside the
            // window.
            if (Maths.Compare((double)this.Audible, 0, 1e-11) == ValueIs.Equal && Maths.Compare((double)this.Visual, 0, 1e-11) == ValueIs.Equal)
            {
                AddFailedColumn(nameof(Audible));
                AddFailedColumn(nameof(Visual));
            }

            base.OnValidateResult();
        }
    }
}
