using System.Collections.ObjectModel;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
// using Melmevo.VBOXTestSuite.PluginBase.Settings.RangeItems; (a namespace of another generation: nothing in it is used)
using TestCondition = Melmevo.TestConditions.TestCondition;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    using System.Collections.Generic;
    using Melmevo.Core;

    /// <summary>
    /// This class defines all of the info that is required for the test to analyse the incoming data.
    /// It defines the start, end, pre-start, pre-end and reset conditions, as well as pre-defined line conditions
    /// </summary>
    public abstract class EuroNCAPConditionBase<T, S> : TestConditionBase<T, S>
        where T : EuroNCAPSettingsBase
        where S : EuroNCAPSessionData
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="EuroNCAPConditionBase{T, S}"/> class.
        /// </summary>
        /// <param name="settings">The Test Settings to use when building the Test Conditions.</param>
        /// <param name="session">The Session Data to use when building the Test Conditions.</param>
        public EuroNCAPConditionBase(T settings, S session)
            : base(settings, session)
        {
        }

        /// <summary>
        /// Gets the condition that defines the test end
        /// </summary>
        protected override TestConditions.Condition EndCondition
        {
            get
            {
                // The run ends as soon as any one of these three falls through zero: vehicle
                // speed, the speed difference to the target, or the range to the target. Each
                // check works on its own, so a run that stops short of the target still ends.
                return
                    new TestConditions.OrCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                    {
                        new TestCondition(new DataSource.MelmevoChannel(string.Empty, 0, DataSource.VBoxChannel.Speed), TestConditions.TriggerCondition.ValueLessThanOrEqualAndDecreasing, 0, true),
                        new TestCondition(new DataSource.MelmevoChannel("sv-tg1-SpeedDiff", 0, "kmh"), TestConditions.TriggerCondition.ValueLessThanOrEqualAndDecreasing, 0, true),
                        new TestCondition(new DataSource.MelmevoChannel("SourceTargetRange", 0, "m"), TestConditions.TriggerCondition.ValueLessThanOrEqualAndDecreasing, 0, true),
                    });
            }
        }

        /// <summary>
        /// Gets the pre-end condition
        /// If null then the pre-end is ignored.
        /// </summary>
        protected override TestConditions.Condition PreEndCondition
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the condition that defines the test pre-start
        /// </summary>
        protected override TestConditions.Condition PreStartCondition
        {
            get
            {
                // The time-to-collision channel can be logged under any of three unit spellings.
                // The Or-group below matches whichever spelling is present, so all three must stay
                // listed.
                const string timeToCollisionChannelName = "TimeToCollision";
                const string timeToCollisionChannelUnit1 = "Seconds";
                const string timeToCollisionChannelUnit2 = "seconds";
                const string timeToCollisionChannelUnit3 = "s";

                // Pre-start needs time to collision above StartT2C while speed rises through
                // MinimumStartSpeed. The run is armed before the start crossing is looked for.
                return
                    new TestConditions.AndCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                    {
                        new TestConditions.OrCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                        {
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit1), TestConditions.TriggerCondition.GreaterThan, this.MySettings.StartT2C, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit2), TestConditions.TriggerCondition.GreaterThan, this.MySettings.StartT2C, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit3), TestConditions.TriggerCondition.GreaterThan, this.MySettings.StartT2C, true)
                        }),
                        new TestCondition(new DataSource.MelmevoChannel(string.Empty, 0, DataSource.VBoxChannel.Speed), TestConditions.TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumStartSpeed, true),
                    });
            }
        }

        /// <summary>
        /// Gets the condition that defines the test reset
        /// If null then the reset is ignored.
        /// </summary>
        protected override TestConditions.Condition ResetCondition
        {
            get
            {
                // The unit spellings are listed in a different order from pre-start and start.
                // This has no effect, because they sit inside an Or-group.
                const string timeToCollisionChannelName = "TimeToCollision";
                const string timeToCollisionChannelUnit1 = "s";
                const string timeToCollisionChannelUnit2 = "Seconds";
                const string timeToCollisionChannelUnit3 = "seconds";

                // Reset uses the same thresholds and triggers as pre-start. A new approach from
                // beyond StartT2C that passes MinimumStartSpeed therefore re-arms the run.
                return
                    new TestConditions.AndCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                    {
                        new TestConditions.OrCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                        {
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit1), TestConditions.TriggerCondition.GreaterThan, this.MySettings.StartT2C, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit2), TestConditions.TriggerCondition.GreaterThan, this.MySettings.StartT2C, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit3), TestConditions.TriggerCondition.GreaterThan, this.MySettings.StartT2C, true)
                        }),
                        new TestCondition(new DataSource.MelmevoChannel(string.Empty, 0, DataSource.VBoxChannel.Speed), TestConditions.TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumStartSpeed, true),
                    });
            }
        }

        /// <summary>
        /// Gets the condition that defines the test start
        /// </summary>
        protected override TestConditions.Condition StartCondition
        {
            get
            {
                const string timeToCollisionChannelName = "TimeToCollision";
                const string timeToCollisionChannelUnit1 = "Seconds";
                const string timeToCollisionChannelUnit2 = "seconds";
                const string timeToCollisionChannelUnit3 = "s";

                // Start needs three things together: time to collision falling through StartT2C,
                // time to collision still above zero, and speed rising through MinimumStartSpeed.
                return
                    new TestConditions.AndCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                    {
                        new TestConditions.OrCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                        {
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit1), TestConditions.TriggerCondition.ValueLessThanOrEqualAndDecreasing, this.MySettings.StartT2C, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit2), TestConditions.TriggerCondition.ValueLessThanOrEqualAndDecreasing, this.MySettings.StartT2C, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit3), TestConditions.TriggerCondition.ValueLessThanOrEqualAndDecreasing, this.MySettings.StartT2C, true)
                        }),
                        new TestConditions.OrCondition(new Collection<TestConditions.IEvaluatesToBoolean>()
                        {
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit1), TestConditions.TriggerCondition.GreaterThan, 0, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit2), TestConditions.TriggerCondition.GreaterThan, 0, true),
                            new TestCondition(new DataSource.MelmevoChannel(timeToCollisionChannelName, 0, timeToCollisionChannelUnit3), TestConditions.TriggerCondition.GreaterThan, 0, true),
                        }),
                        new TestCondition(new DataSource.MelmevoChannel(string.Empty, 0, DataSource.VBoxChannel.Speed), TestConditions.TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumStartSpeed, true),
                    });
            }
        }

        /// <summary>
        /// Gets the test end sample validation condition.
        /// </summary>
        protected override TestConditions.Condition TestEndSampleValidationCondition
        {
            get
            {
                return null;
            }
        }
        
        /// <summary>
        /// Gets the TestRegionSamplesValidationCondition.
        /// </summary>
        protected override TestConditions.Condition TestRegionSamplesValidationCondition
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Overrides the base class so that we can add an Aeb condition
        /// </summary>
        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                // The forward-collision line is added only when an FCW channel is configured and
                // not empty. A null or empty channel adds no line.
                if (this.MySettings.FCWChannel != null && !this.MySettings.FCWChannel.IsEmpty)
                {
                    // This is a line on the ForwardCollisionChange channel at a threshold of 1.
                    yield return new PreDefinedLineCondition(null, new TestConditions.TestCondition(new DataSource.MelmevoChannel("ForwardCollisionChange", 0), 1, false, true), true);
                }

                // Both AEB lines share this filtered longitudinal acceleration channel, which is
                // logged in g.
                DataSource.MelmevoChannel aebChannel = new DataSource.MelmevoChannel("FilteredLngAccel", 0, "g");
                // The -1 g threshold is converted to the default acceleration unit, so the
                // comparison still holds when that unit is not g. For example, -1 g is about -9.81
                // m/s².
                TestConditions.TestCondition condition = new TestConditions.TestCondition(aebChannel, DataSource.AccelerationConstants.ConvertToDefaultAccelerationUnit(-1, DataSource.AccelerationUnit.G), false, true);
                condition.SourceDescription = "AebEnd";
                //Override the description created above when the test condition was added.
                yield return new PreDefinedLineCondition(null, condition, true);

                // The same local is reused for the second line, so a new condition must be built
                // before changing SourceDescription. Changing the one already yielded would rename
                // the AebEnd line.
                condition = new TestConditions.TestCondition(aebChannel, DataSource.AccelerationConstants.ConvertToDefaultAccelerationUnit(-0.3, DataSource.AccelerationUnit.G), false, true);
                // The AebStart line sits at -0.3 g, a milder deceleration than the -1 g AebEnd
                // line.
                condition.SourceDescription = "AebStart";
                //Override the description created above when the test condition was added.
                yield return new PreDefinedLineCondition(null, condition, true);

                // The match on the channel name ignores case, so "sourcetargetrange" also matches.
                // When no channel matches, no range line is added.
                var rangeItem = this.MySettings.AvailableCommonChannels.Find(c => string.Compare(c.ChannelName, "SourceTargetRange", true) == 0);
                //If the Range Channel is Present then add a Pre defined line.
                if (rangeItem != null)
                {
                    // This line fires where the range to the target reaches zero.
                    yield return new PreDefinedLineCondition(null, new TestConditions.TestCondition(rangeItem.Channel, 0, false, true), true);
                }
            }
        }
    }
}
