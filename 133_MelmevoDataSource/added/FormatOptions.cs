namespace Melmevo.DataSource
{
    /// <summary>
    /// The user's units and number formats for every kind of value, shared by the whole program.
    /// </summary>
    public sealed class FormatOptions
    {
        private FormatOptions()
        {
        }

        public static FormatOptions Instance { get; } = new FormatOptions();

        public FormatOption<TimeUnit> Time { get; } = new FormatOption<TimeUnit>(TimeUnit.HoursMinutesSeconds, 2);

        public FormatOption TimeAlwaysInSeconds { get; } = new FormatOption(3);

        public FormatOption<LatLongUnit> LatLong { get; } = new FormatOption<LatLongUnit>(LatLongUnit.Minutes, 6);

        public FormatOption<SpeedUnit> Speed { get; } = new FormatOption<SpeedUnit>(SpeedUnit.KilometresPerHour, 2);

        public FormatOption<DistanceUnit> Distance { get; } = new FormatOption<DistanceUnit>(DistanceUnit.Metres, 2);

        public FormatOption<AccelerationUnit> Acceleration { get; } = new FormatOption<AccelerationUnit>(AccelerationUnit.G, 3);

        public FormatOption<PressureUnit> Pressure { get; } = new FormatOption<PressureUnit>(PressureUnit.Kpa, 2);

        public FormatOption<TemperatureUnit> Temperature { get; } = new FormatOption<TemperatureUnit>(TemperatureUnit.Celsius, 1);

        public FormatOption<MassUnit> Mass { get; } = new FormatOption<MassUnit>(MassUnit.Kilogram, 1);

        public FormatOption<SoundUnit> Sound { get; } = new FormatOption<SoundUnit>(SoundUnit.Decibels, 1);

        public FormatOption<AngleUnit> Angle { get; } = new FormatOption<AngleUnit>(AngleUnit.Degrees, 2);

        public FormatOption Can { get; } = new FormatOption(3);
    }
}
