using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// Adds the mark of a line of a run with its label (the ADAS general test's trigger).
        /// triggerIconSupportsDragging is the newer plug-ins' option of letting the user drag the
        /// mark's icon; marks here are not dragged, so it is taken and not kept.
        /// </summary>
        protected internal void AddXAxisEventMarks(PluginViewModelBase plugin, string eventmarkerid, TestRunResultBase testResult, TestRunLineResultBase lineResult, string label, bool triggerIconSupportsDragging)
        {
            AddXAxisEventMarks(plugin, eventmarkerid, testResult, lineResult, label);
        }
    }
}
