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
        Percent,
        // a force in newtons (the coastdown tests' road load)
        Force,
        Unknown = None,

        // Kinds that are shown without converting to the user's units.
        MetresAlwaysInMetres = 100,
        meters = MetresAlwaysInMetres,
        TemperatureC = 101,
        TimeSpanHHMMSS = 102,
        DistancePerDataUnit = 103,
        Phone = 104,
    }
}
