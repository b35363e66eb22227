namespace Melmevo.DataSource
{
    /// <summary>
    /// The unit conversions of the unit constants classes written on the value: a value in the
    /// program's base unit (km/h, kg, degrees Celsius, kPa) to the user's unit and back.
    /// </summary>
    public static class UnitConversionExtensions
    {
        public static double ConvertToDefaultSpeedUnit(this double value, SpeedUnit unit) => SpeedConstants.ConvertToDefaultSpeedUnit(value, unit);

        public static double ConvertFromDefaultSpeedUnit(this double value, SpeedUnit unit) => SpeedConstants.ConvertFromDefaultSpeedUnit(value, unit);

        public static double ConvertFromDefaultMassUnit(this double value, MassUnit unit) => MassConstants.ConvertFromDefaultMassUnit(value, unit);

        public static double ConvertFromDefaultTemperatureUnit(this double value, TemperatureUnit unit) => TemperatureConstants.ConvertFromDefaultTemperatureUnit(value, unit);

        public static double ConvertFromDefaultPressureUnit(this double value, PressureUnit unit) => PressureConstants.ConvertFromDefaultPressureUnit(value, unit);
    }
}
