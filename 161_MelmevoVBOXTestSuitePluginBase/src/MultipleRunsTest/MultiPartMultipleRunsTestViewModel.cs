/*
 * Extends the multiple-runs test view model for tests split into parts. It gives each session a
 * multi-part grid view model and reacts when a part completes or resets. Both part callbacks
 * refresh the parent run's validation-failed columns. A reset can also draw a reset line on the
 * chart's time axis at the current UTC time. Each marked time goes into resetUtcTimes, so a time
 * gets only one line and the latest line can be withdrawn.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    [DataContract]
    public abstract partial class MultiPartMultipleRunsTestViewModel<TestRunResultClass, TestRunPartResultClass, TestRunLineResultClass>
        : MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass>
        where TestRunResultClass : TestRunResultBase
        where TestRunPartResultClass : TestPartResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        protected internal abstract int PartCount { get; }

        protected MultiPartMultipleRunsTestViewModel() : base()
        {
        }

        /// <summary>
        /// Passes this view model as the grid's parent, so the multi-part grid can reach back to it
        /// while processing samples.
        /// </summary>
        protected override ResultGridAreaViewModel CreateGridVMSession(PluginLevelSessionInfo session)
        {
            return new MultiPartResultGridAreaViewModel<TestRunResultClass, TestRunPartResultClass, TestRunLineResultClass>(this, session);
        }

        /// <summary>
        /// Completing a part refreshes the parent run's validation-failed columns so the grid
        /// reflects the new part result.
        /// </summary>
        protected internal virtual void PartResultCompleted(TestRunResultClass parentTest, TestRunPartResultClass partResult)
        {
            parentTest.PopulateValidationFailedColumns();
        }

        /// <summary>
        /// Updates the parent test with the result of the multipart test result being reset and draws
        /// a result reset line on the charts.
        /// </summary>
        /// <param name="parentTest">Information about the plugin part being reset</param>
        /// <param name="partResult">The result being reset</param>
        /// <param name="ignorePreviousReset">A flag for whether or not to remove the last drawn reset line</param>
        protected internal virtual void PartResultReset(TestRunResultClass parentTest, TestRunPartResultClass partResult, bool ignorePreviousReset = false)
        {
            parentTest.PopulateValidationFailedColumns();

            // A line is drawn only when all of these hold: user settings exist and ask for reset
            // lines, the part has a test-condition result whose test time is above double.Epsilon,
            // and the current UTC time is not yet marked. The last check stops a second line being
            // drawn at the same instant.
            if (UserLevelSettingsForAllPlugins.Settings != null && UserLevelSettingsForAllPlugins.Settings.RequiresResetLine && partResult?.TestConditionPartResult != null && partResult.TestConditionPartResult.GetTestTimeIncludingDay() > double.Epsilon && !this.resetUtcTimes.Contains(CurrentUTCTimeIncludingDay))
            {
                // Callers passing true must already have drawn a reset line, because the last
                // entry of resetUtcTimes is read by index and removed from both the chart and the
                // list.
                if (ignorePreviousReset)
                {
                    this.RemoveXAxisEventMark((TimeSeconds)this.resetUtcTimes[this.resetUtcTimes.Count - 1]);
                    this.resetUtcTimes.RemoveAt(this.resetUtcTimes.Count - 1);
                }

                // Add new Reset Line marker
                this.AddXAxisEventMarks(
                    System.Guid.NewGuid().ToString(),
                    parentTest.SessionKey,
                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                    this.CurrentUTCTimeIncludingDay,
                    Resources.ResetLineCaptionInChart,
                    true,
                    false,
                    null,
                    null);

                // Recording the time lets the Contains check above reject duplicates, and lets a
                // later ignorePreviousReset call find this line to remove.
                this.resetUtcTimes.Add(this.CurrentUTCTimeIncludingDay);
            }
        }

        /// <summary>
        /// Sealed and fixed at true, so every subclass counts as multi-part and cannot change this.
        /// </summary>
        internal sealed override bool IsMultiPartPlugin
        {
            get { return true; }
        }
    }
}
