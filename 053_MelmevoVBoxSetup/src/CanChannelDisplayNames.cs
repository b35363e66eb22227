/*
 * Holds a fixed catalogue of channel label texts as public static readonly string fields, each one
 * a plain literal with no logic around it. Because readers take a value straight off the class,
 * the string itself is the whole contract: its spelling, case, spacing, punctuation and the unit
 * in parentheses are exactly what every reader gets. Many quantities appear as a family of fields
 * that differ only by unit, and a few pairs of fields differ only by how their text is spelt. One
 * field is a format template rather than a finished label.
 */
namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Declares no constructor, methods or instance state, only static fields. Since the fields are
    /// static readonly rather than const, their values are read from this type at run time. So they
    /// can't be used as switch case labels or attribute arguments, and an assembly that references
    /// them sees changed text without being rebuilt, because no copied constant is baked into it.
    /// </summary>
    public class CanChannelDisplayNames
    {
        /// <summary>
        /// Only this altitude label names a datum and a unit; the Height field further down holds
        /// the bare word, so the two texts are not interchangeable.
        /// </summary>
        public static readonly string Altitude = @"Altitude.  WGS 84 (m)";
        public static readonly string BrakeTrigger = "Brake Trigger";
        /// <summary>
        /// The @ prefix makes this a verbatim literal, but neither this text nor any other
        /// @-prefixed value in the class contains a backslash or escape sequence, so each gives the
        /// same string as the plain form would.
        /// </summary>
        public static readonly string Dgps = @"DGPS";
        public static readonly string Dant_Mode = "Dual antenna";
        public static readonly string Distance = "Distance";
        /// <summary>
        /// This holds no unit, while the VBOX-reset field below holds the unit in metres; they are
        /// separate texts, not two spellings of one label.
        /// </summary>
        public static readonly string DistanceSinceReset = "Distance since reset";
        public static readonly string DistanceSinceVBoxReset = "Distance travelled since VBOX reset (m)";
        /// <summary>
        /// The whole firmware version label comes first, then three separate labels for its Major,
        /// Minor and Build parts, each a distinct string.
        /// </summary>
        public static readonly string FirmwareVersion = @"Firmware Version";
        public static readonly string FirmwareVersionMajor = @"Firmware Version Major";
        public static readonly string FirmwareVersionMinor = @"Firmware Version Minor";
        public static readonly string FirmwareVersionBuild = @"Firmware Version Build";
        /// <summary>
        /// The degree sign here, and in the other angle, rate and temperature labels, is a
        /// non-ASCII character, so the source file's encoding must be kept when editing or the
        /// stored text changes.
        /// </summary>
        public static readonly string Heading = "Heading (°)";
        public static readonly string HeadingImu = "Heading IMU";
        public static readonly string KalmanFilterStatus = "Kalman Filter Status";
        public static readonly string LapMarker = "Lap Marker";
        /// <summary>
        /// Lateral and longitudinal velocity each come in four units, knots, km/h, mph and m/s, and
        /// only the parenthesised suffix differs; choosing a unit means choosing the matching
        /// field, since nothing here converts between them.
        /// </summary>
        public static readonly string LateralVelocityKnots = @"Lateral Velocity (knots)";
        public static readonly string LateralVelocityKmh = @"Lateral Velocity (km/h)";
        public static readonly string LateralVelocityMph = @"Lateral Velocity (mph)";
        public static readonly string LateralVelocityMs = @"Lateral Velocity (m/s)";
        public static readonly string LongitudinalVelocityKnots = @"Longitudinal Velocity (knots)";
        public static readonly string LongitudinalVelocityKmh = @"Longitudinal Velocity (km/h)";
        public static readonly string LongitudinalVelocityMph = @"Longitudinal Velocity (mph)";
        public static readonly string LongitudinalVelocityMs = @"Longitudinal Velocity (m/s)";
        /// <summary>
        /// Latitude and longitude each have three labels, a Position form, a Degrees form and a
        /// 48bit form, and only the text tells them apart.
        /// </summary>
        public static readonly string Latitude = "Position Latitude";
        public static readonly string LatitudeDegrees = "Latitude Degrees";
        public static readonly string Latitude_48Bit = "Position Latitude 48bit";
        public static readonly string Longitude = "Position Longitude";
        public static readonly string LongitudeDegrees = "Longitude Degrees";
        public static readonly string Longitude_48Bit = "Position Longitude 48bit";
        public static readonly string MP_Type_Number = "Motion pack type";
        public static readonly string PitchAngle = "Pitch Angle";
        public static readonly string PitchAngleDeg = "Pitch Angle (°)";
        public static readonly string PitchImu = "Pitch IMU";
        public static readonly string PositionQuality = "Position Quality";
        public static readonly string RobotNavSatellites = "Robot Nav Satellites";
        /// <summary>
        /// This field's text is its own name with underscores, unlike RobotNavSatellites just
        /// above, so two similarly named fields give different strings.
        /// </summary>
        public static readonly string Sats_Robot_Nav = "Sats_Robot_Nav";
        public static readonly string RobotNavSpeedKnots = @"Robot Nav Speed (knots)";
        public static readonly string RobotNavSpeedMs = @"Robot Nav Speed (m/s)";
        public static readonly string RobotNavSpeedMph = @"Robot Nav Speed (mph)";
        public static readonly string RobotNavSpeedKmh = @"Robot Nav Speed (km/h)";
        /// <summary>
        /// The unitless robot nav speed label sits beside the four unit-suffixed variants and
        /// matches none of them.
        /// </summary>
        public static readonly string RobotNavSpeed = @"Robot Nav Speed";
        public static readonly string RobotNavTimeSinceMidnight = "Robot Nav Time Since Midnight";
        public static readonly string RollAngle = "Roll Angle";
        public static readonly string RollImu = "Roll IMU";
        /// <summary>
        /// Satellites holds the short word Sats while SatellitesFullWord holds the long form, so
        /// the field names do not mirror the texts.
        /// </summary>
        public static readonly string Satellites = "Sats";
        public static readonly string SatellitesFullWord = "Satellites";
        public static readonly string SlipAngle = "Slip Angle";
        public static readonly string SlipAngleDeg = "Slip Angle (°)";
        public static readonly string SlipAngle_CoG = "Slip Angle COG";
        public static readonly string SlipAngle_FL = "Slip Angle Front Left";
        public static readonly string SlipAngle_FR = "Slip Angle Front Right";
        public static readonly string SlipAngle_RL = "Slip Angle Rear Left";
        public static readonly string SlipAngle_RR = "Slip Angle Rear Right";
        public static readonly string SolutionType = "Solution Type";
        public static readonly string Speed = "Speed";
        public static readonly string SpeedKnots = "Speed (knots)";
        public static readonly string SpeedKmh = "Speed (km/h)";
        public static readonly string SplitMarker = "Split Marker";
        /// <summary>
        /// Although it sits among the speed fields, this one holds Velocity (km/h), a different
        /// string from SpeedKmh's Speed (km/h).
        /// </summary>
        public static readonly string StahleVelocityKmh = @"Velocity (km/h)";
        public static readonly string SpeedMph = @"Speed (mph)";
        public static readonly string SpeedMs = @"Speed (m/s)";
        public static readonly string SpeedQualityKnots = @"Speed Quality (knots)";
        public static readonly string SpeedQualityKmh = @"Speed Quality (km/h)";
        public static readonly string SpeedQualityMph = @"Speed Quality (mph)";
        public static readonly string SpeedQualityMs = @"Speed Quality (m/s)";
        public static readonly string Status = "Status";
        public static readonly string Status1 = "Status 1";
        public static readonly string Status2 = "Status 2";
        /// <summary>
        /// The GPS and UTC time-since-midnight labels differ only in their final word.
        /// </summary>
        public static readonly string GpsTime = "Time Since Midnight GPS";
        public static readonly string UtcTime = "Time Since Midnight UTC";
        public static readonly string TriggerDistance = "Distance from brake trigger (m)";
        public static readonly string TriggerDistanceCorrected = "Distance from Brake Trigger (corrected, m)";
        public static readonly string TriggerSpeedKnots = "Trigger Speed (knots)";
        public static readonly string TriggerSpeedKmh = "Trigger Speed (km/h)";
        public static readonly string TriggerSpeedMph = "Trigger Speed (mph)";
        public static readonly string TriggerSpeedMs = "Trigger Speed (m/s)";
        public static readonly string TriggerTime = "Trigger Time (s)";
        /// <summary>
        /// These two share a prefix and differ in the unit word and part number: part1 is
        /// milliseconds and part2 nanoseconds. Both contain an en dash rather than a hyphen, so a
        /// string typed with a hyphen would not equal them.
        /// </summary>
        public static readonly string TriggerTime_ms_Part1 = "Trigger event UTC time – milliseconds (part1)";
        public static readonly string TriggerTime_ms_Part2 = "Trigger event UTC time – nanoseconds (part2)";
        /// <summary>
        /// The g pair writes its unit in parentheses with lower-case accel, while the m/s^2 pair
        /// capitalises Accel and appends the unit bare; the X, Y and Z acceleration fields below
        /// use parentheses for both units.
        /// </summary>
        public static readonly string LongitudinalAccelG = "Longitudinal accel (g)";
        public static readonly string LateralAccelG = "Lateral accel (g)";
        public static readonly string LongitudinalAccelMpS2 = "Longitudinal Accel m/s^2";
        public static readonly string LateralAccelMpS2 = "Lateral Accel m/s^2";
        public static readonly string Unused = "Unused";
        /// <summary>
        /// VelocityQuality holds Speed Quality with no unit, which is the shared prefix of the four
        /// unit-suffixed speed quality texts above rather than any one of them.
        /// </summary>
        public static readonly string VelocityQuality = "Speed Quality";
        public static readonly string TrueHeading = "True Heading";
        public static readonly string TrueHeadingDeg = "True Heading (°)";
        public static readonly string TrueHeading2_Deg = "True Heading 2 (°)";
        public static readonly string VerticalVelocity_ms = "Vertical velocity (m/s)";
        public static readonly string VerticalVelocity_knots = "Vertical velocity (knots)";
        public static readonly string VerticalVelocity_kmh = "Vertical velocity (km/h)";
        public static readonly string VerticalVelocity_mph = "Vertical velocity (mph)";
        public static readonly string YawRate = "Yaw Rate";
        public static readonly string DualAntennaYawRate = "Dual Antenna Yaw Rate";
        public static readonly string XPosition = "X Position";
        public static readonly string YPosition = "Y Position";
        public static readonly string ZPosition = "Z Position";
        public static readonly string HeadingKalmanFilter = "KF Heading";
        public static readonly string RollKalmanFilter = "KF Roll";
        public static readonly string PitchKalmanFilter = "KF Pitch";
        /// <summary>
        /// These test-result labels all carry their unit in parentheses within the text.
        /// </summary>
        public static readonly string StartSpeed = "Speed at start of test (km/h)";
        public static readonly string EndSpeed = "Speed at end of test (km/h)";
        public static readonly string DecelTestTime = "Decel test time (s)";
        public static readonly string LapTime = "Lap time (s)";
        public static readonly string SplitTime = "Split time (s)";
        public static readonly string RadiusOfTurn = "Radius of turn (m)";
        public static readonly string DistanceFromStartToEndSpeed = "Distance from start speed to end speed (m)";
        public static readonly string YawRate_DegPerSec = "Yaw Rate (°/s)";
        public static readonly string XAcceleration = "X Acceleration (g)";
        public static readonly string YAcceleration = "Y Acceleration (g)";
        public static readonly string ZAcceleration = "Z Acceleration (g)";
        public static readonly string XAccelerationMps2 = "X Acceleration (m/s^2)";
        public static readonly string YAccelerationMps2 = "Y Acceleration (m/s^2)";
        public static readonly string ZAccelerationMps2 = "Z Acceleration (m/s^2)";
        public static readonly string TemperatureDegC = "Temperature (°C)";
        public static readonly string PitchRate = "Pitch Rate (°/s)";
        public static readonly string RollRate = "Roll Rate (°/s)";
        /// <summary>
        /// From here to YawRat_tg1 the labels are short hyphenated tokens containing -tg1 or -sv.
        /// The field names either swap that hyphen for an underscore or drop it, and only some
        /// labels carry a unit, so the unit belongs to the text and not to the field name.
        /// </summary>
        public static readonly string RangeTg1 = "Range-tg1";
        public static readonly string RelSpdTg1 = "RelSpd-tg1";
        public static readonly string LngRsv_tg1 = "LngRsv-tg1";
        public static readonly string LatRsv_tg1 = "LatRsv-tg1";
        public static readonly string LngSsv_tg1 = "LngSsv-tg1";
        public static readonly string LatSsv_tg1 = "LatSsv-tg1";
        public static readonly string Status_tg1 = "Status-tg1";
        public static readonly string Angle_tg1 = "Angle-tg1";
        public static readonly string LkTime_sv = "LkTime-sv";
        public static readonly string LatRtg_tg1 = "LatRtg-tg1 (metres)";
        public static readonly string LngRtg_tg1 = "LngRtg-tg1 (metres)";
        public static readonly string T2Csv_tg1 = "T2Csv-tg1";
        public static readonly string Status_sv = "Status-sv";
        public static readonly string YawDif_tg1 = "Yawdif-tg1";
        public static readonly string T2C2sv_tg1 = "T2C2sv-tg1 (seconds)";
        public static readonly string Spd_sv = "Spd-sv (km/h)";
        public static readonly string LatRreftg1 = "LatRref-tg1 (metres)";
        public static readonly string Accel_tg1 = "Accel-tg1 (g)";
        public static readonly string SepTim_tg1 = "SepTim-tg1 (s)";
        public static readonly string T2Ctg_tg1 = "T2Ctg-tg1 (s)";
        public static readonly string Latdif_tg1 = "LatDif-tg1 (metres)";
        public static readonly string Lngdif_tg1 = "LngDif-tg1 (metres)";
        public static readonly string YawRat_tg1 = "YawRat-sv (deg/s)";
        /// <summary>
        /// Each robot heading field holds its own distinct text, and some of those texts use
        /// underscores and lower-case suffixes instead of spaces.
        /// </summary>
        public static readonly string RobotHeading = "Robot Heading";
        public static readonly string RobotHeadingStahle = "RobotHead_stahle";
        public static readonly string RobotNavHeadingElririx = "Robot Nav Heading - Elririx";
        public static readonly string Time_Since_Midnight_Robot_Nav = "Time Since Midnight Robot Nav";
        public static readonly string RobotNavHeading = "Robot Nav Heading";
        public static readonly string VehicleBodyHeading = "Vehicle Body Heading";
        public static readonly string HighResolutionSpeed = "High resolution speed (km/h)";
        /// <summary>
        /// These two labels are identical to their field names.
        /// </summary>
        public static readonly string GPSDayH = "GPSDayH";
        public static readonly string GPSDayL = "GPSDayL";
        public static readonly string DiffAge = "Diff Age";
        public static readonly string SerialNumber = "Serial Number";
        /// <summary>
        /// One satellite-count label per constellation, all in the same Name sats pattern.
        /// </summary>
        public static readonly string GpsSatellites = @"GPS sats";
        public static readonly string GlonassSatellites = @"Glonass sats";
        public static readonly string GalileoSatellites = @"Galileo sats";
        public static readonly string BeidouSatellites = @"BeiDou sats";
        public static readonly string ImuRollRate = @"IMU roll rate";
        public static readonly string ImuPitchRate = @"IMU pitch rate";
        public static readonly string ImuYawRate = @"IMU yaw rate";
        public static readonly string ImuZAccel = @"IMU Z acceleration";
        public static readonly string InverseRadiusPath = "Inverse radius path";
        public static readonly string LatitudeStahle = @"Latitude";
        public static readonly string LongitudeStahle = @"Longitude";
        public static readonly string XVelocityCarFrame = @"X Velocity";
        public static readonly string YVelocityCarFrame = @"Y Velocity";
        public static readonly string VBoxType = @"VBOX type";
        public static readonly string Errors = @"Errors";
        public static readonly string SmoothedLongAcc = @"Smoothed LongAcc";
        public static readonly string SmoothedLatAcc = @"Smoothed LatAcc";
        /// <summary>
        /// Unlike every other field, this text holds the composite format item {0}, so it must go
        /// through string.Format before use. For example, string.Format(SmoothedAccelTgx, 2) gives
        /// Smoothed Accel-tg2, while the raw value keeps the literal braces.
        /// </summary>
        public static readonly string SmoothedAccelTgx = @"Smoothed Accel-tg{0}";
        public static readonly string Height = @"Height";
        /// <summary>
        /// Heading_IMU holds Heading_IMU, which differs from HeadingImu's Heading IMU only by an
        /// underscore in place of the space.
        /// </summary>
        public static readonly string Heading_IMU = @"Heading_IMU";
        public static readonly string Roll_Ang_IMU = @"Roll_Ang_IMU";
        public static readonly string Pitch_Ang_IMU = @"Pitch_Ang_IMU";
        public static readonly string Long_acc = @"Long_acc";
        public static readonly string Lat_acc = @"Lat_acc";

        // the VB3i speed sensor module's robot outputs (105), named after the robot heading of another make above
        public static readonly string RobotHeadingAltavio = "RobotHead_altavio";
        /// <summary>
        /// These texts keep an underscore and a lower-case suffix, unlike LatitudeStahle and
        /// LongitudeStahle, which hold only the bare words.
        /// </summary>
        public static readonly string LatitudeAltavio = "Latitude_altavio";
        public static readonly string LongitudeAltavio = "Longitude_altavio";
    }
}
