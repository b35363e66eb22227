/*
 * Builds the trigger conditions for a J2909 brake test run from the user's settings, each property
 * assembling a fresh tree of TestCondition leaves joined by AndCondition and OrCondition every
 * time it is read. IsBrakeTriggerChannel selects one of two modes throughout. In brake-trigger
 * mode, start and reset wait for the brake trigger or a falling digital input. Otherwise an
 * optional user-chosen start channel is tested against fixed thresholds, and a predefined line on
 * Dig02Status is offered. Start and reset both also require speed above MinimumTriggerSpeed, and
 * every setting is read through the inherited MySettings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.TestConditions;


namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    public class J2909BrakeTestCondition : BrakeTestConditionBase<J2909BrakeTestSettings, J2909BrakeTestSessionData>
    {

        /// <summary>
        /// Used only by UserDefinedStartSpeedForCorrectedDistanceInUserUnit to convert
        /// CorrectedDistanceStartSpeed; a single instance serves the whole condition object.
        /// </summary>
        SpeedUnitConverter speedCoverter = new SpeedUnitConverter();

        public J2909BrakeTestCondition(J2909BrakeTestSettings settings, J2909BrakeTestSessionData sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// In brake-trigger mode this returns null. Otherwise it returns an AndCondition that holds
        /// the below-20 start-channel test when a start channel is set, and holds nothing when it
        /// is not; how an empty conjunction evaluates is left to AndCondition.
        /// </summary>
        protected override Condition PreStartCondition
        {
            get 
            {
                if (!this.MySettings.IsBrakeTriggerChannel)
                {
                    Collection<IEvaluatesToBoolean> condition = new Collection<IEvaluatesToBoolean>();
                    if (this.MySettings.StartOnChannelToUse != null && !this.MySettings.StartOnChannelToUse.IsEmpty)
                    {
                        TestCondition customChannel = new TestCondition(this.MySettings.StartOnChannelToUse.Channel,
                                            TriggerCondition.LessThan,
                                            20.0,
                                            true);
                        condition.Add(customChannel);
                    }

                    return new AndCondition(condition);
                }

                return null;
            }
        }

        /// <summary>
        /// In brake-trigger mode this is built from the same tests as StartCondition. In
        /// custom-channel mode it tests the channel below 20 instead of rising past 60, so with
        /// speed above the minimum a reading of 10 satisfies reset but not start.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                Collection<IEvaluatesToBoolean> parameters = new Collection<IEvaluatesToBoolean>();
                parameters.Add(new TestCondition(
                    new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed),
                    TriggerCondition.GreaterThan,
                    this.MySettings.MinimumTriggerSpeed,
                    true));

                if (!this.MySettings.IsBrakeTriggerChannel)
                {
                    // User can define custom start trigger condition
                    if (this.MySettings.StartOnChannelToUse != null && !this.MySettings.StartOnChannelToUse.IsEmpty)
                    {
                        TestCondition customChannel = new TestCondition(this.MySettings.StartOnChannelToUse.Channel,
                                            TriggerCondition.LessThan,
                                            20.0,
                                            true);
                        parameters.Add(customChannel);
                    }
                }
                else
                {
                    // Either branch is enough: a true BrakeTrigger channel, or the Shx1 digital
                    // input state at or below 0 while decreasing; the outer AndCondition still
                    // adds the speed test.
                    OrCondition customChannel = new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {                            
                            // Normal Brake Pedal condition
                            new TestCondition(
                                new MelmevoChannel(string.Empty, 0.0, VBoxChannel.BrakeTrigger),
                                TriggerCondition.True,
                                true),
                            // External Dig TTL
                            new TestCondition(
                                new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Shx1DigitalInputState),
                                TriggerCondition.ValueLessThanOrEqualAndDecreasing,
                                0,
                                true),
                            });
                    parameters.Add(customChannel);
                }

                return new AndCondition(parameters);
            }
        }

        /// <summary>
        /// Requires speed above MinimumTriggerSpeed and, in custom-channel mode, the chosen start
        /// channel rising past 60; in that mode with no start channel set, speed alone decides.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                Collection<IEvaluatesToBoolean> parameters = new Collection<IEvaluatesToBoolean>();

                parameters.Add(new TestCondition(
                    new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed),
                    TriggerCondition.GreaterThan,
                    this.MySettings.MinimumTriggerSpeed,
                    true));

                if (!this.MySettings.IsBrakeTriggerChannel)
                {
                    // User can define custom start trigger condition
                    if (this.MySettings.StartOnChannelToUse != null && !this.MySettings.StartOnChannelToUse.IsEmpty)
                    {
                        // Between the below-20 test of the pre-start and reset conditions and this
                        // rising-past-60 test lies a band where none holds; a reading of 40, for
                        // example, satisfies none of them.
                        TestCondition customChannel = new TestCondition(this.MySettings.StartOnChannelToUse.Channel,
                                            TriggerCondition.ValueGreaterThanAndIncreasing,
                             60.0, true);
                        parameters.Add(customChannel);
                    }
                }
                else
                {
                    // Same two alternatives as in ResetCondition, so a change to one branch must
                    // be mirrored there to keep both modes consistent.
                    OrCondition customChannel = new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {                            
                            // Normal Brake Pedal condition
                            new TestCondition(
                                new MelmevoChannel(string.Empty, 0.0, VBoxChannel.BrakeTrigger),
                                TriggerCondition.True,
                                true),
                            // External Dig TTL
                            new TestCondition(
                                new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Shx1DigitalInputState),
                                TriggerCondition.ValueLessThanOrEqualAndDecreasing,
                                0,
                                true),
                            });
                    parameters.Add(customChannel);
                }

                return new AndCondition(parameters);
            }
        }

        /// <summary>
        /// Each configured RL, RR, FL and FR temperature channel contributes a below-80 and an
        /// above-120 test, and all of them are ORed. The whole condition is therefore true as soon
        /// as any configured channel reads outside 80 to 120: RL at 125 matches its GreaterThan
        /// test, while 100 on every channel matches nothing.
        /// </summary>
        protected override Condition TestRegionSamplesValidationCondition
        {
            get
            {
                Collection<IEvaluatesToBoolean> parameters = new Collection<IEvaluatesToBoolean>();

                // A channel whose setting is null or empty is skipped and adds no tests, so any
                // subset of the four may be configured.
                if (this.MySettings != null &&
                    this.MySettings.RLBrakeTempChannel != null &&
                    !this.MySettings.RLBrakeTempChannel.IsEmpty)
                {
                    parameters.Add(new TestCondition(this.MySettings.RLBrakeTempChannel.Channel,
                                        TriggerCondition.LessThan,
                                        80.0,
                                        true));

                    parameters.Add(new TestCondition(this.MySettings.RLBrakeTempChannel.Channel,
                                       TriggerCondition.GreaterThan,
                                       120.0,
                                       true));
                }

                if (this.MySettings != null &&
                    this.MySettings.RRBrakeTempChannel != null &&
                    !this.MySettings.RRBrakeTempChannel.IsEmpty)
                {
                    parameters.Add(new TestCondition(this.MySettings.RRBrakeTempChannel.Channel,
                                        TriggerCondition.LessThan,
                                        80.0,
                                        true));

                    parameters.Add(new TestCondition(this.MySettings.RRBrakeTempChannel.Channel,
                                       TriggerCondition.GreaterThan,
                                       120.0,
                                       true));
                }

                if (this.MySettings != null &&
                    this.MySettings.FLBrakeTempChannel != null &&
                    !this.MySettings.FLBrakeTempChannel.IsEmpty)
                {
                    parameters.Add(new TestCondition(this.MySettings.FLBrakeTempChannel.Channel,
                                       TriggerCondition.LessThan,
                                       80.0,
                                       true));

                    parameters.Add(new TestCondition(this.MySettings.FLBrakeTempChannel.Channel,
                                       TriggerCondition.GreaterThan,
                                       120.0,
                                       true));
                }

                if (this.MySettings != null &&
                    this.MySettings.FRBrakeTempChannel != null &&
                    !this.MySettings.FRBrakeTempChannel.IsEmpty)
                {
                    parameters.Add(new TestCondition(this.MySettings.FRBrakeTempChannel.Channel,
                                       TriggerCondition.LessThan,
                                       80.0,
                                       true));

                    parameters.Add(new TestCondition(this.MySettings.FRBrakeTempChannel.Channel,
                                       TriggerCondition.GreaterThan,
                                       120.0,
                                       true));
                }

                // With no temperature channel configured there is nothing to test, so null is
                // returned rather than an empty OrCondition.
                if (parameters.Count == 0)
                    return null;

                return new OrCondition(parameters);
            }
        }

        /// <summary>
        /// As an iterator, the body runs only when the sequence is enumerated, so
        /// IsBrakeTriggerChannel is read at that point. In brake-trigger mode the sequence is
        /// empty; otherwise it holds the single LineAtPointTwo condition on Dig02Status.
        /// </summary>
        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                if (!this.MySettings.IsBrakeTriggerChannel)
                {
                    yield return new PreDefinedLineCondition("LineAtPointTwo", new TestCondition(
                            new MelmevoChannel("Dig02Status", 0.0),
                            0.2,
                            false,
                            true), true);
                }
            }
        }

        protected override double? UserDefinedStartSpeedForCorrectedDistanceInUserUnit
        {
            get
            {
                // Convert receives only the value, with its other three arguments null. Its result
                // is cast to double before being returned, so this property never yields null even
                // though its type allows it.
                return (double)this.speedCoverter.Convert(this.MySettings.CorrectedDistanceStartSpeed,
                   null,
                   null,
                  null);
            }
        }
    }
}
