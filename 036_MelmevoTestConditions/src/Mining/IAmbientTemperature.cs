namespace Melmevo.TestConditions.Mining
{
    using Melmevo.DataSource;

    /// <summary>
    /// Interface for the ambient temperature used by TxPh tests.
    /// </summary>
    public interface IAmbientTemperature
    {
        /// <summary>
        /// Gets the day shift ambient temperature.
        /// </summary>
        double DayShiftAmbientTemperature { get;}

        /// <summary>
        /// Gets the day shift average temperature.
        /// </summary>
        double DayShiftAverageTemperature { get;}

        /// <summary>
        /// Gets the day shift maximum ambient temperature.
        /// </summary>
        double DayShiftMaximumAmbientTemperature { get;}

        /// <summary>
        /// Gets the night shift average temperature.
        /// </summary>
        double NightShiftAverageTemperature { get;}

        /// <summary>
        /// Gets the night shift ambient temperature.
        /// </summary>
        double NightShiftAmbientTemperature { get;}

        /// <summary>
        /// Gets the night shift maximum ambient temperature.
        /// </summary>
        double NightShiftMaximumAmbientTemperature { get;}

        /// <summary>
        /// Seconds of the UTC day, compared against times brought into a 0 to 86400 range.
        /// </summary>
        TimeSeconds StartOfDayShift { get; }

        /// <summary>
        /// May be earlier than StartOfDayShift, in which case the night shift lies inside one
        /// calendar day.
        /// </summary>
        TimeSeconds StartOfNightShift { get; }
    }
}
