namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using System;
    using System.Collections.ObjectModel;
    using Melmevo.DataSource;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// Class EpaPbnTestCondition.
    /// Implements the <see cref="TestConditionBase{T, U}" />
    /// </summary>
    /// <seealso cref="TestConditionBase{T, U}" />
    public class EpaPbnTestCondition : TestConditionBase<EpaPbnTestSettings, EpaPbnTestSessionData>
    {
        /// <summary>
        /// The reset distance
        /// </summary>
        public const double ResetDistance = 40;

        /// <summary>
        /// Initializes a new instance of the <see cref="EpaPbnTestCondition"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="sessionData">The session data.</param>
        public EpaPbnTestCondition(EpaPbnTestSettings settings, SessionDataBase sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// Gets the distance from start condition to start of test.
        /// </summary>
        /// <value>
        /// The distance from start condition to start of test.
        /// </value>
        protected override double DistanceFromStartConditionToStartOfTest => this.MySettings.StartLineOffset - (this.MySessionData?.FrontOffset ?? 0);

        /// <summary>
        /// Gets the start condition to be used to enter the test.
        /// </summary>
        /// <value>
        /// The start condition to be used to enter the test or null if not supported.
        /// </value>
        protected override Condition StartCondition
        {
            // With no start source configured the test has no start condition at all, so no run
            // can be entered.
            get
            {
                if (this.MySettings.StartOn == null)
                {
                    return null;
                }

                Condition condition = null;

                // lets decide what is the first condition
                if (this.MySettings.StartOn.IsChannel())
                {
                    // A non-time channel starts the run when it crosses StartOnValue in either
                    // direction, so the direction of travel past the trigger does not matter.
                    if (this.MySettings.StartOn.Channel.StandardChannel != VBoxChannel.Time)
                    {
                        condition = new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {
                                new TestCondition(this.MySettings.StartOn.Channel.Channel, TriggerCondition.ValueGreaterThanAndIncreasing, this.MySettings.StartOnValue, true),
                                new TestCondition(this.MySettings.StartOn.Channel.Channel, TriggerCondition.ValueLessThanAndDecreasing, this.MySettings.StartOnValue, true)
                        });
                    }
                    else
                    {
                        // When the start channel is Seconds, StartOnValue is not used: the run
                        // starts on any change of the time channel or when ChannelA equals 0.
                        condition = new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {
                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), TriggerCondition.ValueIncreasing, true),
                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.ChannelA), TriggerCondition.Equal, 0, true)
                        });
                    }
                }
                else if (this.MySettings.StartOn.Gate != null)
                {
                    // A gate start always includes the first gate's split condition; a second
                    // gate, when set and not empty, is OR-ed in so either gate can start the run.
                    Collection<IEvaluatesToBoolean> triggerConditions = new Collection<IEvaluatesToBoolean>()
                    {
                                this.MySettings.StartOn.Gate.SplitCondition
                    };

                    if (this.MySettings.StartOn2 != null && !this.MySettings.StartOn2.IsEmpty)
                    {
                        triggerConditions.Add(this.MySettings.StartOn2.SplitCondition);
                    }

                    condition = new OrCondition(triggerConditions);
                }

                // If StartOn is neither a channel nor a gate, condition stays null and the
                // property returns null rather than a speed check on its own.
                if (condition != null)
                {
                    // Every start source is AND-ed with speed at or above 2, so a trigger while
                    // the vehicle is stationary or creeping does not start a run.
                    return new AndCondition(new Collection<IEvaluatesToBoolean>()
                        {
                                // This test condition is to ensure that no fake hits are recorded
                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, 2, true),
                                condition
                        });
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the end condition.
        /// </summary>
        /// <value>
        /// The end condition or null if not supported.
        /// </value>
        protected override Condition EndCondition
        {
            get
            {
                // Without an RPM channel there is no end condition, so a run can only be stopped
                // by the reset condition.
                if (this.MySettings.RpmChannel == null || this.MySettings.RpmChannel.IsEmpty)
                {
                    return null;
                }

                // The run ends when RPM crosses the floored exit value in either direction, e.g.
                // an ExitRpm of 3499.7 gives a threshold of 3499. With no session data the
                // threshold is -1.
                return new OrCondition(new Collection<IEvaluatesToBoolean>()
                {
                    new TestCondition(this.MySettings.RpmChannel.Channel, TriggerCondition.ValueGreaterThanAndIncreasing, Math.Floor(this.MySessionData?.ExitRpm ?? -1), true),
                    new TestCondition(this.MySettings.RpmChannel.Channel, TriggerCondition.ValueLessThanAndDecreasing, Math.Floor(this.MySessionData?.ExitRpm ?? -1), true)
                });
            }
        }

        /// <summary>
        /// Gets the reset condition.
        /// </summary>
        /// <value>
        /// The reset condition or null if not supported.
        /// </value>
        protected override Condition ResetCondition
        {
            get
            {
                // The run resets once the Distance channel crosses ResetDistance (40) in either
                // direction, so each run spans at most 40 distance units after the start.
                return new OrCondition(new Collection<IEvaluatesToBoolean>()
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueGreaterThanAndIncreasing, ResetDistance, true),
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueLessThanAndDecreasing, ResetDistance, true)
                });
            }
        }

        /// <summary>
        /// Gets the pre end condition.
        /// </summary>
        /// <value>
        /// The pre end condition or null if not supported.
        /// </value>
        protected override Condition PreEndCondition => null;

        /// <summary>
        /// Gets the pre start condition.
        /// </summary>
        /// <value>
        /// The pre start condition or null if not supported.
        /// </value>
        protected override Condition PreStartCondition => null;

        /// <summary>
        /// Gets the test region samples validation condition.
        /// </summary>
        /// <value>
        /// The test region samples validation condition.
        /// </value>
        protected override Condition TestRegionSamplesValidationCondition => null;

        /// <summary>
        /// Gets the test end sample validation condition.
        /// </summary>
        /// <value>
        /// The test end sample validation condition.
        /// </value>
        protected override Condition TestEndSampleValidationCondition => null;
    }
}
