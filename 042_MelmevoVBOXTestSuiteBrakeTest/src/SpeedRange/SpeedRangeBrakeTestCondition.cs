/*
 * Supplies the start, pre-start and reset conditions for the speed range brake test, each built
 * fresh on every read. Each condition compares the live speed channel with the configured start
 * speed. Pre-start and reset both hold while speed is above the start speed, and start holds once
 * speed falls to or below it. A run can therefore begin only after the vehicle has been above the
 * start speed, and going back above it resets the test.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Maths;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    public class SpeedRangeBrakeTestCondition : BrakeTestConditionBase<SpeedRangeBrakeTestSettings, SpeedRangeBrakeTestSessionData>
    {
        public SpeedRangeBrakeTestCondition(SpeedRangeBrakeTestSettings settings, SpeedRangeBrakeTestSessionData sessiondata) : base(settings, sessiondata)
        { 
        }

        protected override Condition PreStartCondition
        {
            get
            {
                // The OrCondition holds a single test, so this is simply speed greater than
                // StartSpeed.
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, MySettings.StartSpeed, true)
                    }
                    );
            }
        }

        protected override Condition StartCondition
        {
            get
            {
                // The boundary is inclusive: with StartSpeed 100, a reading of exactly 100 meets
                // the start condition but not the pre-start condition.
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.LessThanOrEqual, MySettings.StartSpeed, true)
                    }
                    );
            }
        }
        protected override Condition ResetCondition
        {
            get
            {
                // This uses the same comparison as PreStartCondition, so any speed that resets the
                // test also re-arms it.
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, MySettings.StartSpeed, true)
                    }
                    );
            }
        }
    }
}
