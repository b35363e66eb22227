/*
 * Sets up the shared R138 conditions for reverse runs. The rear offset is the start offset, the
 * front offset is the end offset, and DirectionOfMotion must be at least 2.
 */
namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138BackwardsCondition : R138ConditionBase
    {
        public R138BackwardsCondition(R138Settings settings, R138SessionData sessionData)
            : base(settings, sessionData)
        {
            VehicleStartOffset = sessionData.RearOffset;
            VehicleEndOffset = sessionData.FrontOffset;
            VehicleDirection = Melmevo.TestConditions.TriggerCondition.GreaterThanOrEqual;
        }
    }
}
