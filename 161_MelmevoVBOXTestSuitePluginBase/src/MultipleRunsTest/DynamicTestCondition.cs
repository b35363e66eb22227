/*
 * Packs a set of test conditions supplied at run time into a TestConditionBase, so a multiple-runs
 * test can be driven by conditions built in code. Conditions passed in are kept and returned
 * unchanged by the matching overrides, and the object is marked to live for the whole session.
 */
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class DynamicTestCondition : TestConditionBase
    {
        private Condition startCondition;
        private Condition endCondition;
        private Condition preStartCondition;
        private Condition preEndCondition;
        private Condition resetCondition;
        private Condition softResetCondition;
        private Condition lineCondition;
        private Condition testRegionValidationCondition;
        private Condition testEndValidationCondition;

        /// <summary>
        /// The nine parameters share one type, so swapping two arguments compiles silently. Note
        /// that the pre-start condition comes first, ahead of start, and each pre- condition
        /// precedes its partner.
        /// </summary>
        public DynamicTestCondition(Condition preStartCondition, Condition startCondition, Condition preEndCondition, Condition endCondition, Condition resetCondition, Condition softResetCondition, Condition lineCondition, Condition testRegionValidationCondition, Condition testEndValidationCondition)
            : base(null, null)
        {
            this.preStartCondition = preStartCondition;
            this.startCondition = startCondition;
            this.preEndCondition = preEndCondition;
            this.endCondition = endCondition;
            this.resetCondition = resetCondition;
            this.softResetCondition = softResetCondition;
            this.lineCondition = lineCondition;
            this.testRegionValidationCondition = testRegionValidationCondition;
            this.testEndValidationCondition = testEndValidationCondition;
            AutoRemoveMode = DynamicConditionLife.WholeSession;
        }

        /// <summary>
        /// The test-region validation condition serves both for setup and for sample validation. It
        /// is sealed, so subclasses cannot swap it, and the pre-entry variant is always null.
        /// </summary>
        public sealed override Condition TestRegionValidationConditionForSetup => testRegionValidationCondition;

        public sealed override Condition PreEntryTestRegionValidationConditionForSetup => null;

        protected internal override Condition StartCondition => startCondition;
        protected internal override Condition EndCondition => endCondition;
        protected internal override Condition PreEndCondition => preEndCondition;
        protected internal override Condition PreStartCondition => preStartCondition;
        protected internal override Condition ResetCondition => resetCondition;
        protected internal override Condition TestRegionSamplesValidationCondition => testRegionValidationCondition;
        protected internal override Condition TestEndSampleValidationCondition => testEndValidationCondition;
        internal DynamicConditionLife AutoRemoveMode { get; set; }
    }
}
