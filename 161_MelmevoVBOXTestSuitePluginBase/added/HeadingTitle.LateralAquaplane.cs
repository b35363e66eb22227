namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class HeadingTitle
    {
        /// <summary>A heading that is a fixed text, with no values to fill in.</summary>
        public HeadingTitle(string text)
            : this(text, null)
        {
        }
    }
}
