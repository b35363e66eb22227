namespace Melmevo.Charts
{
    /// <summary>
    /// Older name of the data quality values: NONE is data of no known order or rate.
    /// </summary>
    internal static class DataQualities
    {
        public const DataQuality NONE = DataQuality.Arbitrary;
    }
}
