namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class HeadingTitle
    {
        public partial class TitleElemment
        {
            /// <summary>A unit text shown instead of the unit type's unit (empty: the value shows without a unit); null keeps the unit type's.</summary>
            public string FixedUnit { get; set; }
        }
    }
}
