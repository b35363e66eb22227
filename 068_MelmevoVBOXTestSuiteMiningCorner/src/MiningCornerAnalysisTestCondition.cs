namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.DataSource;

    /// <summary>
    /// The class for MiningCornerAnalysis trigger logic.
    /// </summary>
    /// <seealso cref="TestConditionBase{MiningCornerAnalysisSettings}" />
    internal class MiningCornerAnalysisTestCondition : TestConditionBase<MiningCornerAnalysisSettings>
    {
        public MiningCornerAnalysisTestCondition(MiningCornerAnalysisSettings miningCornerAnalysisSettings, SessionDataBase sessionDataBase) : base(miningCornerAnalysisSettings, sessionDataBase) { }

        /// <summary>
        /// No pre-end, pre-start or validation conditions are supplied, so start, end and reset
        /// rely only on the three conditions below.
        /// </summary>
        protected override Condition PreEndCondition => null;
        protected override Condition PreStartCondition => null;
        protected override Condition TestRegionSamplesValidationCondition => null;
        protected override Condition TestEndSampleValidationCondition => null;

        /// <summary>
        /// This condition will record a sample when it exits the current gate containing it
        /// </summary>
        protected override Condition StartCondition {
            get
            {
                Collection<IEvaluatesToBoolean> gateConditions = new Collection<IEvaluatesToBoolean>();

                // Each gate contributes its split condition, so leaving any configured gate starts
                // a test; with no gates the OrCondition has no members.
                foreach (TestCondition g in MySettings.Gates.Select(g => g.SplitCondition))
                {
                    gateConditions.Add(g);
                }

                return new OrCondition(gateConditions);
            }
        }

        /// <summary>
        /// This condition should produce a sample once we enter into a new gate and then leave it immediately
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                MiningCornerAnalysisSettings settings = MySettings;
                Collection<IEvaluatesToBoolean> gateConditions = new Collection<IEvaluatesToBoolean>();

                foreach (TestCondition g in MySettings.Gates.Select(g => g.SplitCondition))
                {
                    gateConditions.Add(g);
                }

                // This passes while the heading change is at or below the minimum, the inverse of
                // the reset's heading test, so a sample cannot meet both.
                TestCondition headingChange = new TestCondition(new MelmevoChannel("CornerAnalysisHeadingChange", 0, "degrees"), TriggerCondition.LessThanOrEqual, settings.MinimumChangeOfHeading, true);

                // The test ends only when a gate split and the small-heading test hold on the same
                // sample.
                return new AndCondition(new Collection<IEvaluatesToBoolean>
                {
                    new OrCondition(gateConditions), // Must have just left a gate
                    new OrCondition(new Collection<IEvaluatesToBoolean> { headingChange })
                });
            }
        }

        /// <summary>
        /// This should reset in the same place as our end condition, we basically want the second we turn round
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                MiningCornerAnalysisSettings settings = MySettings;
                Collection<IEvaluatesToBoolean> gateConditions = new Collection<IEvaluatesToBoolean>();

                foreach (TestCondition g in MySettings.Gates.Select(g => g.SplitCondition))
                {
                    gateConditions.Add(g);
                }

                // GreaterThan mirrors the end's LessThanOrEqualTo, so exiting a gate after a
                // heading change above the minimum resets instead of ending.
                TestCondition headingChange = new TestCondition(new MelmevoChannel("CornerAnalysisHeadingChange", 0, "degrees"), TriggerCondition.GreaterThan, settings.MinimumChangeOfHeading, true);

                // Any one branch resets: distance below ResetDistance, speed above ResetSpeed, or
                // a gate exit with a large heading change.
                return new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.LessThan, settings.ResetDistance, true),// Must travel within this distance to be under test start speed
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, settings.ResetSpeed, true),// Must exceed test start speed within the reset distance

                    // Reset condition as soon as we exit out of the gate
                    new AndCondition(new Collection<IEvaluatesToBoolean>
                    {
                        new OrCondition(gateConditions),
                        new OrCondition(new Collection<IEvaluatesToBoolean>{ headingChange })
                    })
                });
            }
        }
    }
}
