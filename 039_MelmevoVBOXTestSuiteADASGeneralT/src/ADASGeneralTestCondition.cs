/*
 * Turns ADASGeneralSettings into the condition objects that TestConditionBase evaluates for each
 * run. A run starts when the start trigger reaches its threshold in the chosen direction while
 * speed is at or above the minimum. It ends when the end trigger reaches its threshold, after the
 * configured delay. The pre-start and pre-end conditions use strict comparisons on the same
 * thresholds. Pass conditions become OR groups of out-of-band tests: most channels go into the
 * region validation, while distance and elapsed time go only into the end validation. Each getter
 * builds new objects from the current settings.
 */
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.DataSource;
using System.Collections.ObjectModel;
using Melmevo.FileRoutines;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// ADAS general test condition.
    /// </summary>
    /// <seealso cref="Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestConditionBase{Melmevo.VBOXTestSuite.ADASGeneralTest.ADASGeneralSettings}" />
    public class ADASGeneralTestCondition : TestConditionBase<ADASGeneralSettings>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADASGeneralTestCondition"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="session">The session.</param>
        public ADASGeneralTestCondition(ADASGeneralSettings settings, SessionDataBase session)
            : base(settings, session)
        {
        }


        /// <summary>
        /// Gets the end condition.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {

                // Without an end channel an empty OR is returned instead of null.
                if (this.MySettings.EndConditionTriggerChannel != null)
                {
                    // Increasing uses >=, otherwise <=. With the defaults (speed, decreasing, 0)
                    // this is Speed <= 0, held for EndConditionDelay before it is raised.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(this.MySettings.EndConditionTriggerChannel.Channel, MySettings.EndConditionIncreasingTriggerMode ? TriggerCondition.GreaterThanOrEqual : TriggerCondition.LessThanOrEqual, this.MySettings.endConditionTriggerValue, true) { DelayBeforeRaisingCondition = this.MySettings.EndConditionDelay } });
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>());
            }
        }

        /// <summary>
        /// Gets the pre end condition.
        /// </summary>
        protected override Condition PreEndCondition
        {
            get
            {
                if (this.MySettings.EndConditionTriggerChannel != null)
                {
                    // The strict form of the end test, with no delay: increasing uses >, otherwise
                    // <.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(this.MySettings.EndConditionTriggerChannel.Channel, MySettings.EndConditionIncreasingTriggerMode ? TriggerCondition.GreaterThan : TriggerCondition.LessThan, this.MySettings.endConditionTriggerValue, true) });
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the pre start condition.
        /// </summary>
        protected override Condition PreStartCondition
        {
            get
            {
                if (this.MySettings.StartConditionTriggerChannel != null)
                {
                    // The strict form of the start test. For an increasing threshold of 1,
                    // pre-start is value > 1 while start is value >= 1.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(this.MySettings.StartConditionTriggerChannel.Channel, this.MySettings.StartConditionIncreasingTriggerMode ? TriggerCondition.GreaterThan : TriggerCondition.LessThan, this.MySettings.startConditionTriggerValue, true) });
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether allow restart on sample sample as ending.
        /// </summary>
        protected override bool AllowRestartOnSampleSampleAsEnding =>true;

        /// <summary>
        /// Gets the reset condition.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                // No reset condition is used by this test.
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether check validation during end condition delay.
        /// </summary>
        protected override bool CheckValidationDuringEndConditionDelay =>false;

        /// <summary>
        /// Gets the start condition.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                if (this.MySettings.StartConditionTriggerChannel != null)
                {
                    // Both tests must hold: the trigger in its direction, and the standard Speed
                    // channel at or above MinimumSpeed. With MinimumSpeed 0, any speed of 0 or
                    // more satisfies the second test.
                    return new AndCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(this.MySettings.StartConditionTriggerChannel.Channel, this.MySettings.StartConditionIncreasingTriggerMode ? TriggerCondition.GreaterThanOrEqual : TriggerCondition.LessThanOrEqual, this.MySettings.startConditionTriggerValue, true), new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumSpeed, true) });
                }

                // Unlike PreStartCondition, a missing channel gives an empty OR rather than null.
                return new OrCondition(new Collection<IEvaluatesToBoolean>());
            }
        }

        /// <summary>
        /// Gets the test region samples validation condition.
        /// </summary>
        protected override Condition TestRegionSamplesValidationCondition
        {
            get
            {
                // With no pass conditions, null is returned.
                if (this.MySettings.ADASPassConditions != null && this.MySettings.ADASPassConditions.Count > 0)
                {
                    Collection<IEvaluatesToBoolean> collection = new Collection<IEvaluatesToBoolean>();
                    foreach (PassCondition passCondition in this.MySettings.ADASPassConditions)
                    {
                        if (passCondition.Channel != null)
                        {
                            // A pass condition whose thresholds are both 0 is skipped; low 0 with
                            // high 5 is kept.
                            if (passCondition.thresholdHigh != passCondition.thresholdLow || passCondition.thresholdLow != 0)
                            {
                                // Distance and elapsed time are left out here because
                                // TestEndSampleValidationCondition checks them.
                                if (passCondition.Channel.ChannelName != ChannelNames.Distance && passCondition.Channel.ChannelName != ChannelNames.ElapsedTime)
                                {
                                    // For the speed channel with a low threshold of 0, no lower
                                    // test is added. Low 0 with high 80 gives only Speed > 80.
                                    if (passCondition.Channel.Channel.StandardChannel != VBoxChannel.Speed || passCondition.thresholdLow != 0)
                                    {
                                        collection.Add(new TestCondition(passCondition.Channel.Channel, TriggerCondition.LessThan, passCondition.thresholdLow, true));
                                    }


                                    // Every pass condition that reaches this point gets an upper
                                    // test.
                                    collection.Add(new TestCondition(passCondition.Channel.Channel, TriggerCondition.GreaterThan, passCondition.thresholdHigh, true));
                                }

                            }
                        }
                    }

                    // The OR holds when any channel is outside its band. The band includes its
                    // thresholds, so a value equal to one passes. An empty collection is still
                    // returned when every condition is skipped.
                    return new OrCondition(collection);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets test end sample validation.
        /// </summary>
        protected override Condition TestEndSampleValidationCondition
        {
            get
            {
                if (this.MySettings.ADASPassConditions != null && this.MySettings.ADASPassConditions.Count > 0)
                {
                    Collection<IEvaluatesToBoolean> collection = new Collection<IEvaluatesToBoolean>();
                    foreach (PassCondition passCondition in this.MySettings.ADASPassConditions)
                    {
                        if (passCondition.Channel != null)
                        {
                            // Uses the same rule as the region condition: both thresholds 0 means
                            // the entry is skipped.
                            if (passCondition.ThresholdHigh != passCondition.ThresholdLow || passCondition.ThresholdLow != 0)
                            {
                                // The standard distance and elapsed-time channels are used in
                                // place of the pass condition's own channel object.
                                MelmevoChannel distanceChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance);
                                MelmevoChannel elapsedTimeChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel2.ElapsedTime);
                                if (passCondition.Channel.ChannelName == ChannelNames.Distance)
                                {
                                    // The distance pass condition is evaluated against the distance
                                    // covered by the run at its end, using the same thresholds.
                                    collection.Add(new TestCondition(distanceChannel, TriggerCondition.LessThan, passCondition.thresholdLow, true));
                                    collection.Add(new TestCondition(distanceChannel, TriggerCondition.GreaterThan, passCondition.thresholdHigh, true));
                                }
                                else if (passCondition.Channel.ChannelName == ChannelNames.ElapsedTime)
                                {
                                    // Elapsed time uses the same inclusive band as distance: below
                                    // low or above high fails.
                                    collection.Add(new TestCondition(elapsedTimeChannel, TriggerCondition.LessThan, passCondition.thresholdLow, true));
                                    collection.Add(new TestCondition(elapsedTimeChannel, TriggerCondition.GreaterThan, passCondition.thresholdHigh, true));
                                }
                            }
                        }
                    }

                    // Pass conditions on other channels add nothing here, so the collection can be
                    // empty.
                    return new OrCondition(collection);
                }

                // With no pass conditions, null is returned, matching
                // TestRegionSamplesValidationCondition.
                return null;
            }
        }
    }
}
