/*
 * Holds one time step of logged data as three channel lists (standard, calculated and CAN) and
 * provides routines that build, derive from and resample such steps. A sample is built in one of
 * three ways: from a parsed file's per-column lists by index, from one live VBoxData reading
 * filtered by channel masks, or from existing lists. Instance methods then append or update
 * derived CAN and calculated channels in place. DownSample and DownSampleRealTime share one
 * accumulate-and-divide scheme: running sums, a count, the last emitted UTC time and the next
 * boundary time carry over between samples, either as iterator locals or as ref arguments the
 * caller must keep. Upsample and AddDeltaChannel are lazy iterators that pair each sample with the
 * one before it, and localised standard channel names are cached in static dictionaries shared by
 * every instance.
 */
#nullable enable

namespace Melmevo.FileRoutines
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using DataSource;
    using Melmevo.Core;
    using Melmevo.Utilities;

    /// <summary>
    /// Record of the data at a sample
    /// </summary>
    public class Sample
    {
        /// <summary>
        /// The force channel added by <see cref="AddForceChannel"/>.
        /// </summary>
        public static readonly AddedChannel ForceChannel = new AddedChannel("Force", "N");

        /// <summary>
        /// The lock is taken only around writes to the two name caches below;
        /// GetStandardChannelName reads them once without it before falling back to the locked
        /// path.
        /// </summary>
        private static readonly object locker = new();
        /// <summary>
        /// Cache of localised names keyed by VBoxChannel, filled on first request by
        /// GetStandardChannelName; entries are only ever added, never removed.
        /// </summary>
        private static readonly Dictionary<VBoxChannel, string> StandardChannelNames = new();
        /// <summary>
        /// The same kind of cache for VBoxChannel2 values, guarded by the same lock object.
        /// </summary>
        private static readonly Dictionary<VBoxChannel2, string> StandardChannelNames2 = new();

        /// <summary>
        ///     Initialises a new instance of the <see cref="Sample" /> class.
        /// </summary>
        public Sample(MelmevoDataFile.ParsedData data, int index, bool removeDataAfterReading = false)
        {
            // Every standard column is read the same way: a channel is added only when the column
            // list exists and has an element at index. A missing or short column leaves that
            // channel out of this sample instead of throwing.
            this.StandardChannels = new StandardChannels();
            if (data.Data.Satellites != null && data.Data.Satellites.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Satellites), data.Data.Satellites[index], VBoxChannel.Satellites));
                // With removeDataAfterReading the element is taken out of the shared ParsedData
                // list, so each later element moves down one place and the next sample's value is
                // then found at this same index. The removed values are gone from data afterwards.
                if (removeDataAfterReading)
                {
                    data.Data.Satellites.RemoveAt(index);
                }
            }

            if (data.Data.GpsSatellites != null && data.Data.GpsSatellites.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.GpsSatellites), data.Data.GpsSatellites[index], VBoxChannel.GpsSatellites));
                if (removeDataAfterReading)
                {
                    data.Data.GpsSatellites.RemoveAt(index);
                }
            }

            if (data.Data.GlonassSatellites != null && data.Data.GlonassSatellites.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.GlonassSatellites), data.Data.GlonassSatellites[index], VBoxChannel.GlonassSatellites));
                if (removeDataAfterReading)
                {
                    data.Data.GlonassSatellites.RemoveAt(index);
                }
            }

            if (data.Data.BrakeTrigger != null && data.Data.BrakeTrigger.Count > index)
            {
                // BrakeTrigger and the other flag or index columns below are cast to int before
                // being stored as the channel value. Satellites and the measurement columns are
                // passed as they are held.
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.BrakeTrigger), (int)data.Data.BrakeTrigger[index], VBoxChannel.BrakeTrigger));
                if (removeDataAfterReading)
                {
                    data.Data.BrakeTrigger.RemoveAt(index);
                }
            }

            if (data.Data.Dgps != null && data.Data.Dgps.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Dgps), (int)data.Data.Dgps[index], VBoxChannel.Dgps));
                if (removeDataAfterReading)
                {
                    data.Data.Dgps.RemoveAt(index);
                }
            }

            if (data.Data.WavFile != null && data.Data.WavFile.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.WavFileIndex), (int)data.Data.WavFile[index], VBoxChannel.WavFileIndex));
                if (removeDataAfterReading)
                {
                    data.Data.WavFile.RemoveAt(index);
                }
            }

            if (data.Data.DualAntenna != null && data.Data.DualAntenna.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.DualAntenna), (int)data.Data.DualAntenna[index], VBoxChannel.DualAntenna));
                if (removeDataAfterReading)
                {
                    data.Data.DualAntenna.RemoveAt(index);
                }
            }

            // The UtcTime column becomes the channel keyed VBoxChannel.Time. DownSample,
            // DownSampleRealTime and Upsample look this channel up on every sample and throw when
            // it is absent.
            if (data.Data.UtcTime != null && data.Data.UtcTime.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Time), data.Data.UtcTime[index], VBoxChannel.Time));
                if (removeDataAfterReading)
                {
                    data.Data.UtcTime.RemoveAt(index);
                }
            }

            if (data.Data.LatitudeMinutes != null && data.Data.LatitudeMinutes.Count > index)
            {
                // The latitude and longitude columns are passed unchanged; no unit conversion
                // happens in this constructor.
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Latitude), data.Data.LatitudeMinutes[index], VBoxChannel.Latitude));
                if (removeDataAfterReading)
                {
                    data.Data.LatitudeMinutes.RemoveAt(index);
                }
            }

            if (data.Data.LongitudeMinutes != null && data.Data.LongitudeMinutes.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Longitude), data.Data.LongitudeMinutes[index], VBoxChannel.Longitude));
                if (removeDataAfterReading)
                {
                    data.Data.LongitudeMinutes.RemoveAt(index);
                }
            }

            if (data.Data.SpeedKilometresPerHour != null && data.Data.SpeedKilometresPerHour.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Speed), data.Data.SpeedKilometresPerHour[index], VBoxChannel.Speed));
                if (removeDataAfterReading)
                {
                    data.Data.SpeedKilometresPerHour.RemoveAt(index);
                }
            }

            if (data.Data.Heading != null && data.Data.Heading.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Heading), data.Data.Heading[index], VBoxChannel.Heading));
                if (removeDataAfterReading)
                {
                    data.Data.Heading.RemoveAt(index);
                }
            }

            if (data.Data.HeightMetres != null && data.Data.HeightMetres.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Height), data.Data.HeightMetres[index], VBoxChannel.Height));
                if (removeDataAfterReading)
                {
                    data.Data.HeightMetres.RemoveAt(index);
                }
            }

            if (data.Data.SpeedQualityKilometresPerHour != null && data.Data.SpeedQualityKilometresPerHour.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.SpeedQuality), data.Data.SpeedQualityKilometresPerHour[index], VBoxChannel.SpeedQuality));
                if (removeDataAfterReading)
                {
                    data.Data.SpeedQualityKilometresPerHour.RemoveAt(index);
                }
            }

            if (data.Data.VerticalVelocityKilometresPerHour != null && data.Data.VerticalVelocityKilometresPerHour.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.VerticalVelocity), data.Data.VerticalVelocityKilometresPerHour[index], VBoxChannel.VerticalVelocity));
                if (removeDataAfterReading)
                {
                    data.Data.VerticalVelocityKilometresPerHour.RemoveAt(index);
                }
            }

            if (data.Data.TriggerEventTimeSeconds != null && data.Data.TriggerEventTimeSeconds.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.TriggerTimeSec), data.Data.TriggerEventTimeSeconds[index], VBoxChannel.TriggerTimeSec));
                if (removeDataAfterReading)
                {
                    data.Data.TriggerEventTimeSeconds.RemoveAt(index);
                }
            }

            if (data.Data.GpsLongitudinalAcceleration != null && data.Data.GpsLongitudinalAcceleration.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.LongAccelerationG), data.Data.GpsLongitudinalAcceleration[index], VBoxChannel.LongAccelerationG));
                if (removeDataAfterReading)
                {
                    data.Data.GpsLongitudinalAcceleration.RemoveAt(index);
                }
            }

            if (data.Data.GpsLateralAcceleration != null && data.Data.GpsLateralAcceleration.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.LatAccelerationG), data.Data.GpsLateralAcceleration[index], VBoxChannel.LatAccelerationG));
                if (removeDataAfterReading)
                {
                    data.Data.GpsLateralAcceleration.RemoveAt(index);
                }
            }

            if (data.Data.SolutionType != null && data.Data.SolutionType.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.SolutionType), (int)data.Data.SolutionType[index], VBoxChannel.SolutionType));
                if (removeDataAfterReading)
                {
                    data.Data.SolutionType.RemoveAt(index);
                }
            }

            // The AVI columns sit inside a nested object. The property pattern checks that object
            // and its list for null before the Count test, so a missing AviFiles block just skips
            // the channel.
            if (data.Data.AviFiles is { SyncTime: not null } && data.Data.AviFiles.SyncTime.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.VideoSyncTime), (int)data.Data.AviFiles.SyncTime[index], VBoxChannel.VideoSyncTime));
                if (removeDataAfterReading)
                {
                    data.Data.AviFiles.SyncTime.RemoveAt(index);
                }
            }

            // The video file index column is stored under VBoxChannel.VideoFileName, which
            // IsSpecialChannel treats as a value to copy during downsampling rather than to
            // average.
            if (data.Data.AviFiles is { FileIndex: not null } && data.Data.AviFiles.FileIndex.Count > index)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.VideoFileName), (int)data.Data.AviFiles.FileIndex[index], VBoxChannel.VideoFileName));
                if (removeDataAfterReading)
                {
                    data.Data.AviFiles.FileIndex.RemoveAt(index);
                }
            }

            // The calculated group is created even when CalculatedData is null, so later code can
            // dereference CalculatedChannels without a null check.
            this.CalculatedChannels = new CalculatedChannels();
            if (data.CalculatedData != null)
            {
                if (data.CalculatedData.DistanceMetres != null && data.CalculatedData.DistanceMetres.Count > index)
                {
                    // Calculated channels have a localised name and a unit string from resources
                    // rather than a VBoxChannel key. GetChannelValues later finds them by equality
                    // with a name-and-unit template built from the same resources.
                    this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.Distance, data.CalculatedData.DistanceMetres[index], DataSource.Resources.DistanceUnit_Metres));
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.DistanceMetres.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.ElapsedTimeSeconds != null && data.CalculatedData.ElapsedTimeSeconds.Count > index)
                {
                    this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.ElapsedTime, data.CalculatedData.ElapsedTimeSeconds[index], DataSource.Resources.SecondsText));
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.ElapsedTimeSeconds.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.CombinedAcceleration != null && data.CalculatedData.CombinedAcceleration.Count > index)
                {
                    this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.CombinedAcceleration, data.CalculatedData.CombinedAcceleration[index], DataSource.Resources.AccelerationUnit_G));
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.CombinedAcceleration.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.LateralAcceleration != null && data.CalculatedData.LateralAcceleration.Count > index)
                {
                    this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.LateralAcceleration, data.CalculatedData.LateralAcceleration[index], DataSource.Resources.AccelerationUnit_G));
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.LateralAcceleration.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.LongitudinalAcceleration != null && data.CalculatedData.LongitudinalAcceleration.Count > index)
                {
                    this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.LongitudinalAcceleration, data.CalculatedData.LongitudinalAcceleration[index], DataSource.Resources.AccelerationUnit_G));
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.LongitudinalAcceleration.RemoveAt(index);
                    }
                }
            }

            // Each CAN column yields one channel per sample, in the order of data.Data.Can. The
            // channel carries the column's own name and units.
            this.CanChannels = new CanChannels();
            if (data.Data.Can != null)
            {
                foreach (var canData in data.Data.Can)
                {
                    if (canData.Data.Count > index)
                    {
                        this.CanChannels.Channels.Add(new MelmevoChannel(canData.Name, canData.Data[index], canData.Units));
                        if (removeDataAfterReading)
                        {
                            canData.Data.RemoveAt(index);
                        }
                    }
                    else
                    {
                        // A CAN column shorter than index still adds its channel, with NaN as the
                        // value. This keeps the CAN list the same length for every sample built
                        // from the file, and DownSampleSetChannelValues only merges a group whose
                        // channel counts match.
                        this.CanChannels.Channels.Add(new MelmevoChannel(canData.Name, double.NaN, canData.Units));
                    }
                }
            }
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="Sample"/> class.
        /// </summary>
        /// <param name="vboxData">VBoxReturnData object containing all the data returned in a sample</param>
        /// <param name="canData">Collection of Can channels for the parsed datafile</param>
        /// <param name="availableStandardChannels">List of available standard channels</param>
        /// <param name="availableStandardChannels2">List of available standard channels 2</param>
        /// <param name="ignoreAdcChannels">Ignores ADC Channels for requests send</param>
        public Sample(VBoxData vboxData, Collection<CanChannel> canData, VBoxChannel? availableStandardChannels = null, VBoxChannel2? availableStandardChannels2 = null, bool ignoreAdcChannels = false)
        {
            // Each standard channel is added when no mask is given or when its flag is set in
            // availableStandardChannels, so a null mask adds them all. For example, a mask of
            // Speed | Time adds only the speed and time channels.
            this.StandardChannels = new StandardChannels();
            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Satellites) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Satellites), vboxData.Satellites, VBoxChannel.Satellites));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.GpsSatellites) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.GpsSatellites), vboxData.GpsSatellites, VBoxChannel.GpsSatellites));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.GlonassSatellites) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.GlonassSatellites), vboxData.GlonassSatellites, VBoxChannel.GlonassSatellites));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.BrakeTrigger) != 0)
            {
                // Boolean readings are stored as 1 or 0 so every channel value is a double.
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.BrakeTrigger), vboxData.BrakeTrigger ? 1 : 0, VBoxChannel.BrakeTrigger));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Dgps) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Dgps), vboxData.Dgps ? 1 : 0, VBoxChannel.Dgps));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.DualAntenna) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.DualAntenna), vboxData.DualAntenna ? 1 : 0, VBoxChannel.DualAntenna));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Time) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Time), vboxData.UtcTime, VBoxChannel.Time));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Latitude) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Latitude), vboxData.LatitudeYMinutes, VBoxChannel.Latitude));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Longitude) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Longitude), vboxData.LongitudeXMinutes, VBoxChannel.Longitude));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Speed) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Speed), vboxData.SpeedKilometresPerHour, VBoxChannel.Speed));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Heading) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Heading), vboxData.Heading, VBoxChannel.Heading));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.Height) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.Height), vboxData.HeightMetres, VBoxChannel.Height));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.SpeedQuality) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.SpeedQuality), vboxData.SpeedQualityKilometersPerHour, VBoxChannel.SpeedQuality));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.VerticalVelocity) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.VerticalVelocity), vboxData.VerticalVelocityKilometresPerHour, VBoxChannel.VerticalVelocity));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.TriggerTimeSec) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.TriggerTimeSec), vboxData.TriggerEventTimeSeconds, VBoxChannel.TriggerTimeSec));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.LongAccelerationG) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.LongAccelerationG), vboxData.LongitudinalAccelerationG, VBoxChannel.LongAccelerationG));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.LatAccelerationG) != 0)
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.LatAccelerationG), vboxData.LateralAccelerationG, VBoxChannel.LatAccelerationG));
            }

            if (!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.SolutionType) != 0)
            {
                // SolutionType is cast to int, so the channel holds the numeric value of the
                // solution type.
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.SolutionType), (int)vboxData.SolutionType, VBoxChannel.SolutionType));
            }

            // Dual antenna is tested again here; the channel is added only if it is not already
            // present.
            if ((!availableStandardChannels.HasValue || (availableStandardChannels.Value & VBoxChannel.DualAntenna) != 0) && !this.StandardChannels.Channels.Exists(c => c.StandardChannel == VBoxChannel.DualAntenna))
            {
                this.StandardChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel.DualAntenna), vboxData.DualAntenna ? 1 : 0, VBoxChannel.DualAntenna));
            }

            // A live reading adds no calculated channels here. The empty collection is left for
            // AddCalculatedChannels to fill.
            this.CalculatedChannels = new CalculatedChannels();

            // Create CAN channels
            this.CanChannels = new CanChannels();

            // NMEA additional satellite systems
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.BeidouSatellites) != 0)
            {
                // VBoxChannel2 readings are stored in the CAN group, not the standard group, with
                // unit strings fixed in this constructor. Their names come from the VBoxChannel2
                // cache, and they are filtered by the second mask in the same all-when-null way.
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.BeidouSatellites), vboxData.BeidouSatellites, string.Empty));
            }

            // Imu2
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.HeadingImu2) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.HeadingImu2), vboxData.HeadingImu2, "°"));
            }

            // Kalman Filter heading
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.HeadingKf) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.HeadingKf), vboxData.HeadingKf, "°"));
            }

            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.PitchAngleKf) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.PitchAngleKf), vboxData.PitchAngleKf, "°"));
            }

            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.PitchRateImu) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.PitchRateImu), vboxData.PitchRateImu, "°/s"));
            }

            // Position Quality
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.PositionQuality) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.PositionQuality), vboxData.PositionQuality, string.Empty));
            }

            // Kalman Filter Roll Angle
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.RollAngleKf) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.RollAngleKf), vboxData.RollAngleKf, "°"));
            }

            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.RollRateImu) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.RollRateImu), vboxData.RollRateImu, "°/s"));
            }

            // Slip Angle KF
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.SlipAngleKf) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.SlipAngleKf), vboxData.SlipAngleKf, "°"));
            }

            // U-Blox timestep
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.T1) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.T1), vboxData.T1, "s"));
            }

            // WheelSpeed1
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.WheelSpeed1) != 0)
            {
                // The wheel speed channels are labelled with the literal unit text "kmh", the same
                // text AddHeadAndCrossWind uses for its outputs.
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.WheelSpeed1), vboxData.WheelSpeed1, "kmh"));
            }

            // WheelSpeed2
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.WheelSpeed2) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.WheelSpeed2), vboxData.WheelSpeed2, "kmh"));
            }

            // Imu2
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.XAccelImu) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.XAccelImu), vboxData.XAccelImu, "g"));
            }

            // Imu2
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.YAccelImu) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.YAccelImu), vboxData.YAccelImu, "g"));
            }

            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.YawRateImu) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.YawRateImu), vboxData.YawRateImu, "°/s"));
            }

            // Imu2
            if (!availableStandardChannels2.HasValue || (availableStandardChannels2.Value & VBoxChannel2.ZAccelImu) != 0)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(GetStandardChannelName(VBoxChannel2.ZAccelImu), vboxData.ZAccelImu, "g"));
            }

            // Only CAN channels flagged as sent over serial are copied, with their current Value.
            // A null canData adds none.
            if (canData != null)
            {
                foreach (var channel in canData.Where(c => c.IsBeingSentOverSerial))
                {
                    this.CanChannels.Channels.Add(new MelmevoChannel(channel.Name, channel.Value, channel.Units));
                }
            }

            if (!ignoreAdcChannels)
            {
                // ADC inputs are skipped entirely when ignoreAdcChannels is set; otherwise only
                // inputs flagged as sent over serial are taken.
                for (var i = 0; i < vboxData.InternalA2D.Count; i++)
                {
                    if (!vboxData.InternalA2D[i].IsBeingSentOverSerial)
                    {
                        continue;
                    }

                    // An unnamed ADC input is named from the resource format with a one-based
                    // number, so the input at index 0 is formatted with 1.
                    var chName = string.IsNullOrEmpty(vboxData.InternalA2D[i].Name) ? string.Format(DataSource.Resources.InternalADChannel, i + 1) : vboxData.InternalA2D[i].Name;
                    // The lookup is by name only, across every CAN channel added above. A match,
                    // such as a CAN channel with the same name, has its value overwritten by the
                    // ADC reading instead of gaining a duplicate channel.
                    var chFound = this.CanChannels.Channels.Find(c => c.Name == chName);
                    if (chFound is null)
                    {
                        this.CanChannels.Channels.Add(
                            new MelmevoChannel(chName, vboxData.InternalA2D[i].Value,
                                string.IsNullOrEmpty(vboxData.InternalA2D[i].Units) ? string.Empty : vboxData.InternalA2D[i].Units));
                    }
                    else
                    {
                        chFound.Value = vboxData.InternalA2D[i].Value;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sample"/> class to be used in downsampling
        /// </summary>
        /// <param name="standardChannels">StandardChannels of Sample</param>
        /// <param name="calculatedChannels">CalculatedChannels of Sample</param>
        /// <param name="canChannels">CanChannels of Sample</param>
        public Sample(StandardChannels standardChannels, CalculatedChannels calculatedChannels, CanChannels canChannels)
        {
            // The lists are new, but they hold the same MelmevoChannel objects as the arguments,
            // so changing a channel's Value through this sample also changes it in the source.
            // DownSampleYieldResult and Upsample pass freshly built channels, so their results
            // share nothing with the accumulators.
            this.StandardChannels = new StandardChannels();
            this.StandardChannels.Channels = new List<MelmevoChannel>(standardChannels.Channels);

            this.CalculatedChannels = new CalculatedChannels();
            this.CalculatedChannels.Channels = new List<MelmevoChannel>(calculatedChannels.Channels);

            this.CanChannels = new CanChannels();
            this.CanChannels.Channels = new List<MelmevoChannel>(canChannels.Channels);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sample"/> class.
        /// </summary>
        private Sample()
        {
            // Gives three empty groups; Clone fills them channel by channel, or replaces a group
            // with null to match the source.
            this.StandardChannels = new StandardChannels();
            this.CanChannels = new CanChannels();
            this.CalculatedChannels = new CalculatedChannels();
        }

        /// <summary>
        /// Gets or sets a value indicating whether ignore the sample while saving to csv
        /// </summary>
        public bool IgnoreWhileSaving { get; set; }

        /// <summary>
        /// Gets or sets the standard sensor channels
        /// </summary>
        public StandardChannels? StandardChannels { get; set; }

        /// <summary>
        /// Gets or sets the calculated channels
        /// </summary>
        /// <value>The calculated channel collection</value>
        public CalculatedChannels? CalculatedChannels { get; set; }

        /// <summary>
        /// Gets or sets the CAN Channels
        /// </summary>
        public CanChannels? CanChannels { get; set; }

        /// <summary>
        /// Takes an already day selected (single sampled) datafile containing standard, CAN, and calculated data and adds data or ch_name_delta, calculated as now - previous.
        /// </summary>
        /// <param name="data">Enumerable collection of Samples</param>
        /// <param name="channel">The channel to be differenced.</param>
        /// <param name="channelPostFix">Post Fix to add to new CAN channels. (default is _delta).</param>
        /// <returns>Enumerable collection of Samples containing the channel ch_name_delta, calculated as now - previous.</returns>
        public static IEnumerable<Sample> AddDeltaChannel(IEnumerable<Sample> data, MelmevoChannel channel, string channelPostFix = "_delta")
        {
            // previous is the sample handled on the iteration before the current one. It is null
            // for the first sample, so every delta there comes out as 0.
            Sample? previous = null;
            // This is a lazy iterator: nothing runs until the result is enumerated, and it adds
            // channels to the input samples' own CAN lists. Enumerating it twice over the same
            // sample objects adds the delta channels twice.
            foreach (var Sample in data)
            {
                // A match in the standard, calculated or CAN list always produces its delta in the
                // CAN list. Matching uses MelmevoChannel equality with channel, and each delta
                // compares against the same group of the previous sample.
                foreach (var now in Sample.StandardChannels!.Channels.Where(c => c.Equals(channel)))
                {
                    // When previous is null the null-conditional passes a null list, which the
                    // helper treats as having no earlier value.
                    Sample.CanChannels!.Channels.Add(AddDeltaChannel(now.Value, previous?.StandardChannels!.Channels, channel, channelPostFix));
                }

                foreach (var now in Sample.CalculatedChannels!.Channels.Where(c => c.Equals(channel)))
                {
                    Sample.CanChannels!.Channels.Add(AddDeltaChannel(now.Value, previous?.CalculatedChannels!.Channels, channel, channelPostFix));
                }

                // The matching CAN channels are copied before delta channels are added to the CAN
                // list, so the added channels are not enumerated.
                foreach (var now in Sample.CanChannels!.Channels.Where(c => c.Equals(channel)).ToList())
                {
                    Sample.CanChannels!.Channels.Add(AddDeltaChannel(now.Value, previous?.CanChannels!.Channels, channel, channelPostFix));
                }

                previous = Sample;
                yield return Sample;
            }
        }

        private static MelmevoChannel AddDeltaChannel(double now, List<MelmevoChannel>? oldChannels, MelmevoChannel channel, string channelPostFix = "_delta")
        {
            // before starts equal to now, so with no previous list, or no matching channel in it,
            // the delta is 0.
            var before = now;
            if (oldChannels != null)
            {
                // If several previous channels match, the loop leaves before holding the last
                // one's value.
                foreach (var item in oldChannels.Where(c => c.Equals(channel)))
                {
                    before = item.Value;
                }
            }

            // The name is channel.Name plus the postfix and the units are copied from channel. For
            // example, now 12.5 and before 10 on a channel named Speed gives Speed_delta = 2.5.
            var result = new MelmevoChannel(channel.Name + channelPostFix, now - before, 0, channel.Units);

            return result;
        }

        /// <summary>
        /// Takes an already day selected (single sampled) datafile containing standard, CAN, and calculated data and down samples it to the required rate.
        /// </summary>
        /// <param name="sample">Sample to process.</param>
        /// <param name="requiredSampleRateHz">Required sample rate.</param>
        /// <param name="standardChannels">Standard Channels of current downsample.</param>
        /// <param name="calculatedChannels">Calculated Channels of current downsample.</param>
        /// <param name="canChannels">Can Channels of current downsample.</param>
        /// <param name="initialHeading">Current Initial Heading.</param>
        /// <param name="oldUtcTime">Previous UTC Time.</param>
        /// <param name="count">Count of samples.</param>
        /// <param name="averagingType">Type of Averaging to use.</param>
        /// <param name="downsamplingMode">Downsampling Mode.</param>
        /// <param name="useHeadingMedian">Use the median of headings rather than an arthimetic mean average.</param>
        /// <param name="compareValue">Time to Compare sample time to.</param>
        /// <param name="lastValue">Last Value.</param>
        /// <param name="headingValues">Heading values.</param>
        /// <returns>Down sampled sample</returns>
        public static Sample? DownSampleRealTime(
                Sample sample,
                double requiredSampleRateHz,
                ref StandardChannels? standardChannels,
                ref CalculatedChannels? calculatedChannels,
                ref CanChannels? canChannels,
                ref double initialHeading,
                ref double oldUtcTime,
                ref int count,
                ref double compareValue,
                ref double lastValue,
                ref List<double>? headingValues,
                AveragingType averagingType = AveragingType.Weighted,
                DownsamplingMode downsamplingMode = DownsamplingMode.Default,
                bool useHeadingMedian = false)
        {
            MelmevoChannel? utcChannel = null;
            // The output interval in seconds, rounded to three decimals: 10 Hz gives 0.1 and 3 Hz
            // gives 0.333. It is used only to place compareValue, while Default mode compares
            // against the unrounded 1 / requiredSampleRateHz.
            var initialSampleRate = Math.Round(1 / requiredSampleRateHz, 3);

            // The median list is created on demand when a median is requested. It lives in the
            // caller's ref variable, so heading offsets collect across calls until a boundary
            // clears them.
            if (useHeadingMedian && headingValues == null)
            {
                headingValues = new List<double>(100);
            }

            // Find Utc Time Channel
            utcChannel = sample.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
            // A sample without a time channel stops the stream with an exception, because every
            // boundary decision below depends on that time.
            if (utcChannel == null)
            {
                throw new ArgumentException("data does not contain UTC time.");
            }

            // A null standardChannels marks the first call. The accumulators are created, boundary
            // state is set from this sample, and the sample is returned unchanged. The caller must
            // pass the same ref variables on every call; setting standardChannels back to null
            // restarts the sequence.
            if (standardChannels is null)
            {
                standardChannels = new StandardChannels();
                calculatedChannels = new CalculatedChannels();
                canChannels = new CanChannels();
                oldUtcTime = utcChannel.Value;
                // compareValue is the next boundary time, wrapped at 86400 seconds. For example,
                // time 86399.95 at 10 Hz gives round(86400.05 % 86400, 3) = 0.05.
                compareValue = Math.Round((oldUtcTime + initialSampleRate) % 86400, 3);

                if (averagingType == AveragingType.Weighted)
                {
                    // In weighted mode the first sample seeds zeroed accumulators and then adds
                    // half of its values, leaving count at 1. Normal and None leave count at 0, so
                    // the next sample seeds the accumulators with its full values.
                    DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, true, ref count, ref initialHeading, ref headingValues);
                    DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                }

                lastValue = utcChannel.Value;

                return sample;
            }

            // Default mode triggers once the time since the last output is not less than the
            // interval, with a 1e-11 tolerance: with the last output at 100.0 and 10 Hz, 100.05
            // does not trigger but 100.1 does. The other mode triggers at or past compareValue, or
            // when time falls below the previous sample's time while compareValue is at least 2.
            var selector = downsamplingMode == DownsamplingMode.Default ? Maths.Compare(utcChannel.Value - oldUtcTime, 1 / requiredSampleRateHz, 1e-11) != ValueIs.LessThan : (utcChannel.Value >= compareValue || (utcChannel.Value < lastValue && Math.Truncate(compareValue) > 1));

            // A compareValue below 1 means the boundary has wrapped past midnight. A sample still
            // before midnight is larger than compareValue but must not trigger, so in both modes
            // the selector becomes time ≤ 86400 − compareValue. With compareValue 0.5, time
            // 86399.8 gives false and time 0.6 gives true.
            if (utcChannel.Value > compareValue && compareValue < 1)
            {
                selector = utcChannel.Value <= (86400 - compareValue);
            }

            if (selector)
            {
                // The boundary sample is folded in before dividing. A count of 0 means nothing has
                // accumulated since the last output, as in Normal or None right after a boundary,
                // so the boundary sample seeds the accumulators with its own values and count 1.
                if (count == 0)
                {
                    DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels!, canChannels!, false, ref count, ref initialHeading, ref headingValues);
                }
                else
                {
                    // isfirstOrLastSample is true here, so in weighted mode the boundary sample
                    // adds only half of its values. The window it opens below adds the other half.
                    DownSampleSetChannelValues(sample, standardChannels, calculatedChannels!, canChannels!, averagingType, true, initialHeading, ref headingValues, ref count);
                }

                // In weighted mode the two half-weighted end samples together count as one
                // interval. For samples 0.5 s apart with a 1 s interval: v0/2 gives count 1, v1
                // gives count 2, and v2/2 at the boundary gives count 3, reduced to 2. The output
                // is (v0/2 + v1 + v2/2) / 2. A count of 1 or less becomes 1.
                if (averagingType is AveragingType.Weighted)
                    count = (count - 1) > 0 ? count - 1 : 1;

                foreach (var channel in standardChannels.Channels)
                {
                    if (channel.StandardChannel == VBoxChannel.Heading)
                    {
                        // With None and no median list, the heading keeps the value copied from
                        // the boundary sample.
                        if (averagingType == AveragingType.None && headingValues == null)
                        {
                            continue;
                        }

                        if (headingValues != null)
                        {
                            // The mean and population standard deviation of the collected offsets
                            // filter outliers. For offsets 0, 2, 4 and 30 the mean is 9 and the
                            // deviation about 12.2, so 30 is dropped and 0, 2 and 4 are kept.
                            var mean = headingValues.Sum() / headingValues.Count;
                            var standardDeviation = Math.Sqrt(headingValues.Sum(r => Math.Pow(r - mean, 2)) / headingValues.Count);
                            var selected = headingValues.Where(h => Math.Abs(h - mean) <= standardDeviation).ToList();
                            // If the filter leaves nothing, the mean is used, so Average and
                            // Median below always have an element.
                            if (!selected.Any())
                            {
                                selected.Add(mean);
                            }

                            // The reference is the kept offsets' average rounded to two decimals.
                            // The median of the wrapped differences from that reference, plus the
                            // reference, gives a central value that tolerates spread around the
                            // 0/360 seam.
                            var referenceHeading = Math.Round(selected.Average(), 2);
                            var differences = selected.Select(h => AngleDegrees.DifferenceBetween(h, referenceHeading, false)).ToList();
                            channel.Value = differences.Median() + referenceHeading;
                            channel.Value = (double)AngleDegrees.ToCompass(channel.Value);
                            // The list is cleared so the next window collects its own offsets.
                            headingValues.Clear();
                        }
                        else
                        {
                            // Without a median list the channel holds a sum of offsets from
                            // initialHeading, so its mean offset is added back and the result
                            // brought into compass range. For example, initial 90 with offsets
                            // summing 12 over count 4 gives 93.
                            channel.Value = (double)AngleDegrees.ToCompass(initialHeading + (channel.Value / count));
                        }
                    }
                    else if (averagingType != AveragingType.None && !IsSpecialChannel(channel))
                    {
                        // Other channels hold sums, so they are divided by count. Special channels
                        // hold the latest value rather than a sum and are left as they are.
                        channel.Value /= count;
                    }
                }

                // With None every accumulator already holds the boundary sample's values, copied
                // rather than summed, so nothing is divided.
                if (averagingType != AveragingType.None)
                {
                    foreach (var channel in calculatedChannels!.Channels)
                    {
                        channel.Value /= count;
                    }

                    foreach (var channel in canChannels!.Channels)
                    {
                        channel.Value /= count;
                    }
                }

                // The next boundary is measured from this sample's actual time rather than from
                // compareValue, so late samples push later boundaries back. count is reset for the
                // next window.
                oldUtcTime = utcChannel.Value;
                count = 0;
                compareValue = Math.Round((oldUtcTime + initialSampleRate) % 86400, 3);
                // The result is copied out before the accumulators are reseeded below; reseeding
                // replaces their lists, and the copy keeps the averages.
                var newSample = DownSampleYieldResult(standardChannels, calculatedChannels!, canChannels!);
                if (averagingType == AveragingType.Weighted)
                {
                    // In weighted mode the boundary sample also opens the next window, adding its
                    // other half and setting count to 1.
                    DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels!, canChannels!, true, ref count, ref initialHeading, ref headingValues);
                    DownSampleSetChannelValues(sample, standardChannels, calculatedChannels!, canChannels!, averagingType, true, initialHeading, ref headingValues, ref count);
                }

                return newSample;
            }

            // A non-boundary sample either seeds empty accumulators with full values and count 1,
            // or adds its full values to the running sums.
            if (count == 0)
            {
                DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels!, canChannels!, false, ref count, ref initialHeading, ref headingValues);
            }
            else
            {
                DownSampleSetChannelValues(sample, standardChannels, calculatedChannels!, canChannels!, averagingType, false, initialHeading, ref headingValues, ref count);
            }

            // This sample's time is kept for the rollover test on the next call.
            lastValue = utcChannel.Value;

            // null tells the caller the sample was absorbed and there is nothing to output yet.
            return null;
        }

        /// <summary>
        /// A sample counts as positionless when satellites, latitude and longitude are each missing
        /// or equal to 0 within 1e-11. A single non-zero value among them, such as a latitude with
        /// 0 satellites, makes it false.
        /// </summary>
        private static bool IsNoSignalSample(Sample sample)
        {
            bool NoSignal(Sample s, VBoxChannel v)
            {
                var item = s.StandardChannels!.Channels.Find(c => c.StandardChannel == v);
                if (item is null || Maths.Compare(item.Value, 0, 1e-11) == ValueIs.Equals)
                {
                    return true;
                }

                return false;
            }

            return NoSignal(sample, VBoxChannel.Satellites) && NoSignal(sample, VBoxChannel.Latitude) && NoSignal(sample, VBoxChannel.Longitude);
        }

        /// <summary>
        ///     Takes an already day selected (single sampled) datafile containing standard, CAN, and calculated data and down
        ///     samples it to the required rate.
        /// </summary>
        /// <param name="data">The input data file.</param>
        /// <param name="requiredSampleRateHz">the required sample rate.</param>
        /// <param name="averagingType">the averaging type (entire range or moving within a sample).</param>
        /// <param name="downsamplingMode">Downsampling mode.</param>
        /// <param name="useHeadingMedian">Use the median of headings rather than an arthimetic mean average.</param>
        /// <param name="doNotAveragePositionlessSamples">When using low frequency recording, samples without position data will be ignored.</param>
        /// <returns>Return a Enumerable collection of Sample.</returns>
        public static IEnumerable<Sample> DownSample(IEnumerable<Sample> data, double requiredSampleRateHz, AveragingType averagingType = AveragingType.Weighted, DownsamplingMode downsamplingMode = DownsamplingMode.Default, bool useHeadingMedian = false, bool doNotAveragePositionlessSamples = false)
        {
            // These locals play the role of DownSampleRealTime's ref arguments, and the lazy
            // iterator keeps them alive across samples.
            MelmevoChannel? utcChannel;
            StandardChannels? standardChannels = null;
            CalculatedChannels? calculatedChannels = null;
            CanChannels? canChannels = null;
            var initialHeading = 0.0;
            var oldUtcTime = 0.0;
            var count = 0;
            var initialSampleRate = Math.Round(1 / requiredSampleRateHz, 3);
            // compareValue stays -1 until the first sample sets it.
            var compareValue = -1.0;
            var lastValue = 0.0;
            // The median list exists only when useHeadingMedian is set; its presence alone
            // switches heading to the median path below.
            var headingValues = useHeadingMedian ? new List<double>(100) : null;
            Sample? previousSample = null;

            foreach (var sample in data)
            {
                if (previousSample == null)
                {
                    previousSample = sample;
                }

                // Find Utc Time Channel
                utcChannel = sample.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
                if (utcChannel == null)
                {
                    throw new ArgumentException("data does not contain UTC time.");
                }

                // The first sample seeds the state exactly as in DownSampleRealTime and is yielded
                // unchanged.
                if (standardChannels == null)
                {
                    standardChannels = new StandardChannels();
                    calculatedChannels = new CalculatedChannels();
                    canChannels = new CanChannels();
                    oldUtcTime = utcChannel.Value;
                    compareValue = Math.Round((oldUtcTime + initialSampleRate) % 86400, 3);

                    if (averagingType == AveragingType.Weighted)
                    {
                        DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, true, ref count, ref initialHeading, ref headingValues);
                        DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                    }

                    lastValue = utcChannel.Value;
                    previousSample = sample;

                    yield return sample;
                }
                else
                {
                    // The selector and the midnight override below match DownSampleRealTime:
                    // elapsed time against the interval, or boundary and rollover tests against
                    // compareValue and lastValue.
                    var selector = downsamplingMode == DownsamplingMode.Default ? Maths.Compare(utcChannel.Value - oldUtcTime, 1 / requiredSampleRateHz, 1e-11) != ValueIs.LessThan : (utcChannel.Value >= compareValue || (utcChannel.Value < lastValue && Math.Truncate(compareValue) > 1));

                    if (utcChannel.Value > compareValue && compareValue < 1)
                    {
                        selector = utcChannel.Value <= (86400 - compareValue);
                    }

                    // Check for position-less sample
                    var isNoSignalSample = false;
                    // Positionless detection runs only on request. Such a sample can still trigger
                    // a boundary, but its values are kept out of the sums.
                    if (doNotAveragePositionlessSamples)
                    {
                        isNoSignalSample = IsNoSignalSample(sample);
                    }

                    if (selector)
                    {
                        if (count == 0)
                        {
                            DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels!, canChannels!, false, ref count, ref initialHeading, ref headingValues);
                        }
                        else
                        {
                            // A positionless boundary sample adds nothing and leaves count as it
                            // is, but it still ends the window. If count is 0 it seeds the
                            // accumulators anyway through the branch above.
                            if (!isNoSignalSample)
                            {
                                DownSampleSetChannelValues(sample, standardChannels!, calculatedChannels!, canChannels!, averagingType, true, initialHeading, ref headingValues, ref count);
                            }
                        }

                        if (averagingType is AveragingType.Weighted)
                            count = (count - 1) > 0 ? count - 1 : 1;

                        foreach (var channel in standardChannels.Channels)
                        {
                            // With None every standard channel, including heading, is left with
                            // its copied value, even when a median list exists.
                            if (averagingType == AveragingType.None)
                            {
                                continue;
                            }

                            switch (channel.StandardChannel)
                            {
                                case VBoxChannel.Heading:
                                    if (headingValues != null)
                                    {
                                        // Same outlier filter as DownSampleRealTime but using the
                                        // StdDev extension. Here the median of the kept offsets is
                                        // added to initialHeading, with no reference recentring.
                                        var mean = headingValues.Average();
                                        var standardDeviation = headingValues.StdDev();
                                        var selected = headingValues.Where(h => (Math.Abs((h - mean)) <= standardDeviation)).ToList();
                                        if (!selected.Any())
                                        {
                                            selected.Add(mean);
                                        }

                                        channel.Value = (double)AngleDegrees.ToCompass(initialHeading + selected.Median());
                                        headingValues.Clear();
                                    }
                                    else
                                    {
                                        channel.Value = (double)AngleDegrees.ToCompass(initialHeading + (channel.Value / count));
                                    }

                                    break;
                                // Time is a special channel, so normally it keeps the last merged
                                // sample's time. A positionless boundary sample was not merged, so
                                // its time is set here explicitly and the output still carries the
                                // boundary time.
                                case VBoxChannel.Time: // no signal sample
                                    if (isNoSignalSample)
                                    {
                                        channel.Value = utcChannel.Value;
                                    }

                                    break;
                                default:
                                    // Special channels are skipped with continue, which moves to
                                    // the next channel; their latest value is kept and they are
                                    // not divided.
                                    if (IsSpecialChannel(channel))
                                    {
                                        continue;
                                    }

                                    channel.Value /= count;
                                    break;
                            }
                        }

                        if (averagingType != AveragingType.None)
                        {
                            foreach (var channel in calculatedChannels!.Channels)
                            {
                                channel.Value /= count;
                            }

                            foreach (var channel in canChannels!.Channels)
                            {
                                channel.Value /= count;
                            }
                        }

                        // Boundary bookkeeping and reseeding follow the same order as
                        // DownSampleRealTime: advance the time, reset count, copy out the result,
                        // then reseed.
                        oldUtcTime = utcChannel.Value;
                        count = 0;
                        compareValue = Math.Round((oldUtcTime + initialSampleRate) % 86400, 3);
                        var newSample = DownSampleYieldResult(standardChannels, calculatedChannels!, canChannels!);
                        if (averagingType == AveragingType.Weighted)
                        {
                            DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels!, canChannels!, true, ref count, ref initialHeading, ref headingValues);
                            DownSampleSetChannelValues(sample, standardChannels!, calculatedChannels!, canChannels!, averagingType, true, initialHeading, ref headingValues, ref count);
                        }

                        previousSample = sample;
                        yield return newSample;
                    }
                    else
                    {
                        // A positionless sample between boundaries is ignored entirely, and count
                        // does not grow; only lastValue below still moves to its time.
                        if (!isNoSignalSample)
                        {
                            if (count == 0)
                            {
                                DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels!, canChannels!, false, ref count, ref initialHeading, ref headingValues);
                            }
                            else
                            {
                                DownSampleSetChannelValues(sample, standardChannels!, calculatedChannels!, canChannels!, averagingType, false, initialHeading, ref headingValues, ref count);
                            }
                        }
                    }

                    lastValue = utcChannel.Value;
                }
            }
        }

        /// <summary>
        /// Builds fresh channel objects for every group, so the returned sample is independent of
        /// the accumulators that are reseeded straight after.
        /// </summary>
        private static Sample DownSampleYieldResult(StandardChannels standardChannels, CalculatedChannels calculatedChannels, CanChannels canChannels)
        {
            var stdChs = new StandardChannels();
            stdChs.Channels = new List<MelmevoChannel>(standardChannels.Channels.Count);
            foreach (var item in standardChannels.Channels)
            {
                stdChs.Channels.Add(new MelmevoChannel(item.Name, item.Value, item.StandardChannel, item.Units));
            }

            var calcChs = new CalculatedChannels();
            foreach (var item in calculatedChannels.Channels)
            {
                calcChs.Channels.Add(new MelmevoChannel(item.Name, item.Value, item.StandardChannel, item.Units));
            }

            var canChs = new CanChannels();
            foreach (var item in canChannels.Channels)
            {
                canChs.Channels.Add(new MelmevoChannel(item.Name, item.Value, item.StandardChannel, item.Units));
            }

            var newSample = new Sample(stdChs, calcChs, canChs);
            return newSample;
        }

        /// <summary>
        /// Replaces each accumulator list rather than clearing it, so the lists take this sample's
        /// channels, order and size. With setToZero every value is 0 and count is unchanged,
        /// because DownSampleSetChannelValues adds the weighted first half. Without it the values
        /// are copied and the sample counts as one.
        /// </summary>
        private static void DownSampleAddInitialChannels(Sample sample, StandardChannels standardChannels, CalculatedChannels calculatedChannels, CanChannels canChannels, bool setToZero, ref int count, ref double initialHeading, ref List<double>? headingValues)
        {
            standardChannels.Channels = new List<MelmevoChannel>(sample.StandardChannels!.Channels.Count);
            foreach (var item in sample.StandardChannels.Channels)
            {
                if (item.StandardChannel == VBoxChannel.Heading)
                {
                    // This sample's heading becomes the reference that later headings are
                    // expressed as offsets from, and its own offset, 0, is recorded in the median
                    // list.
                    initialHeading = item.Value;
                    headingValues?.Add(0);
                }

                standardChannels.Channels.Add(setToZero ? new MelmevoChannel(item.Name, 0, item.StandardChannel, item.Units) : new MelmevoChannel(item.Name, item.Value, item.StandardChannel, item.Units));
            }

            calculatedChannels.Channels = new List<MelmevoChannel>(sample.CalculatedChannels!.Channels.Count);
            foreach (var item in sample.CalculatedChannels.Channels)
            {
                calculatedChannels.Channels.Add(setToZero ? new MelmevoChannel(item.Name, 0, item.StandardChannel, item.Units) : new MelmevoChannel(item.Name, item.Value, item.StandardChannel, item.Units));
            }

            canChannels.Channels = new List<MelmevoChannel>(sample.CanChannels!.Channels.Count);
            foreach (var item in sample.CanChannels.Channels)
            {
                canChannels.Channels.Add(setToZero ? new MelmevoChannel(item.Name, 0, item.StandardChannel, item.Units) : new MelmevoChannel(item.Name, item.Value, item.StandardChannel, item.Units));
            }

            if (!setToZero)
            {
                count += 1;
            }
        }

        private static void DownSampleSetChannelValues(Sample sample, StandardChannels standardChannels, CalculatedChannels calculatedChannels, CanChannels canChannels, AveragingType averagingType, bool isfirstOrLastSample, double initialHeading, ref List<double>? headingValues, ref int count)
        {
            // In weighted mode the first and last samples of a window add half their values,
            // giving trapezoidal weighting: a value of 8 adds 4 at a window edge and 8 elsewhere.
            // In Normal mode the multiplier is always 1.
            var weightIntervalMultiple = ((isfirstOrLastSample && averagingType == AveragingType.Weighted)) ? 2 : 1;
            // A group is merged only when the sample has exactly as many channels as the
            // accumulator. A mismatched group is skipped silently, yet count still grows at the
            // end.
            if (sample.StandardChannels!.Channels.Count == standardChannels.Channels.Count)
            {
                foreach (var sampleChannel in sample.StandardChannels.Channels)
                {
                    // Channels are matched by MelmevoChannel equality, and only the first match
                    // is updated; the break below exits after it.
                    foreach (var channel in standardChannels.Channels.Where(c => c.Equals(sampleChannel)))
                    {
                        switch (channel.StandardChannel)
                        {
                            case VBoxChannel.Heading:
                            {
                                // With None and no median list, the heading is simply replaced by
                                // the latest value in the else branch.
                                if (averagingType != AveragingType.None || headingValues != null)
                                {
                                    // Each heading is turned into an offset from initialHeading,
                                    // so averaging works on differences rather than raw compass
                                    // values near the 0/360 seam.
                                    var diff = AngleDegrees.DifferenceBetween(sampleChannel.Value, initialHeading, false);

                                    if (averagingType == AveragingType.Normal)
                                    {
                                        // When count is 1 the channel still holds the raw heading
                                        // copied by DownSampleAddInitialChannels, so the first
                                        // offset replaces it rather than adding to it. After that,
                                        // offsets are summed.
                                        channel.Value = count != 1 ? channel.Value + diff : diff;
                                    }
                                    else
                                    {
                                        // Weighted mode, or None with a median list, records the
                                        // offset for the median and adds offset / count to the
                                        // channel. For example, offset 6 at count 3 adds 2.
                                        headingValues?.Add(diff);
                                        var value = diff / count;
                                        // When offset / count is NaN, as with a zero offset at
                                        // count 0, the raw offset is added instead.
                                        channel.Value += double.IsNaN(value) ? diff : value;
                                    }
                                }
                                else
                                {
                                    channel.Value = sampleChannel.Value;
                                }

                                break;
                            }

                            default:
                            {
                                // With None, or for special channels, the accumulator takes the
                                // latest value rather than a sum.
                                if (averagingType == AveragingType.None || IsSpecialChannel(channel))
                                {
                                    channel.Value = sampleChannel.Value;
                                    break;
                                }

                                // Otherwise the value is added to the running sum, halved at
                                // window edges in weighted mode.
                                channel.Value += sampleChannel.Value / weightIntervalMultiple;
                                break;
                            }
                        }

                        break;
                    }
                }
            }

            if (sample.CalculatedChannels!.Channels.Count == calculatedChannels.Channels.Count)
            {
                foreach (var sampleChannel in sample.CalculatedChannels.Channels)
                {
                    foreach (var channel in calculatedChannels.Channels.Where(c => c.Equals(sampleChannel)))
                    {
                        switch (averagingType)
                        {
                            case AveragingType.None:
                                channel.Value = sampleChannel.Value;
                                break;
                            default:
                                // Calculated and CAN channels have no special cases: they are
                                // summed with the same edge weighting, or replaced when averaging
                                // is None.
                                channel.Value += sampleChannel.Value / weightIntervalMultiple;
                                break;
                        }

                        break;
                    }
                }
            }

            if (sample.CanChannels!.Channels.Count == canChannels.Channels.Count)
            {
                foreach (var sampleChannel in sample.CanChannels.Channels)
                {
                    foreach (var channel in canChannels.Channels.Where(c => c.Equals(sampleChannel)))
                    {
                        switch (averagingType)
                        {
                            case AveragingType.None:
                                channel.Value = sampleChannel.Value;
                                break;
                            default:
                                channel.Value += sampleChannel.Value / weightIntervalMultiple;
                                break;
                        }

                        break;
                    }
                }
            }

            // count grows once per merged sample, whichever groups were actually merged.
            count += 1;
        }

        /// <summary>
        /// upsamples a day selected data file to a new frequency.
        /// </summary>
        /// <param name="data">data to be samples</param>
        /// <param name="oldLogRateHz">frequency of original data.</param>
        /// <param name="newLogRateHz">frequency to be upsamepled to.</param>
        /// <returns>Enumerable collection of Sample</returns>
        /// <exception cref="ArgumentException">will fail if there is no UTC time channel in the standard channel information of the sample.</exception>
        public static IEnumerable<Sample> Upsample(IEnumerable<Sample> data, double oldLogRateHz, double newLogRateHz)
        {
            StandardChannels? standardChannels = null;
            CalculatedChannels? calculatedChannels = null;
            CanChannels? canChannels = null;
            // previousUtcTime and previousSample describe the sample yielded just before, and are
            // used to decide whether the next one follows on.
            var previousUtcTime = -1.0;
            Sample? previousSample = null;

            // Linear interpolation at fraction c/d from a to b. For example, a = 10, b = 20, c =
            // 2, d = 5 gives 14.
            double Interpolate(double a, double b, double c, double d) => a + (((b - a) * c) / d);
            List<MelmevoChannel> InterpolateChannels(List<MelmevoChannel> p, List<MelmevoChannel> c, double i, double d)
            {
                var r = new List<MelmevoChannel>(p.Count);
                // Each channel of the previous sample is paired with its equal in the current
                // sample. The result keeps the previous sample's channel order, name and units.
                p.ForEach(l => r.Add(new MelmevoChannel(l.Name, Interpolate(l.Value, c.Find(s => s.Equals(l)).Value, i, d), l.StandardChannel, l.Units)));
                return r;
            }

            foreach (var currentSample in data)
            {
                // Find Utc Time Channel
                var utcChannel = currentSample.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
                if (utcChannel == null)
                {
                    throw new ArgumentException("No UTC Channel found");
                }

                // The first sample only sets the state and is passed through unchanged.
                if (standardChannels == null)
                {
                    standardChannels = new StandardChannels();
                    calculatedChannels = new CalculatedChannels();
                    canChannels = new CanChannels();
                    previousUtcTime = utcChannel.Value;
                    previousSample = currentSample;

                    yield return previousSample;
                }
                else
                {
                    // The expected time is the previous time plus one old-rate interval, rounded
                    // to three decimals. For example, 12.3 at 10 Hz expects 12.4.
                    var expectedUtcTime = Math.Round(previousUtcTime + (1 / oldLogRateHz) % 86400, 3);
                    // Samples are inserted only between consecutive samples whose rounded times
                    // fit the old rate. After a gap or an irregular step, the current sample is
                    // yielded with nothing inserted before it.
                    if (Maths.Compare(Math.Round(utcChannel.Value, 3), expectedUtcTime, 1e-11) == ValueIs.Equals)
                    {
                        // divisor is the number of new steps per old step. 10 Hz to 50 Hz gives 5,
                        // inserting four samples at 1/5 to 4/5 of the way. 10 Hz to 25 Hz gives
                        // 2.5, inserting two samples at 0.4 and 0.8.
                        double divisor = newLogRateHz / oldLogRateHz;

                        for (var i = 1; i < divisor; i++)
                        {
                            // The time channel is interpolated linearly like any other standard
                            // channel, so inserted samples carry times between their neighbours.
                            standardChannels!.Channels = InterpolateChannels(
                                previousSample!.StandardChannels!.Channels,
                                currentSample!.StandardChannels!.Channels,
                                i,
                                divisor);
                            calculatedChannels!.Channels = InterpolateChannels(
                                previousSample!.CalculatedChannels!.Channels,
                                currentSample!.CalculatedChannels!.Channels,
                                i,
                                divisor);
                            canChannels!.Channels = InterpolateChannels(
                                previousSample!.CanChannels!.Channels,
                                currentSample!.CanChannels!.Channels,
                                i,
                                divisor);

                            // The Sample constructor copies each list, and the channels are new on
                            // every pass, so reassigning Channels on the next pass does not touch
                            // samples already yielded.
                            yield return new Sample(standardChannels, calculatedChannels, canChannels);
                        }
                    }

                    // The state moves on even after a gap, so interpolation resumes with the next
                    // pair that fits the old rate.
                    previousSample = currentSample;
                    previousUtcTime = utcChannel.Value;
                    yield return currentSample;
                }
            }
        }

        /// <summary>
        /// Adds calculated channels to the current sample.
        /// </summary>
        /// <param name="oldSample">The previous sample.</param>
        /// <param name="requiredCalculatedChannels">The required Calculated Channels</param>
        public void AddCalculatedChannels(Sample? oldSample, MelmevoDataFile.RequiredCalculatedChannel requiredCalculatedChannels)
        {
            // A sample can reach here with a null calculated group, for example one set through
            // the property or one from Clone; it is created so channels can be appended.
            if (this.CalculatedChannels == null)
            {
                this.CalculatedChannels = new CalculatedChannels();
            }

            // A zero flag set adds nothing. Each requested flag below adds its channel only when
            // the sample lacks it, so calling again does not duplicate channels.
            if (requiredCalculatedChannels != 0)
            {
                byte satellites; // satellites in view
                double speed = 0;
                double vertVelocity = 0;
                double utcTime; // Utc time seconds column
                double heading; // Heading degrees column
                double? elapsedTime = null; // Elapsed time in seconds column
                double? distance = null; // Elapsed distance in metres column
                double? longAcc; // Longitudinal acceleration in g column
                double? latAcc; // Lateral acceleration in g column
                double? combinedAcceleration; // Combined acceleration in g column
                double? vertAcc; // Vertical acceleration in g column

                // Values of calculated channels already on this sample come back non-null, which
                // both suppresses their recomputation and feeds the formulas below.
                GetChannelValues(this, out satellites, out speed, out vertVelocity, out utcTime, out heading, out elapsedTime, out distance, out longAcc, out latAcc, out combinedAcceleration, out vertAcc);

                byte osSatellites;
                double osSpeed;
                double osVertVelocity;
                double osUtcTime;
                double osHeading;
                double? osElapsedTime;
                double? osDistance;
                double? osLongAcc;
                double? osLatAcc;
                double? osCombinedAcceleration;
                double? osVertAcc;

                // A null oldSample yields zeros and nulls, so the first sample of a run is
                // calculated against a standing start at time 0.
                GetChannelValues(oldSample, out osSatellites, out osSpeed, out osVertVelocity, out osUtcTime, out osHeading, out osElapsedTime, out osDistance, out osLongAcc, out osLatAcc, out osCombinedAcceleration, out osVertAcc);

                double timeDifference = 0; // time since the previous sample in seconds
                // The time step is this sample's UTC time minus the previous one's. A negative
                // step, such as a rollover past midnight, is clamped to 0, and with no previous
                // sample it stays 0.
                if (oldSample != null)
                {
                    timeDifference = utcTime - osUtcTime;
                    if (timeDifference < 0)
                    {
                        timeDifference = 0;
                    }
                }

                if ((requiredCalculatedChannels & MelmevoDataFile.RequiredCalculatedChannel.Elapsedtime) == MelmevoDataFile.RequiredCalculatedChannel.Elapsedtime)
                {
                    if (!elapsedTime.HasValue)
                    {
                        // The first sample, and any sample whose previous one lacks elapsed time,
                        // starts the clock at 0. So does a sample with 0 satellites and UTC time
                        // 0.
                        if (oldSample == null)
                        {
                            this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.ElapsedTime, 0, DataSource.Resources.SecondsText));
                        }
                        else
                        {
                            if (!osElapsedTime.HasValue || (satellites == 0 && utcTime == 0))
                            {
                                this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.ElapsedTime, 0, DataSource.Resources.SecondsText));
                            }
                            else
                            {
                                // elapsedTime is assigned only on this path. After the zero
                                // branches above it stays null, so the acceleration and distance
                                // formulas below fall back to the UTC time step.
                                elapsedTime = (double)Calculate.ElapsedTime((TimeSeconds)osElapsedTime.Value, timeDifference, new DataNowAndThen(utcTime, osUtcTime), satellites, (SpeedKilometresPerHour)speed, (SpeedKilometresPerHour)2.5);
                                this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.ElapsedTime, elapsedTime.Value, DataSource.Resources.SecondsText));
                            }
                        }
                    }
                }

                if ((requiredCalculatedChannels & MelmevoDataFile.RequiredCalculatedChannel.LongitudinalAcceleration) == MelmevoDataFile.RequiredCalculatedChannel.LongitudinalAcceleration)
                {
                    if (!longAcc.HasValue)
                    {
                        if (oldSample == null)
                        {
                            // With no previous sample, the acceleration is taken from speed
                            // against 0 over timeDifference, which is 0 here.
                            longAcc = (double)Calculate.LongitudinalAcceleration(new DataNowAndThen(speed, 0), timeDifference);
                        }
                        else
                        {
                            // The elapsed-time difference is preferred as the time base when both
                            // samples have it; otherwise the clamped UTC step is used.
                            if (elapsedTime.HasValue && osElapsedTime.HasValue)
                            {
                                longAcc = (double)Calculate.LongitudinalAcceleration(new DataNowAndThen(speed, osSpeed), new DataNowAndThen(elapsedTime.Value, osElapsedTime.Value));
                            }
                            else
                            {
                                longAcc = (double)Calculate.LongitudinalAcceleration(new DataNowAndThen(speed, osSpeed), timeDifference);
                            }
                        }

                        this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.LongitudinalAcceleration, longAcc.Value, DataSource.Resources.AccelerationUnit_G));
                    }
                }

                // Distance is handled after longitudinal acceleration on purpose: a value computed
                // above for the same sample is passed in when present.
                if ((requiredCalculatedChannels & MelmevoDataFile.RequiredCalculatedChannel.Distance) == MelmevoDataFile.RequiredCalculatedChannel.Distance)
                {
                    if (!distance.HasValue)
                    {
                        double result;

                        // With no previous distance, whether at the first sample or when the
                        // previous sample never got one, distance restarts from 0 using speed
                        // against 0.
                        if (!osDistance.HasValue)
                        {
                            if (longAcc.HasValue)
                            {
                                result = (double)Calculate.Distance((DistanceMetres)0, new DataNowAndThen(speed, 0), timeDifference, (AccelerationG)longAcc.Value);
                            }
                            else
                            {
                                result = (double)Calculate.Distance((DistanceMetres)0, new DataNowAndThen(speed, 0), timeDifference);
                            }
                        }
                        else
                        {
                            if (longAcc.HasValue)
                            {
                                if (elapsedTime.HasValue && osElapsedTime.HasValue)
                                {
                                    result = (double)Calculate.Distance((DistanceMetres)osDistance.Value, new DataNowAndThen(speed, osSpeed), (elapsedTime.Value - osElapsedTime.Value), (AccelerationG)longAcc.Value);
                                }
                                else
                                {
                                    // This branch and the one without acceleration below use
                                    // utcTime − osUtcTime directly, not the clamped
                                    // timeDifference.
                                    result = (double)Calculate.Distance((DistanceMetres)osDistance.Value, new DataNowAndThen(speed, osSpeed), (utcTime - osUtcTime), (AccelerationG)longAcc.Value);
                                }
                            }
                            else
                            {
                                if (elapsedTime.HasValue && osElapsedTime.HasValue)
                                {
                                    result = (double)Calculate.Distance((DistanceMetres)osDistance.Value, new DataNowAndThen(speed, osSpeed), (elapsedTime.Value - osElapsedTime.Value));
                                }
                                else
                                {
                                    result = (double)Calculate.Distance((DistanceMetres)osDistance.Value, new DataNowAndThen(speed, osSpeed), (utcTime - osUtcTime));
                                }
                            }
                        }

                        this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.Distance, result, DataSource.Resources.DistanceUnit_Metres));
                    }
                }

                if ((requiredCalculatedChannels & MelmevoDataFile.RequiredCalculatedChannel.LateralAcceleration) == MelmevoDataFile.RequiredCalculatedChannel.LateralAcceleration)
                {
                    if (!latAcc.HasValue)
                    {
                        if (oldSample == null)
                        {
                            // With no previous sample the heading is compared with 0 at a speed of
                            // 0.
                            latAcc = (double)Calculate.LateralAcceleration(new DataNowAndThen(heading, 0), timeDifference, (SpeedKilometresPerHour)0);
                        }
                        else
                        {
                            latAcc = (double)Calculate.LateralAcceleration(new DataNowAndThen(heading, osHeading), timeDifference, (SpeedKilometresPerHour)speed);
                        }

                        this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.LateralAcceleration, latAcc.Value, DataSource.Resources.AccelerationUnit_G));
                    }
                }

                if ((requiredCalculatedChannels & MelmevoDataFile.RequiredCalculatedChannel.CombinedAcceleration) == MelmevoDataFile.RequiredCalculatedChannel.CombinedAcceleration)
                {
                    if (!combinedAcceleration.HasValue)
                    {
                        // The combined value is added only when both components are available,
                        // either present already or computed above. For example, lateral 0.3 g and
                        // longitudinal 0.4 g give √(0.09 + 0.16) = 0.5 g.
                        if (longAcc.HasValue && latAcc.HasValue)
                        {
                            this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.CombinedAcceleration, System.Math.Sqrt((latAcc.Value * latAcc.Value) + (longAcc.Value * longAcc.Value)), DataSource.Resources.AccelerationUnit_G));
                        }
                    }
                }

                if ((requiredCalculatedChannels & MelmevoDataFile.RequiredCalculatedChannel.VerticalAcceleration) == MelmevoDataFile.RequiredCalculatedChannel.VerticalAcceleration)
                {
                    if (!vertAcc.HasValue)
                    {
                        if (oldSample == null)
                        {
                            // Vertical acceleration follows the same pattern as longitudinal:
                            // vertical velocity against 0 at the first sample, and otherwise
                            // against the previous value over elapsed time or the UTC step.
                            vertAcc = (double)Calculate.VerticalAcceleration(new DataNowAndThen(vertVelocity, 0), timeDifference);
                        }
                        else
                        {
                            if (elapsedTime.HasValue && osElapsedTime.HasValue)
                            {
                                vertAcc = (double)Calculate.VerticalAcceleration(new DataNowAndThen(vertVelocity, osVertVelocity), new DataNowAndThen(elapsedTime.Value, osElapsedTime.Value));
                            }
                            else
                            {
                                vertAcc = (double)Calculate.VerticalAcceleration(new DataNowAndThen(vertVelocity, osVertVelocity), timeDifference);
                            }
                        }

                        this.CalculatedChannels.Channels.Add(new MelmevoChannel(DataSource.Resources.VerticalAcceleration, vertAcc.Value, DataSource.Resources.AccelerationUnit_G));
                    }
                }
            }
        }

        /// <summary>
        /// Method to add head and cross wind to list of Can Channels.
        /// </summary>
        /// <param name="windSpeedKmhChannel">Melmevo.DataSource.MelmevoChannel containing the wind speed in kmh.</param>
        /// <param name="windDirectionChannel">Melmevo.DataSource.MelmevoChannel containing the wind direction in degrees.</param>
        /// <param name="isDirectionOne">How to calculate the head and cross winds from the provided data.</param>
        /// <param name="headWindName">New CAN Channel name for HeadWind in kmh (default is HeadWind).</param>
        /// <param name="crossWindName">New CAN Channel name for CrossWind in kmh (default is CrossWind).</param>
        /// <param name="absoluteWindSpeedName">New CAN Channel name for AbsoluteWindSpeed (default is AbsoluteWindSpeed).</param>
        public void AddHeadAndCrossWind(MelmevoChannel windSpeedKmhChannel, MelmevoChannel windDirectionChannel, bool isDirectionOne, string headWindName = "HeadWind", string crossWindName = "CrossWind", string absoluteWindSpeedName = "AbsoluteWindSpeed")
        {
            double wind;
            double direction;
            double speed;
            // mult flips the sign convention: it negates the speed term in the head wind and the
            // whole cross wind term.
            var mult = isDirectionOne ? 1 : -1;
            // Vehicle speed comes from the standard speed channel. A missing speed, wind speed or
            // wind direction channel throws before anything is written.
            var nChannel = this.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);

            if (nChannel == null)
            {
                throw new ArgumentNullException("sample must contain speed information");
            }

            speed = nChannel.Value;

            nChannel = this.CanChannels!.Channels.Find(c => c.Equals(windSpeedKmhChannel));
            if (nChannel == null)
            {
                throw new ArgumentNullException("sample must contain wind speed information");
            }

            wind = nChannel.Value;

            nChannel = this.CanChannels.Channels.Find(c => c.Equals(windDirectionChannel));
            if (nChannel == null)
            {
                throw new ArgumentNullException("sample must contain wind direction information");
            }

            // The direction channel is read as degrees and converted to radians for Cos and Sin.
            direction = Maths.DegreeToRadian(nChannel.Value);

            // An existing output channel with the same name and "kmh" is updated in place, so
            // repeated calls on one sample do not add duplicates.
            var headWindChannel = this.CanChannels.Channels.Find(c => c.Equals(new MelmevoChannel(headWindName, 0, "kmh")));
            // For example, wind 20 at direction 0 and speed 50: with isDirectionOne the head wind
            // is 20 − 50 = −30, and without it 20 + 50 = 70.
            var headWindResult = (wind * Math.Cos(direction)) - (speed * mult);

            if (headWindChannel == null)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(headWindName, headWindResult, "kmh"));
            }
            else
            {
                headWindChannel.Value = headWindResult;
            }

            var crossWindChannel = this.CanChannels.Channels.Find(c => c.Equals(new MelmevoChannel(crossWindName, 0, "kmh")));
            // At direction 90° and wind 20 the cross wind is 20 with isDirectionOne, or −20
            // without it.
            var crossWindResult = (wind * Math.Sin(direction)) * mult;

            if (crossWindChannel == null)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(crossWindName, crossWindResult, "kmh"));
            }
            else
            {
                crossWindChannel.Value = crossWindResult;
            }

            var absoluteWindSpeedChannel = this.CanChannels.Channels.Find(c => c.Equals(new MelmevoChannel(absoluteWindSpeedName, 0, "kmh")));
            // The absolute value is the length of the head and cross wind pair. For example, head
            // −30 and cross 40 give 50.
            var absWindResult = Math.Sqrt((headWindResult * headWindResult) + (crossWindResult * crossWindResult));

            if (absoluteWindSpeedChannel == null)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(absoluteWindSpeedName, absWindResult, "kmh"));
            }
            else
            {
                absoluteWindSpeedChannel.Value = absWindResult;
            }
        }

        /// <summary>
        /// Method to add wheel slip channels calculated as Wheel speed in Km/h minus GPS speed (also in km/h), divided by GPS speed (also in km/h), times 100.
        /// </summary>
        /// <param name="wheelSpeeds">Array of wheel speed channels to use to calculate the wheel slip percentage.</param>
        /// <param name="wheelSpeedUnits">The Melmevo Wheel Speed Units (KMH, MPH, or MetersPerSecond).</param>
        /// <param name="channelPostFix">Post Fix to add to new CAN channels. (default is _slip).</param>
        public void AddWheelSlipPercentageChannels(MelmevoChannel[] wheelSpeeds, SpeedUnit wheelSpeedUnits = SpeedUnit.Kmh, string channelPostFix = "_slip")
        {
            // GPS speed is read from the standard speed channel. A missing speed channel, a null
            // array or an empty array throws before any channel is written.
            var nChannel = this.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);

            if (nChannel == null)
            {
                throw new ArgumentNullException("sample must contain speed information");
            }

            if (wheelSpeeds == null)
            {
                throw new ArgumentNullException("wheelSpeed cannot be null.");
            }

            if (wheelSpeeds.Length == 0)
            {
                throw new ArgumentException("wheelSpeed must contain at least one Melmevo.DataSource.MelmevoChannel.");
            }

            var gpsSpeed = nChannel.Value;

            foreach (var wheelSpeed in wheelSpeeds)
            {
                // The output channel is found by the wheel channel's name plus the postfix and
                // "%", and reused when it exists.
                var wheelSlip = this.CanChannels!.Channels.Find(c => c.Equals(new MelmevoChannel(wheelSpeed.Name + channelPostFix, 0, "%")));

                // Slip is computed when either speed exceeds the minimum and GPS speed is above
                // 0.0001, so the division below never uses a zero GPS speed. The threshold test
                // uses wheelSpeed.Value as given, in wheelSpeedUnits; only the formula converts it
                // to km/h.
                if ((wheelSpeed.Value > (double)SpeedConstants.MinimumSpeedKilometresPerHour || gpsSpeed > (double)SpeedConstants.MinimumSpeedKilometresPerHour) && (gpsSpeed) > 0.0001)
                {
                    if (wheelSlip == null)
                    {
                        // For example, a wheel at 55 km/h with GPS at 50 km/h gives (55 − 50) / 50
                        // × 100 = 10 %.
                        this.CanChannels.Channels.Add(new MelmevoChannel(wheelSpeed.Name + channelPostFix, ((GpsUnitsConverter.SpeedUserUnitsToKmh(wheelSpeed.Value, wheelSpeedUnits) - gpsSpeed) / gpsSpeed) * 100, "%"));
                    }
                    else
                    {
                        wheelSlip.Value = ((GpsUnitsConverter.SpeedUserUnitsToKmh(wheelSpeed.Value, wheelSpeedUnits) - gpsSpeed) / gpsSpeed) * 100;
                    }
                }
                else
                {
                    // Below the speed threshold the slip is written as 0 rather than left out, so
                    // the channel exists on every sample processed.
                    if (wheelSlip == null)
                    {
                        this.CanChannels.Channels.Add(new MelmevoChannel(wheelSpeed.Name + channelPostFix, 0, "%"));
                    }
                    else
                    {
                        wheelSlip.Value = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds Force Channel
        /// F = ma
        /// </summary>
        /// <param name="acceleration">Acceleration</param>
        /// <param name="accelerationUnits">Acceleration Units</param>
        /// <param name="mass">Mass</param>
        /// <param name="massUnits">Mass Units</param>
        public void AddForceChannel(double acceleration, AccelerationUnit accelerationUnits, double mass, MassUnit massUnits)
        {
            // The output channel is matched by the name and units of ForceChannel and updated in
            // place when present.
            var forceChannel = this.CanChannels!.Channels.Find(c => c.Equals(new MelmevoChannel(ForceChannel.Name, 0, ForceChannel.Units)));

            if (forceChannel != null)
            {
                // Mass is converted to kilograms and acceleration to m/s² by way of g, giving
                // newtons. For example, 1000 kg at 2 m/s² gives 2000 N.
                forceChannel.Value = GpsUnitsConverter.MassUserUnitsToKilogram(mass, massUnits) * GpsUnitsConverter.AccelerationGToUserUnits(GpsUnitsConverter.AccelerationUserUnitsToG(acceleration, accelerationUnits), AccelerationUnit.MetersPerSecondSquared);
            }
            else
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(ForceChannel.Name, GpsUnitsConverter.MassUserUnitsToKilogram(mass, massUnits) * GpsUnitsConverter.AccelerationGToUserUnits(GpsUnitsConverter.AccelerationUserUnitsToG(acceleration, accelerationUnits), AccelerationUnit.MetersPerSecondSquared), ForceChannel.Units));
            }
        }

        /// <summary>
        /// Adds Radius of Turn channel to CAN params
        /// </summary>
        /// <param name="yawRateChannel">Melmevo.DataSource.MelmevoChannel for yaw rate channel</param>
        /// <param name="smoothedCalculatedYawRateInDegreePerSecond">If Yaw Rate Channel is null, the smoothed calculated yaw rate</param>
        /// <param name="channelName">Name of new CAN Channel</param>
        /// <param name="maximumTurnRadiusMetres">Maximum Turn Radius in metres</param>
        public void AddRadiusOfTurnChannel(MelmevoChannel? yawRateChannel = null, double? smoothedCalculatedYawRateInDegreePerSecond = null, string channelName = "Radius of turn", double maximumTurnRadiusMetres = 1000.0)
        {
            var gpsSpeedChannel = this.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
            // radiusOfTurn stays a raw, possibly signed value until the clamp; only its absolute
            // value is stored.
            double radiusOfTurn = 0;
            if (gpsSpeedChannel == null)
            {
                throw new ArgumentNullException("sample must contain speed information");
            }

            if (yawRateChannel is null)
            {
                if (smoothedCalculatedYawRateInDegreePerSecond is null)
                {
                    // With neither a yaw rate channel nor a smoothed yaw rate, the radius is NaN.
                    // NaN passes the clamp unchanged and is stored as NaN.
                    radiusOfTurn = double.NaN;
                }
                else
                {
                    var gpsSpeed = this.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value;
                    var gpsSpeedms = gpsSpeed * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    // The smoothed rate is in degrees per second: 360 / rate is the seconds per
                    // full turn, times speed gives the circumference, and dividing by 2π gives the
                    // radius. For example, 10 m/s at 5.73 °/s gives about 100 m. A rate of 0 gives
                    // infinity, which the clamp caps.
                    radiusOfTurn = Math.Abs((360 / smoothedCalculatedYawRateInDegreePerSecond.Value) * gpsSpeedms / 2 / Math.PI);
                }
            }
            else
            {
                var yawRate = yawRateChannel.Value;
                // The condition converts to radians when the units equal "degrees", "degrees/s",
                // "degree/s" or "degree" ignoring case, or exactly "°" or "°/s". Any other unit
                // text leaves the value unchanged.
                if (!(!string.Equals(yawRateChannel.Units, "degrees", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(yawRateChannel.Units, "degrees/s", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(yawRateChannel.Units, "degree/s", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(yawRateChannel.Units, "degree", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(yawRateChannel.Units, "°"))
                    || string.Equals(yawRateChannel.Units, "°/s"))
                {
                    yawRate = Maths.DegreeToRadian(yawRate);
                }

                // Radius is speed in m/s divided by yaw rate. For example, 10 m/s at 0.1 rad/s
                // gives 100 m, and a zero yaw rate gives infinity, capped below.
                radiusOfTurn = gpsSpeedChannel.Value * SpeedConstants.KilometresPerHourToMetresPerSecond / yawRate;
            }

            // Radii beyond the limit, including infinite ones from a zero yaw rate, are replaced
            // by the limit: 1000 m by default.
            if (Math.Abs(radiusOfTurn) > maximumTurnRadiusMetres)
            {
                radiusOfTurn = maximumTurnRadiusMetres;
            }

            // The output channel is found by name alone and updated in place when present.
            var radiusOfTurnChannel = this.CanChannels!.Channels.Find(c => c.Name == channelName);
            if (radiusOfTurnChannel == null)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(channelName, Math.Abs(radiusOfTurn), "m"));
            }
            else
            {
                radiusOfTurnChannel.Value = Math.Abs(radiusOfTurn);
            }
        }

        /// <summary>
        /// Called to generate rate of change CAN Channels.
        /// </summary>
        /// <param name="currentData">Melmevo.DataSource.MelmevoChannel for current data.</param>
        /// <param name="oldData">melmevo.DataSource.MelmevoChannel for old data.</param>
        /// <param name="sampleRateHz">Sample rate in Hz.</param>
        /// <param name="channelPostFix">Post Fix to add to new CAN channels. (default is _rate).</param>
        /// <param name="unitType">ParameterUnitType of the CAN chanel. (one of None, Speed, Time, or Pressure) (default is Melmevo.Core.ParameterUnitType.Regular.)</param>
        /// <param name="newChannelUnit">CAN Channel unit type to override automatic lookup (example: Speed = m/s, not km/h</param>
        public void AddRateOfChangeChannel(MelmevoChannel currentData, MelmevoChannel oldData, double sampleRateHz, string channelPostFix = "_rate", ParameterUnitType unitType = ParameterUnitType.Regular, string? newChannelUnit = null)
        {
            if (currentData == null)
            {
                throw new ArgumentException("currentSample cannot be null.");
            }

            double result = 0;
            // The default unit is the source unit per second, for example "m" becomes "m/s". The
            // Speed case below overrides it, even when newChannelUnit is given.
            var newUnits = newChannelUnit ?? currentData.Units + "/s";

            // A null oldData leaves the rate at 0. A non-null oldData that is not the same channel
            // as currentData throws.
            if (oldData != null)
            {
                if (currentData.Equals(oldData))
                {
                    if (unitType == ParameterUnitType.Speed)
                    {
                        newUnits = "m/s²";
                        // Speeds are converted from km/h to m/s before differencing, so the result
                        // is in m/s². For example, 36 to 39.6 km/h at 10 Hz gives (10 − 11)
                        // reversed, that is (11 − 10) × 10 = 10 m/s².
                        result = (GpsUnitsConverter.SpeedKmhToUserUnits(currentData.Value, SpeedUnit.MetersPerSecond) - GpsUnitsConverter.SpeedKmhToUserUnits(oldData.Value, SpeedUnit.MetersPerSecond)) * sampleRateHz;
                    }
                    else
                    {
                        // The difference is multiplied by the rate, which is the same as dividing
                        // by the sample period. For example, 10 to 12 at 10 Hz gives 20 units per
                        // second.
                        result = (currentData.Value - oldData.Value) * sampleRateHz;
                    }
                }
                else
                {
                    throw new ArgumentException("currentData and oldData do not relate to the same channel");
                }
            }

            // The lookup includes the resolved units, so a later call with different units adds a
            // second channel of the same name rather than updating the first.
            var nChannel = this.CanChannels!.Channels.Find(c => c.Equals(new MelmevoChannel(currentData.Name + channelPostFix, 0, newUnits)));

            if (nChannel == null)
            {
                this.CanChannels.Channels.Add(new MelmevoChannel(currentData.Name + channelPostFix, result, newUnits));
            }
            else
            {
                nChannel.Value = result;
            }
        }

        /// <summary>
        /// Clones the Sample.
        /// </summary>
        /// <returns>Clone of Sample.</returns>
        public Sample Clone()
        {
            // Every channel is rebuilt with the same name, value, standard key and units, so
            // changing the clone's values does not touch this sample. A null group stays null in
            // the clone.
            var newSample = new Sample();

            if (this.StandardChannels is null)
            {
                newSample.StandardChannels = null;
            }
            else
            {
                foreach (var ch in this.StandardChannels.Channels)
                {
                    newSample.StandardChannels!.Channels.Add(new MelmevoChannel(ch.Name, ch.Value, ch.StandardChannel, ch.Units));
                }
            }

            if (this.CanChannels is null)
            {
                newSample.CanChannels = null;
            }
            else
            {
                foreach (var ch in this.CanChannels.Channels)
                {
                    newSample.CanChannels!.Channels.Add(new MelmevoChannel(ch.Name, ch.Value, ch.StandardChannel, ch.Units));
                }
            }

            if (this.CalculatedChannels is null)
            {
                newSample.CalculatedChannels = null;
            }
            else
            {
                foreach (var ch in this.CalculatedChannels.Channels)
                {
                    newSample.CalculatedChannels!.Channels.Add(new MelmevoChannel(ch.Name, ch.Value, ch.StandardChannel, ch.Units));
                }
            }

            return newSample;
        }

        /// <summary>
        /// Gets a list containing the running sum of headings, which have been smoothed by the specified smoothBy value.
        /// </summary>
        /// <param name="samples">Samples to retrieve heading from.</param>
        /// <param name="smoothBy">Value by which to smooth the sample.</param>
        /// <param name="speedChannelIndex">Index of the speed channel in each of the samples.</param>
        /// <param name="zeroSpeedKmh">Km/h to assume as zero speed.</param>
        /// <returns>List containing all the heading values.</returns>
        private static List<double>? GetSmoothedHeading(IEnumerable<Sample> samples, int smoothBy, int speedChannelIndex, double zeroSpeedKmh = 0)
        {
            // Produces an unwrapped running heading: the first sample contributes 0 and each later
            // sample adds its change, so the list tracks total turning rather than compass values.
            List<double>? result = null;
            var headingChannelIndex = -1;
            double previousHeading = 0;
            double change = 0;

            // A speedChannelIndex of −1 returns null without reading any sample; an empty sequence
            // also returns null.
            if (speedChannelIndex != -1)
            {
                foreach (var s in samples)
                {
                    if (headingChannelIndex == -1)
                    {
                        // The heading's index is found once, from the first sample, and reused for
                        // every later sample, so all samples must share that channel layout.
                        headingChannelIndex = s.StandardChannels!.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.Heading);
                        previousHeading = s.StandardChannels.Channels[headingChannelIndex].Value;
                        result = new List<double>();
                        result.Add(0);
                    }
                    else
                    {
                        change = s.StandardChannels!.Channels[headingChannelIndex].Value - previousHeading;

                        // Each change is wrapped into −180…180 so crossing north counts as a small
                        // turn. For example, 350 to 10 gives −340, corrected to +20.
                        if (change > 180)
                        {
                            change -= 360;
                        }

                        if (change < -180)
                        {
                            change += 360;
                        }

                        // Below zeroSpeedKmh the change is set to 0, so heading noise while
                        // stationary does not add up. The previous heading still moves on, so the
                        // next change is measured from the latest reading.
                        if (s.StandardChannels.Channels[speedChannelIndex].Value < zeroSpeedKmh)
                        {
                            change = 0;
                        }

                        previousHeading = s.StandardChannels.Channels[headingChannelIndex].Value;
                        result!.Add(result[result.Count - 1] + change);
                    }
                }
            }

            // The running sum is smoothed with a window of smoothBy before being returned.
            return result == null ? result : Maths.WindowSmooth(result, smoothBy);
        }

        /// <summary>
        /// Gets a string of the natural channel name.
        /// </summary>
        /// <param name="channel">Channel being refered to.</param>
        /// <returns>Caption, i.e. OuterRearRight => Outer Rear Right.</returns>
        public static string GetStandardChannelName(VBoxChannel channel)
        {
            // A cached name is returned without taking the lock.
            if (StandardChannelNames.Keys.Contains(channel))
                return StandardChannelNames[channel];

            // The check is repeated inside the lock, so two threads that both missed the cache do
            // not both call Add, which would throw on the duplicate key.
            lock (locker)
            {
                if (StandardChannelNames.Keys.Contains(channel))
                    return StandardChannelNames[channel];

                // The localised text is computed once per channel value and kept for every later
                // call.
                var result = channel.LocalisedString(false);
                StandardChannelNames.Add(channel, result);

                return result;
            }
        }

        /// <summary>
        /// Gets a string of the natural channel name.
        /// </summary>
        /// <param name="channel">Channel being refered to.</param>
        /// <returns>Caption, i.e. OuterRearRight => Outer Rear Right.</returns>
        public static string GetStandardChannelName(VBoxChannel2 channel)
        {
            if (StandardChannelNames2.Keys.Contains(channel))
                return StandardChannelNames2[channel];

            lock (locker)
            {
                if (StandardChannelNames2.Keys.Contains(channel))
                    return StandardChannelNames2[channel];

                var result = channel.LocalisedString(false);
                StandardChannelNames2.Add(channel, result);

                return result;
            }
        }

        /// <summary>
        /// Gets various channel values from the sample.
        /// </summary>
        /// <param name="sample">Sample to be examined.</param>
        /// <param name="satellites">see Description.</param>
        /// <param name="speed">see Description.</param>
        /// <param name="vertVelocity">see Description.</param>
        /// <param name="utcTime">see Description.</param>
        /// <param name="heading">see Description.</param>
        /// <param name="elapsedTime">see Description.</param>
        /// <param name="distance">see Description.</param>
        /// <param name="longAcc">see Description.</param>
        /// <param name="latAcc">see Description.</param>
        /// <param name="combinedAcceleration">see Description.</param>
        /// <param name="vertAcc">see Description.</param>
        private void GetChannelValues(Sample? sample, out byte satellites, out double speed, out double vertVelocity, out double utcTime, out double heading, out double? elapsedTime, out double? distance, out double? longAcc, out double? latAcc, out double? combinedAcceleration, out double? vertAcc)
        {
            // Every output starts at 0 or null, so a null sample, or a missing channel, reads as 0
            // for the direct values and as absent for the calculated ones.
            satellites = 0;
            speed = 0;
            vertVelocity = 0;
            heading = 0;
            utcTime = 0;

            elapsedTime = null;
            distance = null;
            latAcc = null;
            longAcc = null;
            combinedAcceleration = null;
            vertAcc = null;

            if (sample != null)
            {
                var channel = sample.StandardChannels!.Channels.Find(c => c.StandardChannel == VBoxChannel.Satellites);
                if (channel != null)
                {
                    // The satellite count is cast to byte, which drops any fraction, for example
                    // from an averaged sample.
                    satellites = (byte)channel.Value;
                }

                channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                if (channel != null)
                {
                    speed = channel.Value;
                    // Speeds below the minimum GPS speed are treated as 0, so standing noise does
                    // not feed the acceleration, elapsed time and distance formulas.
                    if (speed < (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                    {
                        speed = 0;
                    }
                }

                channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.VerticalVelocity);
                if (channel != null)
                    vertVelocity = channel.Value;

                channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
                if (channel != null)
                {
                    utcTime = channel.Value;
                }

                channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading);
                if (channel != null)
                {
                    heading = channel.Value;
                }

                if (sample.CalculatedChannels != null)
                {
                    // Calculated channels are found by equality with a template of the same
                    // resource name and unit that AddCalculatedChannels uses when adding them.
                    channel = sample.CalculatedChannels.Channels.Find(c => c.Equals(new MelmevoChannel(DataSource.Resources.ElapsedTime, 0, DataSource.Resources.SecondsText)));
                    if (channel != null)
                    {
                        elapsedTime = channel.Value;
                    }

                    channel = sample.CalculatedChannels.Channels.Find(c => c.Equals(new MelmevoChannel(DataSource.Resources.Distance, 0, DataSource.Resources.DistanceUnit_Metres)));
                    if (channel != null)
                    {
                        distance = channel.Value;
                    }

                    channel = sample.CalculatedChannels.Channels.Find(c => c.Equals(new MelmevoChannel(DataSource.Resources.LongitudinalAcceleration, 0, DataSource.Resources.AccelerationUnit_G)));
                    if (channel != null)
                    {
                        longAcc = channel.Value;
                    }

                    channel = sample.CalculatedChannels.Channels.Find(c => c.Equals(new MelmevoChannel(DataSource.Resources.LateralAcceleration, 0, DataSource.Resources.AccelerationUnit_G)));
                    if (channel != null)
                    {
                        latAcc = channel.Value;
                    }

                    channel = sample.CalculatedChannels.Channels.Find(c => c.Equals(new MelmevoChannel(DataSource.Resources.CombinedAcceleration, 0, DataSource.Resources.AccelerationUnit_G)));
                    if (channel != null)
                    {
                        combinedAcceleration = channel.Value;
                    }

                    channel = sample.CalculatedChannels.Channels.Find(c => c.Equals(new MelmevoChannel(DataSource.Resources.VerticalAcceleration, 0, DataSource.Resources.AccelerationUnit_G)));
                    if (channel != null)
                    {
                        vertAcc = channel.Value;
                    }
                }
            }
        }

        /// <summary>
        /// These channels hold counts, flags, indexes or time. Downsampling copies their latest
        /// value instead of summing and dividing, so an averaged sample never shows, for example,
        /// 7.5 satellites or a fractional file index.
        /// </summary>
        private static bool IsSpecialChannel(MelmevoChannel channel) => channel.StandardChannel == VBoxChannel.Time || channel.StandardChannel == VBoxChannel.Satellites || channel.StandardChannel == VBoxChannel.GpsSatellites || channel.StandardChannel == VBoxChannel.GlonassSatellites || channel.StandardChannel == VBoxChannel.SolutionType || channel.StandardChannel == VBoxChannel.VideoFileName || channel.StandardChannel == VBoxChannel.BrakeTrigger || channel.StandardChannel == VBoxChannel.WavFileIndex;
    }
}
