/*
 * Defines the approach segment checked before the measured run. It starts at the StartOfTest gate
 * and ends at the StartOfBath gate, where LongAquaplaneCondition starts. A missing gate makes the
 * matching property null. Region samples are checked with the inherited setup validation
 * condition, and the condition is marked as supplementary.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    public class LongAquaplanePreValidationCondition : TestConditionBase<LongAquaplaneSettings, LongAquaplaneSessionData>
    {
        public LongAquaplanePreValidationCondition(
            LongAquaplaneSettings settings,
            LongAquaplaneSessionData sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// The StartOfTest gate is used both to start this segment and to reset it.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                GateSettings gate = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfTest");
                if (gate == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gate.SplitCondition });
            }
        }

        /// <summary>
        /// Ends at the same gate that starts the main test condition, so the two segments meet
        /// without a gap.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                GateSettings gate = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfBath");
                if (gate == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gate.SplitCondition });
            }
        }

        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        protected override Condition ResetCondition
        {
            get
            {
                GateSettings gate = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfTest");
                if (gate == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gate.SplitCondition });
            }
        }

        /// <summary>
        /// This is the only validation this class applies: it checks samples across the whole
        /// approach region. No end-sample check is made.
        /// </summary>
        protected override Condition TestRegionSamplesValidationCondition => PreEntryTestRegionValidationConditionForSetup;

        protected override Condition TestEndSampleValidationCondition => null;

        protected override bool SupplementaryTestCondition => true;

    }
}
