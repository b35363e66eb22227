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
        Unknown = None
    }
}
