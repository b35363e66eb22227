namespace Melmevo.TestConditions
{
    public partial struct LineResult
    {
        /// <summary>
        /// Whether the line lies in a region extrapolated beyond the logged data (its speed is then
        /// taken as it is, even below the standstill threshold). The test setups here make lines
        /// from logged samples only.
        /// </summary>
        public bool LineResultFromExtrapolatedRegion { get; internal set; }
    }
}
