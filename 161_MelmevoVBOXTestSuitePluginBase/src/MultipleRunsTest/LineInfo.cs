/*
 * Holds a line key and its caption, both fixed by the constructor and exposed only through
 * read-only properties.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class LineInfo
    {
        private string lineKey;
        private string lineCaption;

        public LineInfo(string linekey, string linecaption)
        {
            lineKey = linekey;
            lineCaption = linecaption;
        }

        public string LineKey
        {
            get { return lineKey; }
        }

        public string LineCaption
        {
            get { return lineCaption; }
        }

    }
}
