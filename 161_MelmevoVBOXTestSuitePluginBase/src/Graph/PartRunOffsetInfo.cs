/*
 * Holds two read-only doubles, an offset and a starting X value. Both are set once through the
 * constructor and have no setters, so a value never changes after creation.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public struct PartRunOffsetInfo
    {
        private double offset;

        private double startXValue;

        public PartRunOffsetInfo(double offset, double startXValue)
        {
            this.offset = offset;
            this.startXValue = startXValue;
        }

        public double Offset
        {
            get { return this.offset; }
        }

        public double StartXValue
        {
            get { return this.startXValue; }
        }
    }
}
