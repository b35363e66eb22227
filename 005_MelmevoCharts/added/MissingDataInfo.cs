namespace Melmevo.Charts
{
    /// <summary>
    /// Where a subsample window has gaps (NaN samples): whether it starts or ends in a gap, and
    /// the first and last good values around them, so a line can be drawn up to the gap edges.
    /// </summary>
    internal class MissingDataInfo
    {
        public bool IsLeadingDataMissing { get; set; }

        /// <summary>True until the window's last sample is found to be good.</summary>
        public bool IsTrailingDataMissing { get; set; } = true;

        public double FirstGoodValue { get; set; } = double.NaN;

        public double LastGoodValue { get; set; } = double.NaN;

        /// <summary>The window starts in a gap and has a good value after it.</summary>
        public bool IsFirstGoodValueValid => IsLeadingDataMissing && !double.IsNaN(FirstGoodValue);

        /// <summary>The window ends in a gap and has a good value before it.</summary>
        public bool IsLastGoodValueValid => IsTrailingDataMissing && !double.IsNaN(LastGoodValue);
    }
}
