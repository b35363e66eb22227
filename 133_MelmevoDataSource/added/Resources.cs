namespace Melmevo.DataSource
{
    /// <summary>
    /// Texts of this assembly: names and units of calculated channels, compass and GNSS solution texts.
    /// </summary>
    internal static class Resources
    {
        public static string West => "W";
        public static string East => "E";
        public static string North => "N";
        public static string South => "S";
        public static string NoData => "No data";
        public static string KalmanFilterStatus_NoData => "No data";
        public static string KalmanFilterStatusExtraInformation_SendOverSerialNotSelected => "Kalman filter status is not selected to be sent over serial";
        public static string NoSolution => "No solution";
        public static string StandAlone => "Standalone";
        public static string CodeDiff => "Code differential";
        public static string RTKFloat => "RTK float";
        public static string RTKFixed => "RTK fixed";
        public static string FixedPos => "Fixed position";
        public static string Unknown => "Unknown";
        public static string User => "User";
        public static string Custom => "Custom";
        public static string VehicleDatabase => "Vehicle database";

        public static string Distance => "Distance";
        // captions of the calculated channels (the plug-in base shows them for the session's calculated channels)
        public static string CalculatedChannel_ElapsedTime => ElapsedTime;
        public static string CalculatedChannel_Distance => Distance;
        public static string CalculatedChannel_LatAcc => LateralAcceleration;
        public static string CalculatedChannel_LongAcc => LongitudinalAcceleration;
        public static string ElapsedTime => "Elapsed time";
        public static string CombinedAcceleration => "Combined acceleration";
        public static string LateralAcceleration => "Lateral acceleration";
        public static string LongitudinalAcceleration => "Longitudinal acceleration";
        public static string VerticalAcceleration => "Vertical acceleration";
        public static string DistanceUnit_Metres => "m";
        public static string SecondsText => "s";
        public static string InternalADChannel => "AD{0}";
        public static string AccelerationUnit_G => "g";
        public static string MassUnit_Newton => "N";
        public static string SplitType_None => "None";
        public static string VBoxChannel_Heading => "Heading";
        public static string VBoxChannel_Height => "Height";
        public static string VBoxChannel_Latitude => "Latitude";
        public static string VBoxChannel_Longitude => "Longitude";
        public static string VBoxChannel_Speed => "Speed";
        public static string VBoxChannel_UtcTime => "UTC time";
    }
}
