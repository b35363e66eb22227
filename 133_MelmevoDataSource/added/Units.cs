using System.ComponentModel;

namespace Melmevo.DataSource
{
    public enum TimeUnit
    {
        [Description("hh:mm:ss.sss")] HoursMinutesSeconds,
        [Description("hh:mm:ss")] HoursMinutesWholeSeconds,
        [Description("hhmmss.sss")] HoursMinutesSecondsNoSeparator,
        [Description("hh:mm")] HoursMinutes,
        [Description("s")] SecondsSinceMidnight,
        [Description("ms")] Milliseconds,

        DecimalSeconds = SecondsSinceMidnight,
        Seconds = SecondsSinceMidnight,
        Long = HoursMinutesSeconds,
        // Times as logs in the UK style write them: hours, minutes and seconds (a count of days
        // shows as hours past 24).
        UkTime = HoursMinutesSeconds,
        UkTimeIncludingDayCount = HoursMinutesSeconds,
        Msarc = HoursMinutesSecondsNoSeparator,
        // The File Processor plug-ins' names for the time ranges and cursor times they show.
        HoursMinutesLocaleSecondsLocaleMilliseconds = HoursMinutesSeconds,
        MinutesSeconds = HoursMinutesSeconds,
        HundredthsSeconds = HoursMinutesSeconds
    }

    public enum LatLongUnit
    {
        [Description("min")] Minutes,
        [Description("\u00B0 min")] DegreesDecimalMinutes,
        [Description("\u00B0")] DegreesDp5,

        Degrees = DegreesDp5
    }

    public enum AccelerationUnit
    {
        [Description("g")] G,
        [Description("m/s\u00B2")] MetresPerSecondSquared,
        [Description("ft/s\u00B2")] FeetPerSecondSquared,

        Gravities = G,
        MetersPerSecondSquared = MetresPerSecondSquared,
        g = G,
        MeterPerSecondSquared = MetresPerSecondSquared
    }

    public enum SpeedUnit
    {
        [Description("km/h")] KilometresPerHour,
        [Description("mph")] MilesPerHour,
        [Description("knots")] Knots,
        [Description("m/s")] MetresPerSecond,
        [Description("ft/s")] FeetPerSecond,

        Kmh = KilometresPerHour,
        MetersPerSecond = MetresPerSecond,
        KilometersPerHour = KilometresPerHour
    }

    public enum DistanceUnit
    {
        [Description("m")] Metres,
        [Description("km")] Kilometres,
        [Description("ft")] Feet,
        [Description("miles")] Miles,
        [Description("nmi")] NauticalMiles,

        Meters = Metres,
        Kilometers = Kilometres
    }

    public enum PressureUnit
    {
        [Description("kPa")] Kpa,
        [Description("bar")] Bar,
        [Description("psi")] Psi,
        // the units that the coastdown tests' US and legacy solvers take
        [Description("inHg")] InchOfMercury,
        [Description("kgf/m\u00B2")] KilogramForcePerSquareMetre
    }

    public enum TemperatureUnit
    {
        [Description("\u00B0C")] Celsius,
        [Description("\u00B0F")] Fahrenheit,
        [Description("K")] Kelvin
    }

    public enum MassUnit
    {
        [Description("kg")] Kilogram,
        [Description("lb")] Pounds,
        [Description("t")] Tonne,
        // the short and long tons, which the test suite's options keep out of its mass choices
        [Description("US ton")] UsTonne,
        [Description("UK ton")] UkTonne
    }

    public enum SoundUnit
    {
        [Description("dB")] Decibels,
        [Description("dBA")] DecibelsA
    }

    public enum AngleUnit
    {
        [Description("\u00B0")] Degrees,
        [Description("rad")] Radian,

        Degree = Degrees
    }
}
