/*
 * Turns DecelSettings into the trigger conditions that start, end and reset a deceleration run on
 * the speed and distance channels. Each condition is built fresh on every read from the current
 * settings, so a change to a setting affects the next read with nothing to invalidate. Each
 * non-null condition is an OrCondition with a single TestCondition, and the setting values are
 * passed as stored, without unit conversion.
 */
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class DecelTestCondition : TestConditionBase<DecelSettings>
    {
        public DecelTestCondition(DecelSettings settings, SessionDataBase sessionData) : base(settings, sessionData)
        {
        }

        /// <summary>
        /// A speed end fires once speed is at or below EndSpeed and falling, while a distance end
        /// fires once distance is at or above EndDistance and rising. For example, with a start
        /// speed of 60 and an end speed of 10, a run starts as speed falls through 60 and ends as
        /// it falls to 10. Any other condition type gives null.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                if (this.MySettings.EndConditionType == TestConditionType.Speed)
                {
                    return new OrCondition(
                        new Collection<IEvaluatesToBoolean>
                         {
                             new TestCondition(
                                 new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                                 TriggerCondition.ValueLessThanOrEqualAndDecreasing, this.MySettings.EndSpeed)
                         });
                }
                else if (this.MySettings.EndConditionType == TestConditionType.Distance)
                {
                    return new OrCondition(
                        new Collection<IEvaluatesToBoolean>
                        {
                             new TestCondition(
                                 new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance),
                                 TriggerCondition.ValueGreaterThanOrEqualAndIncreasing, this.MySettings.EndDistance)
                        });
                }
                return null;
            }
        }
        /// <summary>
        /// This test defines no pre-end stage.
        /// </summary>
        protected override Condition PreEndCondition
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The pre-start and reset conditions are identical: speed equal to StartSpeed.
        /// </summary>
        protected override Condition PreStartCondition
        {
            get
            {
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>
                    {
                        new TestCondition(
                            new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                            TriggerCondition.Equal, this.MySettings.StartSpeed)
                    });
            }
        }

        protected override Condition ResetCondition
        {
            get
            {
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>
                    {
                        new TestCondition(
                            new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                            TriggerCondition.Equal, this.MySettings.StartSpeed)
                    });
            }
        }

        /// <summary>
        /// Unlike the pre-start condition's equality, this fires on the start speed being reached
        /// while speed is decreasing.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>
                    {
                        new TestCondition(
                            new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                            TriggerCondition.ValueLessThanOrEqualAndDecreasing, this.MySettings.StartSpeed)
                    });
            }
        }

        /// <summary>
        /// Neither sample-validation hook supplies a condition; both return null.
        /// </summary>
        protected override Melmevo.TestConditions.Condition TestRegionSamplesValidationCondition
        {
            get
            {
                return null;
            }
        }

        protected override Melmevo.TestConditions.Condition TestEndSampleValidationCondition
        {
            get
            {
                return null;
            }
        }
    }
}
