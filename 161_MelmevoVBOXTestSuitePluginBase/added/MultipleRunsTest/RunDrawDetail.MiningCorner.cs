using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class RunDrawDetail
    {
        /// <summary>A run drawn in its colour with a line 2 pixels thick, north up, on an image of the given size in the given group.</summary>
        public RunDrawDetail(Color? color, int runImageWidth, int runImageHeight, string groupingKey)
            : this(color, 2, true, runImageWidth, runImageHeight, groupingKey)
        {
        }
    }
}
