namespace Melmevo.DataSource
{
    /// <summary>
    /// The kind of quantity a value is, which decides its unit and number of decimal places.
    /// </summary>
    public enum ParameterUnitType
    {
        None,
        Speed,
        Distance,
        Acceleration,
        Time,
        TimeInterval,
        TimeAlwaysInSeconds,
        TimeAlwaysInMinutes,
        LapTime,
        Temperature,
        Mass,
        Pressure,
        Sound,
        Angle,
        Latitude,
        Longitude,
        Integer,
        IntegerDataWithoutUnit,
        Regular,
        TimeSeconds,
        Unknown = None,

        // The names that other parts of the suite give the same kinds.
        General = None,
        NoUnit = None,
        Unitless = None,
        Accel = Acceleration,
        Length = Distance,
        Weight = Mass,
        Lat = Latitude,
        Long = Longitude,
        TimeInSeconds = TimeSeconds,
        TimeInSecondsNoConversion = TimeAlwaysInSeconds,
        TimeInMinutesNoConversion = TimeAlwaysInMinutes,
        UNIT_TYPE_NULL = None,
        UNIT_TYPE_NO_UNIT = None,
        UNIT_TYPE_INTEGER_NO_UNIT = IntegerDataWithoutUnit,
        UNIT_TYPE_SPEED = Speed,
        UNIT_TYPE_ACCELERATION = Acceleration,
        UNIT_TYPE_DISTANCE = Distance,
        UNIT_TYPE_TIME = Time,
        UNIT_TYPE_TIME_IN_SECOND = TimeAlwaysInSeconds,
        UNIT_TYPE_TIME_IN_MINUTE = TimeAlwaysInMinutes,
        UNIT_TYPE_TEMPERATURE = Temperature,
        UNIT_TYPE_MASS = Mass,
        UNIT_TYPE_PRESSURE = Pressure,
        UNIT_TYPE_DB = Sound,
        UNIT_TYPE_ANGLE = Angle,
        UNIT_TYPE_LATITUDE = Latitude,
        UNIT_TYPE_LONGITUDE = Longitude,

        // Kinds that are shown without converting to the user's units.
        MetresAlwaysInMetres = 100,
        meters = MetresAlwaysInMetres,
        TemperatureC = 101,
        TimeSpanHHMMSS = 102,
        DistancePerDataUnit = 103,
        Phone = 104,
    }
}
