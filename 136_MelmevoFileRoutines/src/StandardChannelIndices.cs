/*
 * Maps each standard channel to its column in a GPS channel group and collects the unit
 * multipliers for those columns. The constructor runs Initialise once. Initialise lower-cases each
 * channel key and matches it against known names. A column index is stored only while the target
 * is still -1, so the first matching column wins. Each match also sets flags in the caller's
 * Details.AvailableChannels, and any unmatched key is added to Details.AvailableCanChannels. The
 * static Get…Multiplier helpers turn a unit string into a factor of 1 divided by a conversion
 * constant, or 1 when the unit is not recognised.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
using System;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to encapsulate routines to load and save data from .dvbbin files.
    /// </summary>
    namespace MelmevoDataFile
    {
        /// <summary>
        /// Class to encapsulate a .vbb file.
        /// </summary>
        public partial class VbbFile
        {
            private class StandardChannelIndices : VboDataIndex
            {
                /// <summary>
                /// Stays 1.0 unless a height channel is found, so without one the height values are
                /// used unscaled.
                /// </summary>
                internal double HeightMultiplier
                {
                    get;
                    private set;
                } = 1.0d;

                internal double LatAccMultiplier
                {
                    get;
                    private set;
                } = 1.0d;

                internal double LongAccMultiplier
                {
                    get;
                    private set;
                } = 1.0d;

                /// <summary>
                /// Column index of the IMU Kalman filter status channel, or -1 when the group has
                /// none; unlike the other matches it sets no flag in Details.
                /// </summary>
                internal int ImuKalmanFilterStatus
                {
                    get;
                    set;
                } = -1;

                /// <summary>
                /// Clears the inherited can field before scanning; the details passed in are
                /// changed in place, so the caller sees the updated channel flags and CAN list
                /// after construction.
                /// </summary>
                internal StandardChannelIndices(ChannelGroupDefinition gpsGroup, Details details) : base()
                {
                    can = null;
                    Initialise(gpsGroup, details);
                }

                private void Initialise(ChannelGroupDefinition gpsGroup, Details details)
                {

                    // Time is flagged even when the group has no time column, so a Time flag does
                    // not by itself mean utcTime was set.
                    details.AvailableChannels |= VBoxChannel.Time;

                    for (int idx = 0; idx < gpsGroup.Channels.Length; idx++)
                    {
                        // Keys are lower-cased, so "Latitude" and "LATITUDE" both match
                        // "latitude"; each case pairs an alternative name with the standard one
                        // for the same channel.
                        switch (gpsGroup.Channels[idx].Channel.Key.ToLower())
                        {
                            case "gpssats":
                            case "satellites":
                                // A single satellite-count column marks all five satellite flags,
                                // not just the total. If both "gpssats" and "satellites" appear,
                                // the earlier column index is kept.
                                sats = sats == -1 ? idx : sats;
                                details.AvailableChannels |= VBoxChannel.Satellites;
                                details.AvailableChannels |= VBoxChannel.GpsSatellites;
                                details.AvailableChannels |= VBoxChannel.GlonassSatellites;
                                details.AvailableChannels |= VBoxChannel.GalileoSatellites;
                                details.AvailableChannels |= VBoxChannel.BeiDouSatellites;
                                break;
                            case "utc time":
                            case "time":
                                utcTime = utcTime == -1 ? idx : utcTime;
                                details.AvailableChannels |= VBoxChannel.Time;
                                break;
                            case "imu kalman filter status":
                                ImuKalmanFilterStatus = ImuKalmanFilterStatus == -1 ? idx : ImuKalmanFilterStatus;
                                break;
                            case "gnss_latitude":
                            case "latitude":
                                latitude = latitude == -1 ? idx : latitude;
                                details.AvailableChannels |= VBoxChannel.Latitude;
                                break;
                            case "gnss_longitude":
                            case "longitude":
                                longitude = longitude == -1 ? idx : longitude;
                                details.AvailableChannels |= VBoxChannel.Longitude;
                                break;
                            case "velocity kmh":
                            case "speed":
                                speed = speed == -1 ? idx : speed;
                                details.AvailableChannels |= VBoxChannel.Speed;
                                // The multiplier comes from this channel's Units string, so a
                                // speed logged in "mph" gets 1 / KilometresPerHourToMilesPerHour.
                                speedMultiplier = GetSpeedMultiplier(gpsGroup.Channels[idx].Channel.Units);
                                break;
                            case "gnss_heading":
                            case "heading":
                                heading = heading == -1 ? idx : heading;
                                details.AvailableChannels |= VBoxChannel.Heading;
                                break;
                            case "gnss_alt":
                            case "height":
                                height = height == -1 ? idx : height;
                                details.AvailableChannels |= VBoxChannel.Height;
                                // Height units are read with the distance table, so "ft" or "feet"
                                // gives 1 / MetresToFeet and any other unit gives 1.
                                HeightMultiplier = GetDistanceMultiplier(gpsGroup.Channels[idx].Channel.Units);
                                break;
                            case "lat accel g":
                            case "lateral acceleration":
                                gpsLatAcc = gpsLatAcc == -1 ? idx : gpsLatAcc;
                                details.AvailableChannels |= VBoxChannel.LatAccelerationG;
                                // Acceleration in "m/s²" or "m/s^2" gets 1 /
                                // GToMetresPerSecondSquared; a unit of g, or any unrecognised
                                // unit, leaves the multiplier at 1.
                                LatAccMultiplier = GetAccelMultiplier(gpsGroup.Channels[idx].Channel.Units);
                                break;
                            case "long accel g":
                            case "longitudinal acceleration":
                                gpsLongAcc = gpsLongAcc == -1 ? idx : gpsLongAcc;
                                details.AvailableChannels |= VBoxChannel.LongAccelerationG;
                                LongAccMultiplier = GetAccelMultiplier(gpsGroup.Channels[idx].Channel.Units);
                                break;
                            case "event 1 time":
                            case "trigger event time":
                                event1time = event1time == -1 ? idx : event1time;
                                details.AvailableChannels |= VBoxChannel.TriggerTimeSec;
                                break;
                            case "vertical velocity kmh":
                            case "vertical velocity":
                                verticalVelocity = verticalVelocity == -1 ? idx : verticalVelocity;
                                details.AvailableChannels |= VBoxChannel.VerticalVelocity;
                                // Vertical velocity shares the speed unit table, so "m/s" here
                                // yields 1 / KilometresPerHourToMetresPerSecond.
                                verticalVelocityMultiplier = GetSpeedMultiplier(gpsGroup.Channels[idx].Channel.Units);
                                break;
                            case "glosats":
                            case "glonass_sats":
                                // A separate GLONASS count column sets only its own flag, and its
                                // index is kept apart from the overall sats index.
                                glonassSats = glonassSats == -1 ? idx : glonassSats;
                                details.AvailableChannels |= VBoxChannel.GlonassSatellites;
                                break;
                            case "gps_sats":
                                gpsSats = gpsSats == -1 ? idx : gpsSats;
                                details.AvailableChannels |= VBoxChannel.GpsSatellites;
                                break;
                            case "solution type":
                                solutionType = solutionType == -1 ? idx : solutionType;
                                details.AvailableChannels |= VBoxChannel.SolutionType;
                                break;
                            case "velocity quality":
                                speedQuality = speedQuality == -1 ? idx : speedQuality;
                                details.AvailableChannels |= VBoxChannel.SpeedQuality;
                                // Velocity quality is scaled with the speed unit table, so a
                                // quality logged in "knots" gets 1 / KilometresPerHourToKnots.
                                speedQualityMultiplier = GetSpeedMultiplier(gpsGroup.Channels[idx].Channel.Units);
                                break;
                            // These keys are known but deliberately dropped: they set no index and
                            // no flag, and they are not listed as CAN channels.
                            case "bdssats":
                            case "gnss_vx":
                            case "gnss_vy":
                            case "gnss_vz":
                            case "dant_status":
                            case "gnss_2d_speed":
                                break;
                            default:
                                // Any other key is offered as a CAN channel built from the
                                // channel's Name and Units. Channels are added in group order, one
                                // per unmatched column, including columns whose key appears twice.
                                details.AvailableCanChannels.Add(new CanChannel(gpsGroup.Channels[idx].Channel.Name, gpsGroup.Channels[idx].Channel.Units));
                                break;
                        }
                    }
                }

                /// <summary>
                /// Returns a factor of 1 divided by the constant for feet or metres per second
                /// squared. Trim and lower-casing make " M/S^2 " match the "m/s^2" case.
                /// </summary>
                private static double GetAccelMultiplier(string units)
                {
                    double Result = 1;
                    switch (units.Trim().ToLower())
                    {
                        case "ft/s²":
                        case "ft/s^2":
                            Result /= AccelerationConstants.GToFeetPerSecondSquared;
                            break;
                        case "m/s²":
                        case "m/s^2":
                            Result /= AccelerationConstants.GToMetresPerSecondSquared;
                            break;
                        default:
                            break;
                    }
                    return Result;

                }

                /// <summary>
                /// Returns a factor of 1 divided by the constant for "feet"/"ft" or "miles"/"mi".
                /// Any other unit, including metres, returns 1.0.
                /// </summary>
                internal static double GetDistanceMultiplier(string units)
                {
                    double Result = 1.0;

                    switch (units.Trim().ToLower())
                    {
                        case "feet":
                        case "ft":
                            Result /= DistanceConstants.MetresToFeet;
                            break;
                        case "miles":
                        case "mi":
                            Result /= DistanceConstants.MetresToMiles;
                            break;
                    }
                    return Result;
                }

                /// <summary>
                /// Returns a factor of 1 divided by the constant for "mph", "knots" or "m/s". Any
                /// other unit, such as "km/h", returns 1. Matching happens after Trim and
                /// lower-casing, so "MPH " counts as mph.
                /// </summary>
                internal static double GetSpeedMultiplier(string units)
                {
                    double Result = 1;
                    switch (units.Trim().ToLower())
                    {
                        case "mph":
                            Result /= SpeedConstants.KilometresPerHourToMilesPerHour;
                            break;
                        case "knots":
                            Result /= SpeedConstants.KilometresPerHourToKnots;
                            break;
                        case "m/s":
                            Result /= SpeedConstants.KilometresPerHourToMetresPerSecond;
                            break;
                    }
                    return Result;
                }
            }
        }
    }
}
