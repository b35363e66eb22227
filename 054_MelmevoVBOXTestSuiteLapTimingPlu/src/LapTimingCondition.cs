/*
 * Sets when a lap-timing run starts and ends. Both conditions are an OR over every gate's split
 * condition in the settings, so one gate crossing can satisfy either. The reset, pre-start,
 * pre-end and validation conditions are left null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    public class LapTimingCondition : TestConditionBase<LapTimingSettings>
    {
        public LapTimingCondition(LapTimingSettings settings, SessionDataBase session)
            : base(settings, session)
        {
        }

        protected override bool AllowRestartOnSampleSampleAsEnding => true;

        /// <summary>
        /// A new OrCondition is built from MySettings.Gates on each read, so gate edits apply the
        /// next time the base class reads it.
        /// </summary>
        protected override Condition StartCondition => new OrCondition(new Collection<IEvaluatesToBoolean>(MySettings.Gates.Select(g => (IEvaluatesToBoolean)g.SplitCondition).ToList()));

        protected override Condition EndCondition => new OrCondition(new Collection<IEvaluatesToBoolean>(MySettings.Gates.Select(g => (IEvaluatesToBoolean)g.SplitCondition).ToList()));

        /// <summary>
        /// These get-only auto-properties are never assigned, so each one returns null.
        /// </summary>
        protected override Condition ResetCondition { get; }

        protected override Condition PreEndCondition { get; }

        protected override Condition PreStartCondition { get; }

        protected override Condition TestRegionSamplesValidationCondition { get; }

        protected override Condition TestEndSampleValidationCondition { get; }
    }
}
