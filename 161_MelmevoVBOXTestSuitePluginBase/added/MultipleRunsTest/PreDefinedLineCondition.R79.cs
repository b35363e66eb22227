using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class PreDefinedLineCondition
    {
        /// <summary>
        /// A line condition whose lines may wait for the user's acknowledgment (the R79 corrective
        /// steering test's alert lines say not): this base acknowledges no lines, so the flag is
        /// taken and not kept. It comes before the grid flag, which stays optional, so that the
        /// calls without it keep the form above.
        /// </summary>
        public PreDefinedLineCondition(string caption, IEvaluatesToBoolean lineCondition, bool manualAcknowledgment, bool hideFromLineResultsGrid = false)
            : this(caption, lineCondition, hideFromLineResultsGrid)
        {
        }
    }
}
