/*
 * Turns the friction settings into the trigger conditions that arm, start, end and reset a run.
 * All of them watch the speed channel except the end, which watches every wheel slip channel
 * listed by the view model. Each property builds a fresh condition from the current settings on
 * every read.
 */
using Melmevo.DataSource;
using System.Collections.ObjectModel;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    public class FrictionTestCondition : TestConditionBase<FrictionTestSettings, FrictionSessionData>
    {
        protected override Condition PreStartCondition
        {
            get
            {
                // With StartSpeed 40, arming needs speed at or above 40; with StartSpeed 0, arming
                // needs speed exactly 0, so the run must begin from standstill.
                if (MySettings.StartSpeed != 0) { return new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, MySettings.StartSpeed) }); }
                else { return new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.Equal, MySettings.StartSpeed) }); }
            }
        }

        protected override Condition PreEndCondition { get => null; }

        /// <summary>
        /// The test is strictly greater than StartSpeed, so with StartSpeed 0 the run starts once
        /// the vehicle moves.
        /// </summary>
        protected override Condition StartCondition => new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, MySettings.StartSpeed) });

        protected override Condition EndCondition
        {
            get
            {
                Collection<IEvaluatesToBoolean> conditions = new Collection<IEvaluatesToBoolean>();
                // The settings' parent must be a FrictionTestViewModel or the cast throws; each
                // slip channel it lists becomes one alternative of the OR.
                foreach (var item in ((FrictionTestViewModel)MySettings.Parent).IndividualWheelSlipAnglePercentageChannels)
                {
                    conditions.Add(new TestCondition(item, TriggerCondition.GreaterThanOrEqual, MySettings.EndSlipPercentage));
                }
                return new OrCondition(conditions);
            }
        }

        /// <summary>
        /// Resets when speed returns exactly to StartSpeed.
        /// </summary>
        protected override Condition ResetCondition => new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.Equal, MySettings.StartSpeed) });

        protected override Condition TestRegionSamplesValidationCondition { get => null; }

        protected override Condition TestEndSampleValidationCondition { get => null; }


        public FrictionTestCondition(FrictionTestSettings settings, FrictionSessionData sessionData)
            : base(settings, sessionData)
        {
        }
    }
}
