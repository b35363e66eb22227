/*
 * Holds one run's result row for this test and adds two result columns: the run duration, taken
 * from the test time, and a localized No, Yes or Not Applicable lane-cross caption.
 * OnValidateResult fills both columns after the base validation has run, and it marks the
 * lane-cross column as failed when the caption reads Yes.
 */
using System;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
    public class R79CsfTestResult : TestRunResultBase
    {
        [ResultColumn(1)]
        [LocalizableDescriptionAttribute(nameof(Properties.Resources.Column_RunDuration), typeof(Properties.Resources))]
        public DataSource.TimeAlwaysInSeconds RunDuration { get; set; }


        [ResultColumn(2)]
        [LocalizableDescriptionAttribute(nameof(Properties.Resources.Column_LaneCross), typeof(Properties.Resources))]

        public string LaneCrossed { get; set; }
        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            // Results that are not a TestConditions.TestResult keep their previous column values.
            if (!(result is TestConditions.TestResult testResult))
                return;

            this.RunDuration = (DataSource.TimeAlwaysInSeconds)TestTime.Value;
            double? laneCrossed = this.GetMaxValueFromStartOfTest("Lane Cross")?.Item1;
            // A missing maximum (null) and a maximum of 0 both fail the < and > tests, so they
            // fall through to Not Applicable. For example, a maximum of -1 gives No and a maximum
            // of 0.5 gives Yes.
            if (laneCrossed < 0)
                this.LaneCrossed = new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_No)).Text;
            else if (laneCrossed > 0)
                this.LaneCrossed = new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_Yes)).Text;
            else
                this.LaneCrossed = new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_NotApplicable)).Text;

            // This compares against a freshly mapped Yes caption, so the failure mark follows the
            // same localized text that was chosen above.
            if (string.Equals(this.LaneCrossed, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_Yes)).Text))
                this.AddFailedColumn(nameof(LaneCrossed));
        }
    }
}
