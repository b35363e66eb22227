/*
 * Builds the trigger conditions that mark where an acceleration run starts, ends, pre-starts and
 * resets, creating new objects from MySettings on every property read. StartChannelOrGate sets the
 * start side: a channel gives value tests, a gate gives that gate's split condition, and null
 * gives no start. EndConditionType sets the end side, and a gate end also gets a speed pre-end
 * stage. PreStartCondition and ResetCondition exist only for channel starts, and with OneFtRollOut
 * set they both switch to waiting for speed to fall below zero.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    public class AccelTestCondition : TestConditionBase<AccelSettings>
    {
        #region Constructor

        public AccelTestCondition(AccelSettings settings, SessionDataBase session)
            : base(settings, session)
        {
        }

        #endregion Constructor

        #region Condition Properties

        /// <summary>
        /// Each end type becomes a single test wrapped in an OrCondition: speed and distance ends
        /// fire when the standard channel crosses EndSpeed or EndDistance, a gate end fires on a
        /// split, and any other EndConditionType returns null.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                switch (MySettings.EndConditionType)
                {
                    case TestConditionType.Speed:
                        {
                            return new OrCondition(new Collection<IEvaluatesToBoolean>
                            {
                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, MySettings.EndSpeed, true)
                            });
                        }
                    case TestConditionType.Distance:
                        {
                            return new OrCondition(new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueCrossed, MySettings.EndDistance, true)
                            });
                        }
                    case TestConditionType.Gate:
                        {
                            return new OrCondition(new Collection<IEvaluatesToBoolean>
                            {
                                new TestCondition(SplitType.Split, true)
                            });
                        }
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Only a gate end has a pre-end stage, the standard speed channel crossing EndSpeed; every
        /// other end type returns null.
        /// </summary>
        protected override Condition PreEndCondition
        {
            get
            {
                if (MySettings.EndConditionType == TestConditionType.Gate)
                {
                    return new OrCondition(new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, MySettings.EndSpeed, true)
                            });
                }
                return null;
            }
        }

        protected override Condition PreStartCondition
        {
            get
            {
                // A null StartChannelOrGate and a gate start both return null here, so a gate
                // start has no pre-start stage.
                if (!(MySettings.StartChannelOrGate?.IsChannel() ?? false))
                {
                    return null;
                }

                if (!MySettings.OneFtRollOut)
                {
                    // The trigger direction follows the sign of StartValueInBaseUnit as
                    // Core.Maths.Compare judges it against zero: a start value of 10 waits for the
                    // chosen channel to be above 10 and rising, while -5 waits for it to be below
                    // -5 and falling; any value that Compare does not report as less than zero
                    // takes the rising branch.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(MySettings.StartChannelOrGate.Channel.Channel, Core.Maths.Compare(MySettings.StartValueInBaseUnit, 0, 1e-11)
                != ValueIs.LessThan ? TriggerCondition.ValueGreaterThanAndIncreasing : TriggerCondition.ValueLessThanAndDecreasing, MySettings.StartValueInBaseUnit, true)
                });
                }

                // With rollout on, this stage ignores the chosen channel and waits for standard
                // speed to be below 0 and falling.
                return new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueLessThanAndDecreasing, 0, true)
                });
            }
        }

        /// <summary>
        /// Only channel starts get a reset, and a gate or null start falls through to null; the
        /// checks run in order, so rollout takes priority over the channel type.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                if (MySettings.StartChannelOrGate?.IsChannel() ?? false)
                {
                    if (MySettings.OneFtRollOut)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueLessThanAndDecreasing, 0, true),
                        });
                    }

                    // A speed start with a negative value resets when the chosen channel is below
                    // 0 and falling; with a start value of -5, for example, the reset fires once
                    // that channel drops through zero.
                    if (MySettings.StartChannelOrGate.Channel.StandardChannel == VBoxChannel.Speed
                        && Core.Maths.Compare(MySettings.StartValueInBaseUnit, 0, 1e-11) == ValueIs.LessThan)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(MySettings.StartChannelOrGate.Channel.Channel, TriggerCondition.ValueLessThanAndDecreasing, 0, true),
                        });
                    }

                    // A speed start at zero or above resets on the same rising test that
                    // PreStartCondition uses, at StartValueInBaseUnit.
                    if (MySettings.StartChannelOrGate.Channel.StandardChannel == VBoxChannel.Speed
                        && Core.Maths.Compare(MySettings.StartValueInBaseUnit, 0, 1e-11) != ValueIs.LessThan)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(MySettings.StartChannelOrGate.Channel.Channel, TriggerCondition.ValueGreaterThanAndIncreasing, MySettings.StartValueInBaseUnit, true),
                        });
                    }

                    // Any channel other than speed resets on a split and not on a channel value.
                    if (MySettings.StartChannelOrGate.Channel.StandardChannel != VBoxChannel.Speed)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(SplitType.Split, true),
                        });
                    }
                }

                return null;
            }
        }

        protected override Condition StartCondition
        {
            get
            {
                if (MySettings.StartChannelOrGate == null)
                {
                    return null;
                }

                if (MySettings.StartChannelOrGate.IsChannel())
                {
                    if (MySettings.OneFtRollOut)
                    {
                        // Rollout needs both tests together: standard distance crossing the
                        // reciprocal of DistanceConstants.MetresToFeet, and standard speed
                        // crossing 0.
                        return new AndCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueCrossed, 1 / DistanceConstants.MetresToFeet, true),
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, 0, true)
                        });
                    }

                    // A speed start triggers on the standard speed channel, not on the chosen
                    // channel object, when it crosses StartValueInBaseUnit.
                    if (MySettings.StartChannelOrGate.Channel.StandardChannel == VBoxChannel.Speed)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, MySettings.StartValueInBaseUnit, true),
                        });
                    }

                    // For CanDpv the start ignores StartValueInBaseUnit and fires on any of three
                    // tests: CanDpv rising, CanDpv falling, or CanDpi equal to 0.
                    if (MySettings.StartChannelOrGate.Channel.StandardChannel2 == VBoxChannel2.CanDpv)
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.CanDpv), TriggerCondition.ValueIncreasing, true), new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.CanDpv), TriggerCondition.ValueDecreasing, true),
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.CanDpi), TriggerCondition.Equal, 0, true)
                        });
                    }

                    // Any other channel starts when the chosen channel crosses
                    // StartValueInBaseUnit.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>
                    {
                        new TestCondition(MySettings.StartChannelOrGate?.Channel.Channel, TriggerCondition.ValueCrossed, MySettings.StartValueInBaseUnit, true),
                    });
                }
                else
                {
                    // A gate start is used only when the gate is set, Gates exists, and Gates
                    // holds a gate with the same Key; otherwise the start is null, so a gate that
                    // is missing from Gates leaves the run with no start.
                    if (!(MySettings.StartChannelOrGate.Gate is null) && !(MySettings.Gates is null) && MySettings.Gates.Any(c => c.Key == MySettings.StartChannelOrGate.Gate.Key))
                    {
                        return new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {
                            MySettings.StartChannelOrGate.Gate.SplitCondition
                        });
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Neither validation stage applies to this test, and both return null.
        /// </summary>
        protected override Condition TestEndSampleValidationCondition => null;

        protected override Condition TestRegionSamplesValidationCondition => null;

        #endregion Condition Properties
    }
}
