using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class PreDefinedLineCondition
    {
        /// <summary>
        /// A line condition whose lines may wait for the user's acknowledgment (the R79 corrective
        /// steering test's alert lines say not): this base acknowledges no lines, so the flag is
        /// taken and not kept.
        /// </summary>
        public PreDefinedLineCondition(string caption, TestCondition lineCondition, bool manualAcknowledgment)
            : this(caption, lineCondition)
        {
        }
    }
}
