namespace Melmevo.Charts
{
    /// <summary>
    /// Provides X and Y values.
    /// </summary>
    public interface IDataPoint
    {
        /// <summary>
        /// X value.
        /// </summary>
        double X { get; }

        /// <summary>
        /// Y value.
        /// </summary>
        double Y { get; }

        /// <summary>
        /// <para>Denotes if a data point is valid.</para>
        /// <para>Used for filtering invalid channel data, which can contain nans or duplicated indexes.</para>
        /// </summary>
        bool IsValid { get; }
    }
}
