using System;

namespace Melmevo.DataSource
{
    // Conversions between the default unit in which values are stored and the unit the user
    // has chosen. Default units: kPa, km/h, dB, kg, degrees C, metres, g, degrees.

    public static class PressureConstants
    {
        public const double DefaultPsiToKiloPascal = 6.894757;
        public const double DefaultPsiToBar = 0.06894757;

        /// <summary>psi to kPa and to inHg; a standard that fixes its own factors may set them.</summary>
        public static double PsiToKiloPascal = DefaultPsiToKiloPascal;
        public static double PsiToInHg = 2.03602;

        public static double ConvertFromDefaultPressureUnit(double value, PressureUnit unit)
        {
            switch (unit)
            {
                case PressureUnit.Bar: return value * DefaultPsiToBar / DefaultPsiToKiloPascal;
                case PressureUnit.Psi: return value / DefaultPsiToKiloPascal;
                case PressureUnit.InchOfMercury: return value / DefaultPsiToKiloPascal * PsiToInHg;
                case PressureUnit.KilogramForcePerSquareMetre: return value * 1000.0 / MassConstants.KilogramToNewton;
                default: return value;
            }
        }

        public static double ConvertToDefaultPressureUnit(double value, PressureUnit unit)
        {
            return value / ConvertFromDefaultPressureUnit(1.0, unit);
        }
    }

    public static class SpeedConstants
    {
        public const double KilometresPerHourToMilesPerHour = 0.621371192;
        public const double DefaultKilometresPerHourToMilesPerHour = KilometresPerHourToMilesPerHour;
        public const double KilometresPerHourToKnots = 0.539956803;
        public const double KilometresPerHourToMetresPerSecond = 1.0 / 3.6;
        public const double KilometresPerHourToFeetPerSecond = 0.911344415;
        public const double MinimumSpeedKilometresPerHour = 0.5;
        public const double MinimumGpsSpeedKilometresPerHour = 0.5;

        public static double ConvertFromDefaultSpeedUnit(double value, SpeedUnit unit)
        {
            switch (unit)
            {
                case SpeedUnit.MilesPerHour: return value * KilometresPerHourToMilesPerHour;
                case SpeedUnit.Knots: return value * KilometresPerHourToKnots;
                case SpeedUnit.MetresPerSecond: return value * KilometresPerHourToMetresPerSecond;
                case SpeedUnit.FeetPerSecond: return value * KilometresPerHourToFeetPerSecond;
                default: return value;
            }
        }

        public static double ConvertToDefaultSpeedUnit(double value, SpeedUnit unit)
        {
            return value / ConvertFromDefaultSpeedUnit(1.0, unit);
        }
    }

    public static class SoundConstants
    {
        public static double ConvertFromDefaultSoundUnit(double value, SoundUnit unit) => value;

        public static double ConvertToDefaultSoundUnit(double value, SoundUnit unit) => value;
    }

    public static class MassConstants
    {
        public const double KilogramsToPounds = 2.20462262;
        public const double KilogramToNewton = 9.80665;

        public static double ConvertFromDefaultMassUnit(double value, MassUnit unit)
        {
            switch (unit)
            {
                case MassUnit.Pounds: return value * KilogramsToPounds;
                case MassUnit.Tonne: return value / 1000.0;
                default: return value;
            }
        }

        public static double ConvertToDefaultMassUnit(double value, MassUnit unit)
        {
            return value / ConvertFromDefaultMassUnit(1.0, unit);
        }
    }

    public static class TemperatureConstants
    {
        public static double ConvertFromDefaultTemperatureUnit(double value, TemperatureUnit unit)
        {
            switch (unit)
            {
                case TemperatureUnit.Fahrenheit: return value * 9.0 / 5.0 + 32.0;
                case TemperatureUnit.Kelvin: return value + 273.15;
                default: return value;
            }
        }

        public static double ConvertToDefaultTemperatureUnit(double value, TemperatureUnit unit)
        {
            switch (unit)
            {
                case TemperatureUnit.Fahrenheit: return (value - 32.0) * 5.0 / 9.0;
                case TemperatureUnit.Kelvin: return value - 273.15;
                default: return value;
            }
        }
    }

    public static class DistanceConstants
    {
        public const double MetresToFeet = 3.2808399;
        public const double MetresToMiles = 0.000621371192;
        public const double MetresToNauticalMiles = 1.0 / 1852.0;

        public static double ConvertFromDefaultDistanceUnit(double value, DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Kilometres: return value / 1000.0;
                case DistanceUnit.Feet: return value * MetresToFeet;
                case DistanceUnit.Miles: return value * MetresToMiles;
                case DistanceUnit.NauticalMiles: return value * MetresToNauticalMiles;
                default: return value;
            }
        }

        public static double ConvertToDefaultDistanceUnit(double value, DistanceUnit unit)
        {
            return value / ConvertFromDefaultDistanceUnit(1.0, unit);
        }
    }

    public static class AccelerationConstants
    {
        public const double GToMetresPerSecondSquared = 9.80665;
        public const double DefaultGToMetresPerSecondSquared = GToMetresPerSecondSquared;
        public const double GToFeetPerSecondSquared = 32.1740486;

        public static double ConvertFromDefaultAccelerationUnit(double value, AccelerationUnit unit)
        {
            switch (unit)
            {
                case AccelerationUnit.MetresPerSecondSquared: return value * GToMetresPerSecondSquared;
                case AccelerationUnit.FeetPerSecondSquared: return value * GToFeetPerSecondSquared;
                default: return value;
            }
        }

        public static double ConvertToDefaultAccelerationUnit(double value, AccelerationUnit unit)
        {
            return value / ConvertFromDefaultAccelerationUnit(1.0, unit);
        }
    }

    public static class AngleConstants
    {
        public const double DegreeToRadians = Math.PI / 180.0;

        /// <summary>Degrees (the default angle unit) to radians.</summary>
        public const double DefaultDegreeToRadians = DegreeToRadians;

        public static double ConvertFromDefaultAngleUnit(double value, AngleUnit unit)
        {
            return unit == AngleUnit.Radian ? value * DegreeToRadians : value;
        }

        public static double ConvertToDefaultAngleUnit(double value, AngleUnit unit)
        {
            return unit == AngleUnit.Radian ? value / DegreeToRadians : value;
        }
    }
}
