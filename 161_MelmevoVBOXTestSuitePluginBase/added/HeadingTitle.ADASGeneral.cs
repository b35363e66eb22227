namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class HeadingTitle
    {
        public partial class TitleElemment
        {
            /// <summary>The value is of an integer channel (a count or a state): shown without decimals.</summary>
            public bool IsInteger { get; set; }
        }
    }
}
