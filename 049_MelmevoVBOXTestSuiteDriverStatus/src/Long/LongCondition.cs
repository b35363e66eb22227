/*
 * Builds the conditions that control a test run: when it starts, ends and resets, plus the
 * audio/visual line conditions inherited from the base class. Start and reset both depend on the
 * tGazeKey time event type, which can be combined with the trigger-timeout channel that
 * LongService writes into every record as 0 or 1. A run ends on whichever comes first of the
 * configured audible or visual warning tests and the timeout test. Each property builds new
 * condition objects from the current settings every time it is read.
 */
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    public class LongCondition : BaseCondition<LongSettings, LongSessionData>
    {
        public LongCondition(LongSettings settings, LongSessionData sessionData) : base(settings, sessionData)
        {
        }

        protected override Condition StartCondition
        {
            get
            {
                // With no usable trigger channel the start condition is the tGaze event type alone.
                var triggerChannelCondition = TriggerStartCondition(MySettings.TriggerChannel, MySettings.SelectedTriggerCondition.ToTriggerCondition());
                if (triggerChannelCondition == null)
                {
                    return new OrCondition(new Collection<IEvaluatesToBoolean>
                    {
                        new TimeEventTypeCondition("tGazeKey")
                    });
                }

                // The trigger only counts while the trigger-timeout channel is above 0, which is
                // while LongService holds it at 1.
                var triggerTimeoutChaCond = new TestCondition(LongViewModel.TriggerTimeoutChannel, TriggerCondition.GreaterThan, 0);
                var triggerGazeAndTimeoutChaCond = new AndCondition(new Collection<IEvaluatesToBoolean>
                {
                    triggerChannelCondition,
                    triggerTimeoutChaCond
                });
                var tGazeCondition = new TimeEventTypeCondition("tGazeKey");
                var onlyTGazeCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    tGazeCondition
                });
                // A run starts on either the tGaze event by itself or the trigger and timeout pair
                // together.
                return new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    onlyTGazeCondition,
                    triggerGazeAndTimeoutChaCond
                });
            }
        }

        protected override Condition EndCondition
        {
            get
            {
                var expressions = new Collection<IEvaluatesToBoolean>();

                // Each warning test is added only when its channel is configured, so the OR has
                // one, two or three terms, and the timeout test is always one of them.
                if (MySettings.AudibleWarningChannel is not null)
                {
                    var audicond = new TestCondition(MySettings.AudibleWarningChannel?.Channel,
                    MySettings.SelectedAudibleCondition.ToTriggerCondition(),
                    MySettings.AudibleWarningTriggerValue);
                    expressions.Add(audicond);
                }

                if (MySettings.VisualWarningChannel is not null)
                {
                    var visualcond = new TestCondition(MySettings.VisualWarningChannel?.Channel,
                    MySettings.SelectedVisualCondition.ToTriggerCondition(),
                     MySettings.VisualWarningTriggerValue);
                    expressions.Add(visualcond);
                }

                // The timeout test uses an equality comparison against TimeoutDuration, which is
                // 5.0 by default, on a channel built with an empty name and VBoxChannel.None.
                var timeoutCondition = new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.None),
                    TriggerCondition.Equal,
                    MySettings.TimeoutDuration);
                expressions.Add(timeoutCondition);

                return new OrCondition(expressions);
            }
        }

        protected override Condition ResetCondition
        {
            get
            {
                var tGazeCon = new TimeEventTypeCondition("tGazeKey");
                // A reset needs the tGaze event together with the trigger-timeout channel above 1,
                // a higher threshold than the 0 that StartCondition uses.
                var TriggerTimeoutCondition = new TestCondition(LongViewModel.TriggerTimeoutChannel, TriggerCondition.GreaterThan, 1);
                var resetCondition = new AndCondition(new Collection<IEvaluatesToBoolean>
                {
                    tGazeCon,
                    TriggerTimeoutCondition
                });
                return resetCondition;
            }
        }

        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                // Items are yielded lazily, so AudioVisualLineConditions runs when the sequence is
                // first enumerated, not when the property is read.
                var audioVisualLineConditions = AudioVisualLineConditions();

                foreach (var result in audioVisualLineConditions)
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// This test defines no pre-end, pre-start or validation conditions, and each of these four
        /// properties returns null.
        /// </summary>
        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;

        protected override Condition TestRegionSamplesValidationCondition => null;

    }
}
