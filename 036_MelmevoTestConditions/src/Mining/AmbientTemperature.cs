using Melmevo.DataSource;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Mining based ambient temperature calculator.
    /// </summary>
    public class AmbientTemperature : IAmbientTemperature
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AmbientTemperature"/> class.
        /// </summary>
        /// <param name="startOfDayShiftSecondsSinceMidnight">The start of day shift seconds since midnight.</param>
        /// <param name="dayShiftMaximumAmbientTemperatureDegreesC">The day shift maximum ambient temperature.</param>
        /// <param name="dayShiftAmbientTemperatureDegreesC">The day shift ambient temperature.</param>
        /// <param name="dayShiftAverageTemperatureDegreesC">The day shift average temperature.</param>
        /// <param name="startOfNightShiftSecondsSinceMidnight">The start of night shift seconds since midnight.</param>
        /// <param name="nightShiftMaximumAmbientTemperatureDegreesC">The night shift maximum ambient temperature.</param>
        /// <param name="nightShiftAmbientTemperatureDegreesC">The night shift ambient temperature.</param>
        /// <param name="nightShiftAverageTemperatureDegreesC">The night shift average temperature.</param>
        public AmbientTemperature(double startOfDayShiftSecondsSinceMidnight = 25200,
            double dayShiftMaximumAmbientTemperatureDegreesC = 38,
            double dayShiftAmbientTemperatureDegreesC = 38,
            double dayShiftAverageTemperatureDegreesC = 38,
            double startOfNightShiftSecondsSinceMidnight = 68400,
            double nightShiftMaximumAmbientTemperatureDegreesC = 20,
            double nightShiftAmbientTemperatureDegreesC = 20,
            double nightShiftAverageTemperatureDegreesC = 20)
        {
            // The defaults put the day shift at 25200 s (07:00) and the night shift at 68400 s
            // (19:00), with 38 °C by day and 20 °C by night for all three readings.
            StartOfDayShift = startOfDayShiftSecondsSinceMidnight;
            // All eight values are stored as given, with no check that the day shift starts before
            // the night shift or that the maximum is at least the average.
            DayShiftMaximumAmbientTemperature = dayShiftMaximumAmbientTemperatureDegreesC;
            DayShiftAmbientTemperature = dayShiftAmbientTemperatureDegreesC;
            DayShiftAverageTemperature = dayShiftAverageTemperatureDegreesC;
            // The start times are seconds since midnight and are turned into TimeSeconds on
            // assignment.
            StartOfNightShift = startOfNightShiftSecondsSinceMidnight;
            NightShiftMaximumAmbientTemperature = nightShiftMaximumAmbientTemperatureDegreesC;
            NightShiftAmbientTemperature = nightShiftAmbientTemperatureDegreesC;
            NightShiftAverageTemperature = nightShiftAverageTemperatureDegreesC;
        }

        /// <summary>
        /// Gets the day shift ambient temperature.
        /// </summary>
        /// <value>
        /// The day shift ambient temperature.
        /// </value>
        public double DayShiftAmbientTemperature { get; private set; }

        /// <summary>
        /// Gets the day shift average temperature.
        /// </summary>
        /// <value>
        /// The day shift average temperature.
        /// </value>
        public double DayShiftAverageTemperature { get; private set; }

        /// <summary>
        /// Gets the day shift maximum ambient temperature.
        /// </summary>
        /// <value>
        /// The day shift maximum ambient temperature.
        /// </value>
        public double DayShiftMaximumAmbientTemperature { get; private set; }

        /// <summary>
        /// Gets the night shift ambient temperature.
        /// </summary>
        /// <value>
        /// The night shift ambient temperature.
        /// </value>
        public double NightShiftAmbientTemperature { get; private set; }

        /// <summary>
        /// Gets the night shift average temperature.
        /// </summary>
        /// <value>
        /// The night shift average temperature.
        /// </value>
        public double NightShiftAverageTemperature { get; private set; }

        /// <summary>
        /// Gets the night shift maximum ambient temperature.
        /// </summary>
        /// <value>
        /// The night shift maximum ambient temperature.
        /// </value>
        public double NightShiftMaximumAmbientTemperature { get; private set; }

        /// <summary>
        /// Gets the start of day shift.
        /// </summary>
        /// <value>
        /// The start of day shift.
        /// </value>
        public TimeSeconds StartOfDayShift { get; private set; }

        /// <summary>
        /// Gets the start of night shift.
        /// </summary>
        /// <value>
        /// The start of night shift.
        /// </value>
        public TimeSeconds StartOfNightShift { get; private set; }
    }
}
