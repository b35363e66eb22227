namespace Melmevo.DataSource
{
    /// <summary>
    /// Converts GPS-derived values between the stored units (km/h, metres, g, kg) and the units a
    /// user chose.
    /// </summary>
    public static class GpsUnitsConverter
    {
        public static double SpeedKmhToUserUnits(double kmh, SpeedUnit unit) => SpeedConstants.ConvertFromDefaultSpeedUnit(kmh, unit);

        public static double SpeedKmhToUserUnitsScale(SpeedUnit unit) => SpeedConstants.ConvertFromDefaultSpeedUnit(1d, unit);

        public static double SpeedUserUnitsToKmh(this double value, SpeedUnit unit) => SpeedConstants.ConvertToDefaultSpeedUnit(value, unit);

        public static double DistanceMetresToUserUnits(double metres, DistanceUnit unit) => DistanceConstants.ConvertFromDefaultDistanceUnit(metres, unit);

        public static double DistanceUserUnitsToMetres(double value, DistanceUnit unit) => DistanceConstants.ConvertToDefaultDistanceUnit(value, unit);

        public static double AccelerationGToUserUnits(double g, AccelerationUnit unit) => AccelerationConstants.ConvertFromDefaultAccelerationUnit(g, unit);

        public static double AccelerationUserUnitsToG(double value, AccelerationUnit unit) => AccelerationConstants.ConvertToDefaultAccelerationUnit(value, unit);

        public static double MassUserUnitsToKilogram(double value, MassUnit unit) => MassConstants.ConvertToDefaultMassUnit(value, unit);

        // Tyre pressures are kept in psi by the set-up modules that store them so.
        public static double PressurePsiToUserUnits(double psi, PressureUnit unit) => PressureConstants.ConvertFromDefaultPressureUnit(psi * PressureConstants.PsiToKiloPascal, unit);

        public static double PressurePsiToUserUnitsScale(PressureUnit unit) => PressurePsiToUserUnits(1d, unit);

        public static double PressureUserUnitsToPsi(double value, PressureUnit unit) => PressureConstants.ConvertToDefaultPressureUnit(value, unit) / PressureConstants.PsiToKiloPascal;
    }
}
