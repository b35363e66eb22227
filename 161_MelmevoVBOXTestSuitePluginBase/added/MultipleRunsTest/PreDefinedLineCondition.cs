using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// A line condition that a plug-in defines for its test (TestConditionBase's
    /// PreDefinedLineConditions), as opposed to the ones the user adds: a condition on a channel
    /// that marks a line in each run, with an optional caption.
    /// </summary>
    public partial class PreDefinedLineCondition
    {
        public PreDefinedLineCondition(string caption, IEvaluatesToBoolean lineCondition, bool hideFromLineResultsGrid = false)
        {
            Caption = caption;
            LineCondition = lineCondition;
            HideFromLineResultsGrid = hideFromLineResultsGrid;
            // The run finds its lines by the caption (their description): a test condition's own
            // description would be its channel's name.
            if (caption != null && lineCondition is TestCondition testCondition)
            {
                testCondition.SourceDescription = caption;
            }
        }

        public string Caption { get; }

        public IEvaluatesToBoolean LineCondition { get; }

        public bool HideFromLineResultsGrid { get; }
    }
}
