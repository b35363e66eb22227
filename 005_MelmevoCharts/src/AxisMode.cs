namespace Melmevo.Charts
{
    /// <summary>
    /// Specifies the values that are displayed on an axis.
    /// </summary>
    public enum AxisMode
    {
        /// <summary>
        /// An axis displays values as number.
        /// </summary>
        Decimal,
        /// <summary>
        /// An axis displays hours, days, minutes and seconds.
        /// </summary>
        Time,
        /// <summary>
        /// A number axis (the same as Decimal).
        /// </summary>
        Normal = Decimal,
        /// <summary>
        /// The axis kinds the graph area picks for its series.
        /// </summary>
        Linear = 2,
        Numeric,
        LowQualityNumeric,
        TimeDateAxis,
        DoubleAxis,
        Channel,
    }
}
