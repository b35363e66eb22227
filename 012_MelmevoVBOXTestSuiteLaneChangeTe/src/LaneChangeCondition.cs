/*
 * Builds the run-detection conditions for the lane change test from its settings. Start and reset
 * both use the start gate's split condition, end uses the end gate's split condition, and the
 * other four conditions are always null. Each gate condition is wrapped in a one-element
 * OrCondition. A property returns null when its gate is missing or empty. A new condition object
 * is built on every property read.
 */
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    public class LaneChangeCondition : TestConditionBase<LineChangeTestSettings, LaneChangeSessionData>
    {
        public LaneChangeCondition(LineChangeTestSettings settings, SessionDataBase sessionData) : base(settings, sessionData)
        {
        }

        protected override Condition EndCondition
        {
            get
            {
                // Both checks are needed: a gate object can exist and still be empty, and either
                // case yields no end condition.
                if (MySettings.EndGate != null && !MySettings.EndGate.IsEmpty)
                {
                    // The single-element OrCondition holds only the gate's split condition and
                    // gives the override its Condition result type.
                    return new OrCondition(new Collection<IEvaluatesToBoolean>() { MySettings.EndGate.SplitCondition});
                }

                return null;
            }
        }

        protected override Condition PreEndCondition
        {
            get
            {
                return null;
            }
        }

        protected override Condition PreStartCondition
        {
            get
            {
                return null;
            }
        }

        protected override Condition ResetCondition
        {
            get
            {
                // Uses the same test and the same start-gate condition as StartCondition.
                if (MySettings.StartGate != null && !MySettings.StartGate.IsEmpty)
                {
                    return new OrCondition(new Collection<IEvaluatesToBoolean>() { MySettings.StartGate.SplitCondition });
                }

                return null;
            }
        }

        protected override Condition StartCondition
        {
            get
            {
                if (MySettings.StartGate != null && !MySettings.StartGate.IsEmpty)
                {
                    return new OrCondition(new Collection<IEvaluatesToBoolean>() { MySettings.StartGate.SplitCondition });
                }

                return null;
            }
        }

        protected override Condition TestEndSampleValidationCondition
        {
            get
            {
                return null;
            }
        }

        protected override Condition TestRegionSamplesValidationCondition
        {
            get
            {
                return null;
            }
        }
    }
}
