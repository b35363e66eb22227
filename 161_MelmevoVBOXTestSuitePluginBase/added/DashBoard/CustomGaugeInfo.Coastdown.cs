namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public partial class CustomGaugeInfo
    {
        /// <summary>True for a gauge that also shows the lowest and highest of its values over the runs.</summary>
        public bool HasAggregateMinMax { get; set; }
    }
}
