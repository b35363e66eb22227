using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    /// <summary>
    /// Result from every test cycle.
    /// </summary>
    public abstract class BaseTestResult : TestRunResultBase
    {
        /// <summary>
        /// Gets or sets the time of the audible warning in seconds.
        /// </summary>
        [ResultColumn(97)]
        [LocalizableDescription(nameof(Properties.Resources.Column_Audible), typeof(Properties.Resources))]
        public TimeAlwaysInSeconds Audible { get; set; }

        /// <summary>
        /// Gets or sets the time of the visual warning in seconds.
        /// </summary>
        [ResultColumn(98)]
        [LocalizableDescription(nameof(Properties.Resources.Column_Visual), typeof(Properties.Resources))]
        public TimeAlwaysInSeconds Visual { get; set; }


        [ResultColumn(99)]
        [LocalizableDescription(nameof(Properties.Resources.PassFail), typeof(Properties.Resources))]
        public string PassFail { get; set; }

        protected override void OnResultRecieved(ITestSetup iTestSetup, ITestResult iTestResult)
        {
            // Only the concrete TestResult carries the line results read below; other result types
            // leave Audible and Visual unset.
            if (iTestResult is not TestResult testResult)
            {
                return;
            }

            if (testResult.LineResults is {} && testResult.LineResults.Any())
            {
                // The line results are matched by description against the condition keys. A time
                // is only set when its line is present in the run.
                var audibleLine = testResult.LineResults.FirstOrDefault(r => r.Description.Contains(BaseViewModel<BaseTestResult, BaseLineResult>.CONDITION_AUDIO));
                if (audibleLine is {}) this.Audible = audibleLine.TestTime;
                var visualLine = testResult.LineResults.FirstOrDefault(r => r.Description.Contains(BaseViewModel<BaseTestResult, BaseLineResult>.CONDITION_VISUAL));
                if (visualLine is {}) this.Visual = visualLine.TestTime;
            }
        }
        
        /// <inheritdoc cref="TestRunResultBase.OnAfterResultValidation"/>
        protected override void OnAfterResultValidation()
        {
            base.OnAfterResultValidation();
            // This runs after base validation so that IsValid is final before it is turned into
            // the localised text.
            this.PassFail = this.IsValid ? Properties.Resources.Pass : Properties.Resources.Fail;
        }
    }
}
