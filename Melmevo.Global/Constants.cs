namespace Melmevo.Global
{
    /// <summary>
    /// Unit conversion factors shared by the data types and the file readers.
    /// </summary>
    public static class Constants
    {
        /// <summary>Speed factors, from km/h.</summary>
        public static class Velocity
        {
            /// <summary>Multiplier from km/h to miles per hour.</summary>
            public static double KMHtoMPH() => 1000.0 / 1609.344;

            /// <summary>Multiplier from km/h to knots.</summary>
            public static double KMHtoKnots() => 1000.0 / 1852.0;

            /// <summary>Multiplier from km/h to metres per second.</summary>
            public static double KMHtoMetresPerSecond() => 1000.0 / 3600.0;
        }

        /// <summary>Distance conversions, from metres.</summary>
        public static class Distance
        {
            /// <summary>Converts metres to feet.</summary>
            public static double MetresToFeet(double metres) => metres / 0.3048;
        }

        /// <summary>Acceleration conversions, from g.</summary>
        public static class Acceleration
        {
            /// <summary>Standard gravity in m/s².</summary>
            private const double StandardGravity = 9.80665;

            /// <summary>Converts g to metres per second squared.</summary>
            public static double GtoMetresPerSecondSquared(double g) => g * StandardGravity;

            /// <summary>Converts g to feet per second squared.</summary>
            public static double GtoFeetPerSecondSquared(double g) => g * StandardGravity / 0.3048;
        }
    }
}
