using Melmevo.Core;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A copy of the user's units and decimal places from <see cref="FormatOptions"/>, read by the
    /// unit converters; <see cref="RefreshUnitsAndDecimalPlaces"/> takes a new copy.
    /// </summary>
    public static class UnitsCache
    {
        static UnitsCache()
        {
            RefreshUnitsAndDecimalPlaces();
        }

        public static PressureUnit PressureUnits { get; private set; }
        public static SpeedUnit SpeedUnits { get; private set; }
        public static SoundUnit SoundUnits { get; private set; }
        public static MassUnit MassUnits { get; private set; }
        public static TemperatureUnit TempUnits { get; private set; }
        public static DistanceUnit DistanceUnits { get; private set; }
        public static AccelerationUnit AccelUnits { get; private set; }
        public static AngleUnit AngleUnits { get; private set; }

        public static int PressurePrecision { get; private set; }
        public static int SpeedPrecision { get; private set; }
        public static int SoundPrecision { get; private set; }
        public static int MassPrecision { get; private set; }
        public static int TempPrecision { get; private set; }
        public static int DistancePrecision { get; private set; }
        public static int AccelPrecision { get; private set; }
        public static int AnglePrecision { get; private set; }
        public static int TimePrecision { get; private set; }
        public static int TimeInSecondsPrecision { get; private set; }
        public static int LatLongPrecision { get; private set; }
        public static int NoUnitDataPrecision { get; private set; } = 3;

        public static string PressureUnitText => PressureUnits.LocalisedString();
        public static string SpeedUnitText => SpeedUnits.LocalisedString();
        public static string SoundUnitText => SoundUnits.LocalisedString();
        public static string MassUnitText => MassUnits.LocalisedString();
        public static string TempUnitText => TempUnits.LocalisedString();
        public static string DistanceUnitText => DistanceUnits.LocalisedString();
        public static string AccelUnitText => AccelUnits.LocalisedString();
        public static string AngleUnitText => AngleUnits.LocalisedString();
        public static string LatLongUnitText => FormatOptions.Instance.LatLong.Units.LocalisedString();

        public static void RefreshUnitsAndDecimalPlaces()
        {
            var options = FormatOptions.Instance;
            PressureUnits = options.Pressure.Units;
            SpeedUnits = options.Speed.Units;
            SoundUnits = options.Sound.Units;
            MassUnits = options.Mass.Units;
            TempUnits = options.Temperature.Units;
            DistanceUnits = options.Distance.Units;
            AccelUnits = options.Acceleration.Units;
            AngleUnits = options.Angle.Units;

            PressurePrecision = options.Pressure.DecimalPlaces;
            SpeedPrecision = options.Speed.DecimalPlaces;
            SoundPrecision = options.Sound.DecimalPlaces;
            MassPrecision = options.Mass.DecimalPlaces;
            TempPrecision = options.Temperature.DecimalPlaces;
            DistancePrecision = options.Distance.DecimalPlaces;
            AccelPrecision = options.Acceleration.DecimalPlaces;
            AnglePrecision = options.Angle.DecimalPlaces;
            TimePrecision = options.Time.DecimalPlaces;
            TimeInSecondsPrecision = options.TimeAlwaysInSeconds.DecimalPlaces;
            LatLongPrecision = options.LatLong.DecimalPlaces;
        }
    }
}
