/*
 * Builds the condition tree that decides when a short test starts, which samples produce line
 * results, and when it ends. The start, end and Away/Road line conditions read the Status channel.
 * ShortService writes that channel from the view model's MarkerStatus on every record, so line
 * results already received change what later samples can match. ShortService recognises line
 * results by finding these condition keys inside the condition description, so renaming a key here
 * breaks its state machine. The other five condition hooks return null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.TestConditions;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    public class ShortCondition : BaseCondition<ShortSettings, ShortSessionData>
    {
        public ShortCondition(ShortSettings settings, ShortSessionData sessionData)
            : base(settings, sessionData)
        {
        }

        protected override Condition StartCondition
        {
            get
            {

                // When the base helper returns null, the whole start condition is null, and a
                // tAwayKey event cannot start the test on its own either.
                var triggerCondition = TriggerStartCondition(this.MySettings.TriggerChannel, TriggerCondition.GreaterThan);
                if (triggerCondition == null)
                {
                    return null;
                }

                // The trigger branch counts only while Status is 0, meaning no away episode is
                // open. A trigger sample taken while Status is 1 or 2 does not satisfy it.
                var line1 = new AndCondition(
                    new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(ShortViewModel.StatusChannel, TriggerCondition.Equal, 0.0, true),
                            triggerCondition
                        });

                // A tAwayKey time event satisfies the start condition whatever Status and the
                // trigger channel read.
                var test1 = new TimeEventTypeCondition("tAwayKey");

                var line2 = new OrCondition(new Collection<IEvaluatesToBoolean> { test1 });

                // Either branch is enough. The one-element Or around the event test adds no logic
                // of its own.
                return new OrCondition(new Collection<IEvaluatesToBoolean> { line2, line1 });

            }
        }

        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                // With no trigger channel configured, no line conditions are produced at all, not
                // even the time-event ones below.
                if (this.MySettings.TriggerChannel == null)
                {
                    yield break;
                }

                // NOTE These first two pre-defined conditions have been added to prevent duplicate Tags.
                // However whilst they are special these are displayed as results in the App
                yield return new PreDefinedLineCondition("tAwayKey", new TimeEventTypeCondition("tAwayKey"), false);
                yield return new PreDefinedLineCondition("tRoadKey", new TimeEventTypeCondition("tRoadKey"), false);

                // For a timer trigger, the Away/Road pair uses the brake trigger channel at a
                // fixed 0.8 threshold, gated by Status (see TriggerLineCondition). Otherwise both
                // conditions compare the configured trigger channel with TriggerStartValue.
                if (this.MySettings.TriggerChannel.Channel.StandardChannel == VBoxChannel.Timer)
                {
                    yield return TriggerLineCondition("Condition_Away");
                    yield return TriggerLineCondition("Condition_Road");
                }
                else
                {
                    // Away fires at or above the start value and Road below it, so a sample
                    // equal to the start value matches only Away.
                    yield return this.GenerateLineCondition(this.MySettings.TriggerChannel, this.MySettings.TriggerStartValue, "Condition_Away", TriggerCondition.GreaterThanOrEqual);
                    yield return this.GenerateLineCondition(this.MySettings.TriggerChannel, this.MySettings.TriggerStartValue, "Condition_Road", TriggerCondition.LessThan);
                }

                // Inactivity is a special case which we want to record only once if deemed to be active
                yield return new PreDefinedLineCondition(
                    "InactivityKey",
                        new TestCondition(ShortViewModel.InactivityChannel, TriggerCondition.GreaterThan, 0.0, true),
                        true);

                // Audio and visual warning line conditions from the base class are yielded last.
                var conditions = this.AudioVisualLineConditions();
                foreach (var condition in conditions)
                {
                    yield return condition;
                }
            }
        }

        protected override Condition EndCondition
        {
            get
            {
                // This part is true when the inactivity flag is raised, or when the
                // time-since-midnight channel reaches MinimumTestDuration + InactivityTimeout (30
                // + 5 = 35 with the default settings).
                var maxTimeElapsed = new OrCondition(
                    new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(ShortViewModel.InactivityChannel, TriggerCondition.GreaterThan, 0.0, true),
                            new TestCondition(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.TimeSinceMidnight), TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumTestDuration + this.MySettings.InactivityTimeout, true),
                        });
                // Status below 1 means MarkerStatus is 0, so this part is false while an away
                // episode (Status 1 or 2) is open.
                var test = new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(ShortViewModel.StatusChannel, TriggerCondition.LessThan, 1.0, true) });
                // Both parts must hold. For example, inactivity flagged while Status is 2 does not
                // end the test until a tRoadKey line returns Status to 0.
                return new AndCondition(new Collection<IEvaluatesToBoolean> { test, maxTimeElapsed });
            }
        }

        protected override Condition ResetCondition
        {
            get { return null; }
        }

        protected override Condition PreEndCondition
        {
            get { return null; }
        }

        protected override Condition PreStartCondition
        {
            get { return null; }
        }

        protected override Condition TestRegionSamplesValidationCondition
        {
            get { return null; }
        }

        protected override Condition TestEndSampleValidationCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Method to retrieve the trigger condition.
        /// </summary>
        /// <param name="conditionKey">The condition key.</param>
        /// <returns>Pre-defined line condition</returns>
        private static PreDefinedLineCondition TriggerLineCondition(string conditionKey)
        {
            // Condition_Away gives marker 0 with >=, and any other key gives marker 1 with <. So
            // Away fires at brake trigger ≥ 0.8 with Status 0, and Road fires below 0.8 with
            // Status 1: 0.85 at Status 0 is Away, and 0.5 at Status 1 is Road.
            double marker = string.Equals(conditionKey, "Condition_Away") ? 0.0 : 1.0;
            var condition = string.Equals(conditionKey, "Condition_Away") ? TriggerCondition.GreaterThanOrEqual : TriggerCondition.LessThan;
            var test = new AndCondition(
                new Collection<IEvaluatesToBoolean>
                    {
                        new TestCondition(ShortViewModel.CustomBrakeTriggerChannel, condition, 0.8, true),
                        new TestCondition(ShortViewModel.StatusChannel, TriggerCondition.Equal, marker, true)
                    });
            return new PreDefinedLineCondition(conditionKey, test, false);
        }
    }
}
