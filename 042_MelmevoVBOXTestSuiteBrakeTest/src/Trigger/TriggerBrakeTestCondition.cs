/*
 * Builds the conditions that start and reset a trigger brake test run from
 * TriggerBrakeTestSettings. Each getter builds a fresh condition tree on every read: an AND of a
 * minimum-speed check and, when StartOn is set, an OR of start-signal checks. There is no
 * pre-start condition, and the reset condition can be switched off entirely. The start speed for
 * corrected distance is either left to automatic handling or taken from the user setting.
 */
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    public class TriggerBrakeTestCondition : BrakeTestConditionBase<TriggerBrakeTestSettings, TriggerBrakeTestSessionData>
    {
        #region Constructors and Destructors

        public TriggerBrakeTestCondition(TriggerBrakeTestSettings settings, TriggerBrakeTestSessionData sessionData) : base(settings, sessionData)
        {
        }

        /// <inheritdoc/>
        protected override Condition PreStartCondition => null;

        /// <inheritdoc/>
        protected override Condition StartCondition
        {
            get
            {
                // Speed must be at or above MinimumTriggerSpeed for a run to start, whatever
                // StartOn says.
                var orCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumTriggerSpeed, true)
                });

                var andCondition = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                {
                    orCondition
                });

                if (MySettings.StartOn != null)
                {
                    OrCondition startCondition;
                    // With the brake trigger channel, a start needs either that trigger to be true
                    // or Shx1DigitalInputState to be false.
                    if (MySettings.StartOn.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        startCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), TriggerCondition.True, true),
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Shx1DigitalInputState), TriggerCondition.False, 0, true)
                        });
                    }
                    else
                    {
                        // For any other channel, this pair of checks is true whenever the channel
                        // value differs from startOnMinVal in either direction.
                        startCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        {
                        new TestCondition(MySettings.StartOn.Channel, TriggerCondition.GreaterThan, this.MySettings.startOnMinVal, true),
                        new TestCondition(MySettings.StartOn.Channel, TriggerCondition.LessThan, this.MySettings.startOnMinVal, true)
                        });
                    }

                    andCondition.TestConditions.Add(startCondition);
                }

                return andCondition;
            }
        }

        /// <inheritdoc/>
        protected override Condition ResetCondition
        {
            get
            {
                // Returning null disables reset; otherwise the tree mirrors the shape of the start
                // condition.
                if (MySettings.ResetConditionsDisabled)
                {
                    return null;
                }
                {
                    var orCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, this.MySettings.MinimumTriggerSpeed, true)
                    });

                    var andCondition = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                    {
                        orCondition
                    });

                    if (MySettings.StartOn != null)
                    {
                        OrCondition startCondition;
                        if (MySettings.StartOn.StandardChannel == VBoxChannel.BrakeTrigger)
                        {
                            // For the brake trigger, reset checks only that Shx1DigitalInputState
                            // is false, not the trigger channel itself.
                            startCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                            {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Shx1DigitalInputState), TriggerCondition.False, 0, true)
                            });
                        }
                        else
                        {
                            // For other channels, reset needs the value to be above startOnMinVal;
                            // falling below it does not count.
                            startCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                            {
                        new TestCondition(MySettings.StartOn.Channel, TriggerCondition.GreaterThan, this.MySettings.startOnMinVal, true),
                            });
                        }

                        andCondition.TestConditions.Add(startCondition);
                    }

                    return andCondition;
                }
            }
        }

        /// <summary>
        /// Null leaves the start speed to automatic correction; otherwise the user's
        /// CorrectedDistanceStartSpeed is passed on in user units.
        /// </summary>
        protected override double? UserDefinedStartSpeedForCorrectedDistanceInUserUnit => MySettings.AutoCorrectedDistance ? null : (double?)MySettings.CorrectedDistanceStartSpeed;

        #endregion
    }
}
