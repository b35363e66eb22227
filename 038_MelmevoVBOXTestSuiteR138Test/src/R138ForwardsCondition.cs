/*
 * Sets up the shared R138 conditions for forward runs. The front offset is the start offset, the
 * rear offset is the end offset, and DirectionOfMotion must be below 2.
 */
namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138ForwardsCondition : R138ConditionBase
    {
        public R138ForwardsCondition(R138Settings settings, R138SessionData sessionData)
            : base(settings, sessionData)
        {
            VehicleStartOffset = sessionData.FrontOffset;
            VehicleEndOffset = sessionData.RearOffset;
            VehicleDirection = Melmevo.TestConditions.TriggerCondition.LessThan;
        }
    }
}
