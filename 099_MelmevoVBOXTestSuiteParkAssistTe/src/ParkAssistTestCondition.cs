/*
 * Builds the start and end triggers that mark one Park Assist run, from the StartOn and EndOn
 * settings. Each trigger is wrapped in an OrCondition, so the run starts or ends as soon as any
 * member test holds. Each property checks the settings in a fixed order and returns at the first
 * match: a gate comes first, then special channels, then a generic crossing test on the chosen
 * channel. The pre-start, pre-end, reset and validation conditions all return null.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    public class ParkAssistTestCondition : TestConditionBase<ParkAssistSettiings>
    {
        public ParkAssistTestCondition(ParkAssistSettiings settings, SessionDataBase session)
            : base(settings, session)
        {
        }

        /// <summary>
        /// Returns null when StartOn is not set. When StartOn has both a gate and a channel, the
        /// gate wins because it is checked first.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                if (MySettings.StartOn != null)
                {
                    // Start Gate is specified
                    if (MySettings.StartOn?.Gate != null)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                                                   {
                                                       (IEvaluatesToBoolean)MySettings.StartOn.Gate.SplitCondition
                                                   });
                    }

                    // For the brake trigger, the OR holds either a rising brake test or a
                    // LiveTime-below-zero test, so either one starts the run.
                    if (MySettings.StartOn?.Channel?.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                                                   {
                                                       new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), TriggerCondition.ValueGreaterThanAndIncreasing, true),
                                                        new TestCondition(new MelmevoChannel("LiveTime", 0, "s"), TriggerCondition.LessThan, 0, true)
                                                   });
                    }

                    // Speed uses GreaterThan rather than ValueCrossed. For example, with
                    // startOnVal 5, the run starts on any record whose speed is above 5, not only
                    // on the record where speed crosses 5.
                    if (MySettings.StartOn?.Channel?.StandardChannel == VBoxChannel.Speed)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                                                   {
                                                       new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, MySettings.startOnVal, true)
                                                   });
                    }

                    // This is the fallback for any other channel: the run starts when the selected
                    // channel crosses startOnVal.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>
                    {{ new TestCondition(MySettings.StartOn?.Channel?.Channel, TriggerCondition.ValueCrossed, MySettings.startOnVal, true) }});
                }

                return null;
            }
        }

        /// <summary>
        /// Mirrors StartCondition, with one difference: the end check looks for EndOnStationary in
        /// place of a speed check. Everything here sits inside the EndOn null test, so
        /// EndOnStationary has no effect while EndOn is null.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                if (MySettings.EndOn != null)
                {
                    // End Gate is specified
                    if (MySettings.EndOn?.Gate != null)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                                                   {
                                                       (IEvaluatesToBoolean)MySettings.EndOn.Gate.SplitCondition
                                                   });
                    }

                    // The brake trigger is checked before the stationary option. A brake-trigger
                    // EndOn channel therefore overrides EndOnStationary.
                    if (MySettings.EndOn?.Channel?.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                                                   {
                                                       new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), TriggerCondition.ValueGreaterThanAndIncreasing, true),
                                                        new TestCondition(new MelmevoChannel("LiveTime", 0, "s"), TriggerCondition.LessThan, 0, true)
                                                   });
                    }

                    // TimeSinceStationary is the per-record channel that ParkAssistTestService
                    // writes, and it is 0 while the vehicle is moving. Clamping the threshold to
                    // at least 0.0001 means an EndOnVal of 0 or below still needs the vehicle to
                    // be stationary. For example, EndOnVal 0 gives a threshold of 0.0001, so a
                    // record with TimeSinceStationary 0 never ends the run.
                    if (MySettings.EndOnStationary)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                                                   {
                                                       new TestCondition(
                                                                         new MelmevoChannel("TimeSinceStationary", 0, "s"),
                                                                         TriggerCondition.GreaterThanOrEqual,
                                                                         Math.Max(MySettings.EndOnVal, 0.0001),
                                                                         true)
                                                   });
                    }

                    // When EndOnStationary is false and there is no gate or brake channel, the run
                    // ends when the selected channel crosses EndOnVal.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>
                    {{ new TestCondition(MySettings.EndOn?.Channel?.Channel, TriggerCondition.ValueCrossed, MySettings.EndOnVal, true) }});
                }

                return null;
            }
        }

        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        protected override Condition ResetCondition => null;

        protected override Condition TestRegionSamplesValidationCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;
    }
}
