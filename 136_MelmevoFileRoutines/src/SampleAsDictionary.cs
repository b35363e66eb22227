using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using CanData = Melmevo.FileRoutines.MelmevoDataFile.File.CanData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Represents a sample as a dictionary.
    /// </summary>
    public class SampleAsDictionary
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleAsDictionary"/> class.
        /// </summary>
        public SampleAsDictionary(Dictionary<VBoxChannel, double> standardChannels, Dictionary<string, double> calculatedChannels, Dictionary<string, double> canChannels)
        {
            StandardChannels = standardChannels;
            CalculatedChannels = calculatedChannels;
            CanChannels = canChannels;
        }
        #endregion

        #region Public Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleAsDictionary"/> class from the data file.
        /// </summary>
        /// <param name="data">The data from which to extract the properties.</param>
        /// <param name="index">If <paramref name="data"/> represents all samples, this parameter tells use which sample to convert.</param>
        /// <param name="removeDataAfterReading">if set to <c>true</c> then as data is read in, it is removed from the data.</param>
        /// <param name="populateUnits">if set to <c>true</c> would retrieve units for CAN channels in addition to values.</param>
        public SampleAsDictionary(MelmevoDataFile.ParsedData data, int index, bool removeDataAfterReading = false, bool populateUnits = false)
        {
            //create new dictionary objects
            StandardChannels = new Dictionary<VBoxChannel, double>();
            CalculatedChannels = new Dictionary<string, double>();
            CanChannels = new Dictionary<string, double>();
            // Unit dictionaries exist only when populateUnits is true, and they are null
            // otherwise.
            if (populateUnits)
            {
                CalculatedChannelUnits = new Dictionary<string, string>();
                CanChannelUnits = new Dictionary<string, string>();
            }

            //try and populate all standard channels
            if (data.Data.Satellites != null && data.Data.Satellites.Count > index)
            {
                // Satellite counts are cut to a byte before storing. Other flags are cut to int.
                StandardChannels.Add(VBoxChannel.Satellites, (byte)data.Data.Satellites[index]);
                if (removeDataAfterReading)
                {
                    // Removing the item shifts later items down. Callers that remove as they read
                    // would normally keep passing index 0.
                    data.Data.Satellites.RemoveAt(index);
                }
            }

            if (data.Data.GpsSatellites != null && data.Data.GpsSatellites.Count > index)
            {
                StandardChannels.Add(VBoxChannel.GpsSatellites, (byte)data.Data.GpsSatellites[index]);
                if (removeDataAfterReading)
                {
                    data.Data.GpsSatellites.RemoveAt(index);
                }
            }

            if (data.Data.GlonassSatellites != null && data.Data.GlonassSatellites.Count > index)
            {
                StandardChannels.Add(VBoxChannel.GlonassSatellites, (byte)data.Data.GlonassSatellites[index]);
                if (removeDataAfterReading)
                {
                    data.Data.GlonassSatellites.RemoveAt(index);
                }
            }

            if (data.Data.BrakeTrigger != null && data.Data.BrakeTrigger.Count > index)
            {
                StandardChannels.Add(VBoxChannel.BrakeTrigger, (int)data.Data.BrakeTrigger[index]);
                if (removeDataAfterReading)
                {
                    data.Data.BrakeTrigger.RemoveAt(index);
                }
            }

            if (data.Data.Dgps != null && data.Data.Dgps.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Dgps, (int)data.Data.Dgps[index]);
                if (removeDataAfterReading)
                {
                    data.Data.Dgps.RemoveAt(index);
                }
            }

            if (data.Data.WavFile != null && data.Data.WavFile.Count > index)
            {
                StandardChannels.Add(VBoxChannel.WavFileIndex, (int)data.Data.WavFile[index]);
                if (removeDataAfterReading)
                {
                    data.Data.WavFile.RemoveAt(index);
                }
            }

            if (data.Data.DualAntenna != null && data.Data.DualAntenna.Count > index)
            {
                StandardChannels.Add(VBoxChannel.DualAntenna, (int)data.Data.DualAntenna[index]);
                if (removeDataAfterReading)
                {
                    data.Data.DualAntenna.RemoveAt(index);
                }
            }

            if (data.Data.UtcTime != null && data.Data.UtcTime.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Time, data.Data.UtcTime[index]);
                if (removeDataAfterReading)
                {
                    data.Data.UtcTime.RemoveAt(index);
                }
            }

            if (data.Data.LatitudeMinutes != null && data.Data.LatitudeMinutes.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Latitude, data.Data.LatitudeMinutes[index]);
                if (removeDataAfterReading)
                {
                    data.Data.LatitudeMinutes.RemoveAt(index);
                }
            }

            if (data.Data.LongitudeMinutes != null && data.Data.LongitudeMinutes.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Longitude, data.Data.LongitudeMinutes[index]);
                if (removeDataAfterReading)
                {
                    data.Data.LongitudeMinutes.RemoveAt(index);
                }
            }

            if (data.Data.SpeedKilometresPerHour != null && data.Data.SpeedKilometresPerHour.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Speed, data.Data.SpeedKilometresPerHour[index]);
                if (removeDataAfterReading)
                {
                    data.Data.SpeedKilometresPerHour.RemoveAt(index);
                }
            }

            if (data.Data.Heading != null && data.Data.Heading.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Heading, data.Data.Heading[index]);
                if (removeDataAfterReading)
                {
                    data.Data.Heading.RemoveAt(index);
                }
            }

            if (data.Data.HeightMetres != null && data.Data.HeightMetres.Count > index)
            {
                StandardChannels.Add(VBoxChannel.Height, data.Data.HeightMetres[index]);
                if (removeDataAfterReading)
                {
                    data.Data.HeightMetres.RemoveAt(index);
                }
            }

            if (data.Data.SpeedQualityKilometresPerHour != null && data.Data.SpeedQualityKilometresPerHour.Count > index)
            {
                StandardChannels.Add(VBoxChannel.SpeedQuality, data.Data.SpeedQualityKilometresPerHour[index]);
                if (removeDataAfterReading)
                {
                    data.Data.SpeedQualityKilometresPerHour.RemoveAt(index);
                }
            }

            if (data.Data.VerticalVelocityKilometresPerHour != null && data.Data.VerticalVelocityKilometresPerHour.Count > index)
            {
                StandardChannels.Add(VBoxChannel.VerticalVelocity, data.Data.VerticalVelocityKilometresPerHour[index]);
                if (removeDataAfterReading)
                {
                    data.Data.VerticalVelocityKilometresPerHour.RemoveAt(index);
                }
            }

            if (data.Data.TriggerEventTimeSeconds != null && data.Data.TriggerEventTimeSeconds.Count > index)
            {
                StandardChannels.Add(VBoxChannel.TriggerTimeSec, data.Data.TriggerEventTimeSeconds[index]);
                if (removeDataAfterReading)
                {
                    data.Data.TriggerEventTimeSeconds.RemoveAt(index);
                }
            }

            if (data.Data.GpsLongitudinalAcceleration != null && data.Data.GpsLongitudinalAcceleration.Count > index)
            {
                StandardChannels.Add(VBoxChannel.LongAccelerationG, (double)data.Data.GpsLongitudinalAcceleration[index]);
                if (removeDataAfterReading)
                {
                    data.Data.GpsLongitudinalAcceleration.RemoveAt(index);
                }
            }

            if (data.Data.GpsLateralAcceleration != null && data.Data.GpsLateralAcceleration.Count > index)
            {
                StandardChannels.Add(VBoxChannel.LatAccelerationG, (double)data.Data.GpsLateralAcceleration[index]);
                if (removeDataAfterReading)
                {
                    data.Data.GpsLateralAcceleration.RemoveAt(index);
                }
            }

            if (data.Data.SolutionType != null && data.Data.SolutionType.Count > index)
            {
                StandardChannels.Add(VBoxChannel.SolutionType, (int)data.Data.SolutionType[index]);
                if (removeDataAfterReading)
                {
                    data.Data.SolutionType.RemoveAt(index);
                }
            }

            if (data.Data.AviFiles != null && data.Data.AviFiles.SyncTime != null && data.Data.AviFiles.SyncTime.Count > index)
            {
                StandardChannels.Add(VBoxChannel.WebcamSyncTime, (int)data.Data.AviFiles.SyncTime[index]);
                if (removeDataAfterReading)
                {
                    data.Data.AviFiles.SyncTime.RemoveAt(index);
                }
            }

            if (data.Data.AviFiles != null && data.Data.AviFiles.FileIndex != null && data.Data.AviFiles.FileIndex.Count > index)
            {
                StandardChannels.Add(VBoxChannel.WebcamFileIndex, (int)data.Data.AviFiles.FileIndex[index]);
                if (removeDataAfterReading)
                {
                    data.Data.AviFiles.FileIndex.RemoveAt(index);
                }
            }

            //try and populate all calculated channels
            if (data.CalculatedData != null)
            {
                if (data.CalculatedData.DistanceMetres != null && data.CalculatedData.DistanceMetres.Count > index)
                {
                    CalculatedChannels.Add(DataSource.Resources.Distance, data.CalculatedData.DistanceMetres[index]);
                    if (populateUnits) CalculatedChannelUnits.Add(DataSource.Resources.Distance, DataSource.Resources.DistanceUnit_Metres);
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.DistanceMetres.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.ElapsedTimeSeconds != null && data.CalculatedData.ElapsedTimeSeconds.Count > index)
                {
                    CalculatedChannels.Add(DataSource.Resources.ElapsedTime, data.CalculatedData.ElapsedTimeSeconds[index]);
                    if (populateUnits) CalculatedChannelUnits.Add(DataSource.Resources.ElapsedTime, DataSource.Resources.SecondsText);
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.ElapsedTimeSeconds.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.CombinedAcceleration != null && data.CalculatedData.CombinedAcceleration.Count > index)
                {
                    CalculatedChannels.Add(DataSource.Resources.CombinedAcceleration, data.CalculatedData.CombinedAcceleration[index]);
                    if (populateUnits) CalculatedChannelUnits.Add(DataSource.Resources.CombinedAcceleration, DataSource.Resources.AccelerationUnit_G);
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.CombinedAcceleration.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.LateralAcceleration != null && data.CalculatedData.LateralAcceleration.Count > index)
                {
                    CalculatedChannels.Add(DataSource.Resources.LateralAcceleration, data.CalculatedData.LateralAcceleration[index]);
                    if (populateUnits) CalculatedChannelUnits.Add(DataSource.Resources.LateralAcceleration, DataSource.Resources.AccelerationUnit_G);
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.LateralAcceleration.RemoveAt(index);
                    }
                }

                if (data.CalculatedData.LongitudinalAcceleration != null && data.CalculatedData.LongitudinalAcceleration.Count > index)
                {
                    CalculatedChannels.Add(DataSource.Resources.LongitudinalAcceleration, data.CalculatedData.LongitudinalAcceleration[index]);
                    if (populateUnits) CalculatedChannelUnits.Add(DataSource.Resources.LongitudinalAcceleration, DataSource.Resources.AccelerationUnit_G);
                    if (removeDataAfterReading)
                    {
                        data.CalculatedData.LongitudinalAcceleration.RemoveAt(index);
                    }
                }
            }

            if (data.Data.Can != null)
            {
                foreach (CanData canData in data.Data.Can)
                {
                    // The first CAN channel with a given name wins. Later duplicates and unnamed
                    // channels are ignored.
                    if (string.IsNullOrEmpty(canData.Name) || CanChannels.ContainsKey(canData.Name))
                    {
                        continue;
                    }

                    // CAN channels shorter than the index get NaN, so every named channel appears
                    // in every sample.
                    if (canData.Data.Count > index)
                    {
                        CanChannels[canData.Name] = canData.Data[index];
                        if (removeDataAfterReading)
                        {
                            canData.Data.RemoveAt(index);
                        }
                    }
                    else
                    {
                        // NaN carries into sums, so any averaged period containing it becomes NaN.
                        CanChannels[canData.Name] = double.NaN;
                    }

                    if (populateUnits && !CanChannelUnits.ContainsKey(canData.Name)) CanChannelUnits[canData.Name] = canData.Units;
                }
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the dictionary of all channel values for Standard channels.
        /// </summary>
        public Dictionary<VBoxChannel, double> StandardChannels { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of all channel values for Calculated channels.
        /// </summary>
        public Dictionary<string, double> CalculatedChannels { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of all channel units for Calculated channels.
        /// </summary>
        internal Dictionary<string, string> CalculatedChannelUnits { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of all channel values for Can channels.
        /// </summary>
        public Dictionary<string, double> CanChannels { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of all channel units for Can channels.
        /// </summary>
        internal Dictionary<string, string> CanChannelUnits { get; set; }
        #endregion

        #region Downsample via Real Time
        /// <summary>
        /// For completeness sake if someone is downsampling via Real Time.
        /// This may not return a sample even if <paramref name="requiredSampleRateHz" /> is satisfied because multiple samples may be averaged together
        /// until the correct sampling rate has now been achieved.
        /// This should be called in order with each data file.  Only if this function returns a valid <see cref="SampleAsDictionary" /> should it be processed;
        /// The variables: <paramref name="standardChannels" />, <paramref name="calculatedChannels" />, <paramref name="canChannels" />, <paramref name="oldUtcTime" />,
        /// <paramref name="initialHeading" />, <paramref name="count" />, <paramref name="compareValue" />, <paramref name="lastValue" /> and <paramref name="headingValues" /> should be remembered and passed
        /// in with the next file, as it is not reset between files.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="requiredSampleRateHz">The required sample rate HZ.</param>
        /// <param name="standardChannels">The channels to be filled with values in the standard channels dictionary.</param>
        /// <param name="calculatedChannels">The channels to be filled with values in the calculated channels dictionary.</param>
        /// <param name="canChannels">The channels to be filled with values in the Can channels dictionary.</param>
        /// <param name="initialHeading">The initial heading.</param>
        /// <param name="oldUtcTime">The old UTC time.</param>
        /// <param name="count">The count of samples that will be averaged together for the result.</param>
        /// <param name="compareValue">The UTC time at which the next sample is due.</param>
        /// <param name="lastValue">The last value.</param>
        /// <param name="headingValues">The heading values collected for the median heading.</param>
        /// <param name="averagingType">Type of the averaging.</param>
        /// <param name="downsamplingMode">The downsampling mode.</param>
        /// <param name="useHeadingMedian">if set to <c>true</c> then the heading is worked out from the median of the collected headings.</param>
        /// <returns>A sample if it can be returned, otherwise null.</returns>
        /// <exception cref="System.ArgumentException">
        /// data does not contain UTC time.
        /// </exception>
        public static SampleAsDictionary DownSampleRealTime(SampleAsDictionary sample, double requiredSampleRateHz, ref Dictionary<VBoxChannel, double> standardChannels,
            ref Dictionary<string, double> calculatedChannels, ref Dictionary<string, double> canChannels, ref double initialHeading, ref double oldUtcTime, ref int count,
            ref double compareValue, ref double lastValue, ref List<double> headingValues, AveragingType averagingType = AveragingType.Weighted, DownsamplingMode downsamplingMode = DownsamplingMode.Default, bool useHeadingMedian = false)
        {
            // Rounded to milliseconds so due times stay on a clean grid. Example: 30 Hz gives
            // 0.033.
            var sampleInterval = Math.Round(1 / requiredSampleRateHz, 3);
            if (useHeadingMedian && headingValues == null)
            {
                headingValues = new List<double>(100);
            }

            // Every sample must carry UTC time, because period boundaries depend on it.
            if (!sample.StandardChannels.TryGetValue(VBoxChannel.Time, out double utcValue))
            {
                throw new ArgumentException("data does not contain UTC time.");
            }

            //if channels haven't been filled with values already
            if (standardChannels == null)
            {
                standardChannels = new Dictionary<VBoxChannel, double>();
                calculatedChannels = new Dictionary<string, double>();
                canChannels = new Dictionary<string, double>();
                oldUtcTime = utcValue;
                // The due time wraps at 86400 s, one day. Example: 86399.9 + 0.2 gives 0.1.
                compareValue = Math.Round((oldUtcTime + sampleInterval) % 86400, 3); //mod the sample rate to 86400 (24 hours) in-case it goes over midnight
                if (averagingType == AveragingType.Weighted)
                {
                    // Weighted seeds the running sums with half of the first sample. The first
                    // sample itself is returned unchanged as the first output.
                    DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, true, ref count, ref initialHeading, ref headingValues);
                    DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                }

                lastValue = utcValue;
                return sample;
            }

            //work out new sample rate
            bool isNewRecord = downsamplingMode == DownsamplingMode.Default
                ? Maths.Compare(utcValue - oldUtcTime, 1 / requiredSampleRateHz) != ValueIs.Less
                : (utcValue >= compareValue) || (utcValue < lastValue && Math.Truncate(compareValue) > 1);
            // When the next due time has wrapped past midnight (below 1 s), a sample still late in
            // the old day is not a new record. Example: due 0.05, sample at 86399.98 gives false
            // because 86399.98 > 86400 - 0.05. A sample at 0.1 gives true.
            isNewRecord = (utcValue > compareValue) && compareValue < 1 ? !(utcValue > 86400 - compareValue) : isNewRecord;
            if (isNewRecord)
            {
                if (count == 0)
                {
                    DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, false, ref count, ref initialHeading, ref headingValues);
                }
                else
                {
                    DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                }

                if (averagingType == AveragingType.Weighted)
                {
                    //for weighted because we are processing half a record we need to remove 1
                    count = count - 1 > 0 ? count - 1 : 1;
                }

                var keys = standardChannels.Keys.ToList();
                foreach (var key in keys)
                {
                    if (key == VBoxChannel.Heading)
                    {
                        //for normal averging or where we have an initial heading set (called nearest) do the following, else don't bother
                        if (averagingType != AveragingType.None || headingValues != null)
                        {
                            if (headingValues != null)
                            {
                                // Headings here are offsets from initialHeading, not compass
                                // values. Outliers more than one population standard deviation
                                // from the mean are dropped. If none are left, the mean is used.
                                var average = headingValues.Sum(h => h) / headingValues.Count;
                                var sd = (Math.Sqrt(headingValues.Sum(r => Math.Pow(r - average, 2)) / headingValues.Count)) * 1;
                                var newHeadings = headingValues.Where(h => Math.Abs(h - average) <= sd).ToList();
                                if (!newHeadings.Any())
                                {
                                    newHeadings.Add(average);
                                }

                                // The median is taken of differences from the rounded mean, then
                                // the mean is added back. This keeps the median continuous across
                                // the 0/360 seam before it is wrapped to a compass value.
                                var averageHeading = Math.Round(newHeadings.Average(), 2);
                                var diffHeadings = newHeadings.Select(h => AngleDegrees.DifferenceBetween(h, averageHeading)).ToList();
                                // The offset is then added to the period's initial heading.
                                standardChannels[key] = initialHeading + diffHeadings.Median() + averageHeading;
                                standardChannels[key] = AngleDegrees.ToCompass(standardChannels[key]);
                                headingValues.Clear();
                            }
                            else
                            {
                                // Summed heading offsets divided by count, added to the period's
                                // initial heading. Averaging offsets avoids the jump at 0/360; for
                                // example, 350 and 10 average to 0, not 180.
                                standardChannels[key] = AngleDegrees.ToCompass(initialHeading + (standardChannels[key] / count));
                            }
                        }
                    }
                    else
                    {
                        // Heading and special channels are handled on their own or carried over.
                        // Only plain channels are divided.
                        if (averagingType != AveragingType.None && !IsSpecialChannel(key))
                        {
                            standardChannels[key] /= count;
                        }
                    }
                }

                if (averagingType != AveragingType.None)
                {
                    var calcKeys = calculatedChannels.Keys.ToList();
                    foreach (var key in calcKeys)
                    {
                        calculatedChannels[key] /= count;
                    }

                    var canKeys = canChannels.Keys.ToList();
                    foreach (var key in canKeys)
                    {
                        canChannels[key] /= count;
                    }
                }

                // The next period is measured from this sample's own time, not from the previous
                // due time, so timing jitter does not build up across periods.
                oldUtcTime = utcValue;
                count = 0;
                compareValue = Math.Round((oldUtcTime + sampleInterval) % 86400, 3); //mod the sample rate to 86400 (24 hours) in-case it goes over midnight
                var newSample = DownSampleYieldResult(standardChannels, calculatedChannels, canChannels);
                if (averagingType == AveragingType.Weighted)
                {
                    // Weighted averaging starts the next period from this boundary sample at half
                    // weight. Channels are zeroed first, then half the value is added. Count ends
                    // at 1, so a later count of 0 never triggers a fresh copy.
                    DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, true, ref count, ref initialHeading, ref headingValues);
                    DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                }

                return newSample;
            }

            //we need to add sample to the running total, unless its first time round
            if (count == 0)
            {
                DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, false, ref count, ref initialHeading, ref headingValues);
            }
            else
            {
                DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, false, initialHeading, ref headingValues, ref count);
            }

            lastValue = utcValue;
            return null;
        }
        #endregion

        #region DownSample
        /// <summary>
        /// Checks whether the sample has no satellites and no position.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <returns><c>true</c> if satellites, latitude and longitude are all missing or zero.</returns>
        private static bool IsNoSignalSample(SampleAsDictionary sample)
        {
            // A missing channel counts as zero. The sample counts as no-signal only if satellites,
            // latitude and longitude are all missing or zero.
            Func<SampleAsDictionary, VBoxChannel, bool> isMissingOrZero = (s, channel) =>
                !s.StandardChannels.TryGetValue(channel, out var value) || Maths.Compare(value, 0) == ValueIs.Equal;

            return isMissingOrZero(sample, VBoxChannel.Satellites) &&
                isMissingOrZero(sample, VBoxChannel.Latitude) &&
                isMissingOrZero(sample, VBoxChannel.Longitude);
        }

        /// <summary>
        /// Downsample an <see cref="IEnumerable{SampleAsDictionary}" />, in most cases this should only be used for testing purposes, downsampling should always be done real-time via a queue.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="requiredSampleRateHz">The required sample rate hz.</param>
        /// <param name="averagingType">Type of the averaging.</param>
        /// <param name="doNotAveragePositionlessSamples">If set to true then any samples with all channels zero, should not be averaged into the next
        /// recorded result. This allows for some interesting control over what the data looks like post deconflict.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">data does not contain UTC time.</exception>
        public static IEnumerable<SampleAsDictionary> DownSample(IEnumerable<SampleAsDictionary> data, double requiredSampleRateHz,
            AveragingType averagingType = AveragingType.Weighted, DownsamplingMode downsamplingMode = DownsamplingMode.Default, bool useHeadingMedian = false, bool doNotAveragePositionlessSamples = false)
        {
            Dictionary<VBoxChannel, double> standardChannels = null;
            Dictionary<string, double> calculatedChannels = null;
            Dictionary<string, double> canChannels = null;
            var initialHeading = 0D;
            var oldUtcTime = 0D;
            var count = 0;
            var initialSampleRate = Math.Round(1 / requiredSampleRateHz, 3);
            // -1 until the first sample sets the real due time.
            var compareValue = -1D;
            var lastValue = 0D;
            // Null disables median heading. A list collects heading offsets for the median path.
            var headingValues = useHeadingMedian ? new List<double>(100) : null;
            SampleAsDictionary previousSample = null;
            foreach (var sample in data)
            {
                // Set from the first sample on. Only assigned, never read here.
                if (previousSample == null)
                {
                    previousSample = sample;
                }

                if (!sample.StandardChannels.TryGetValue(VBoxChannel.Time, out var utcValue))
                {
                    throw new ArgumentException("data does not contain UTC time.");
                }

                //if channels haven't been filled with values already
                if (standardChannels == null)
                {
                    standardChannels = new Dictionary<VBoxChannel, double>();
                    calculatedChannels = new Dictionary<string, double>();
                    canChannels = new Dictionary<string, double>();
                    oldUtcTime = utcValue;
                    compareValue = Math.Round((oldUtcTime + initialSampleRate) % 86400, 3); //mod the sample rate to 86400 (24 hours) in-case it goes over midnight
                    if (averagingType == AveragingType.Weighted)
                    {
                        // The first sample is emitted as is. For weighted averaging it also seeds
                        // the next period's sums at half weight.
                        DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, true, ref count, ref initialHeading, ref headingValues);
                        DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                    }

                    lastValue = utcValue;
                    previousSample = sample;
                    yield return sample;
                }
                else
                {
                    //work out if we are into the next sample time:
                    //1: compare the difference between the current values of time and the first time against the set sample rate
                    //2: after sometime the UTC will reset back to 0 based on being at 86400 (24 hours) seconds, in which case we want to compare against the last value processed
                    var isNewRecord = (downsamplingMode == DownsamplingMode.Default) ? (Maths.Compare(utcValue - oldUtcTime, 1 / requiredSampleRateHz) != ValueIs.Less) :
                        ((utcValue >= compareValue) || (utcValue < lastValue && Math.Truncate(compareValue) > 1));
                    // Same midnight guard as the real-time path: a due time below 1 s means it
                    // wrapped past 86400. Samples still near the end of the old day must keep
                    // accumulating.
                    isNewRecord = ((utcValue > compareValue) && compareValue < 1) ? !(utcValue > 86400 - compareValue) : isNewRecord;
                    // No-signal samples are left out of the sums, but they can still close a
                    // period and supply its UTC time.
                    var isNoSignalSample = false;
                    if (doNotAveragePositionlessSamples)
                    {
                        isNoSignalSample = IsNoSignalSample(sample);
                    }

                    if (isNewRecord)
                    {
                        //if this is the first record we need to just copy the standard channels etc
                        if (count == 0)
                        {
                            DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, false, ref count, ref initialHeading, ref headingValues);
                        }
                        else
                        {
                            // A no-signal sample that closes a period is not added, so it has no
                            // effect on the averages.
                            if (!isNoSignalSample)
                            {
                                DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                            }
                        }

                        //by setting the channel values data we will have 1 more sample than we really need, so minus one
                        if (averagingType == AveragingType.Weighted)
                            count = count - 1 > 0 ? count - 1 : 1;

                        var keys = standardChannels.Keys.ToList();
                        foreach (var key in keys)
                        {
                            if (averagingType == AveragingType.None)
                            {
                                continue;
                            }

                            if (key == VBoxChannel.Heading)
                            {
                                if (headingValues != null)
                                {
                                    var average = headingValues.Average();
                                    var sd = headingValues.StdDev();
                                    var newHeadings = headingValues.Where(h => Math.Abs(h - average) <= sd).ToList();
                                    if (!newHeadings.Any())
                                    {
                                        newHeadings.Add(average);
                                    }

                                    // The median offset is added to the initial heading of the
                                    // period and then wrapped into compass range.
                                    standardChannels[key] = AngleDegrees.ToCompass(initialHeading + newHeadings.Median());
                                    headingValues.Clear();
                                }
                                else
                                {
                                    // Averages the heading as an offset from the period's first
                                    // heading, so values either side of north do not average
                                    // towards south.
                                    standardChannels[key] = AngleDegrees.ToCompass(initialHeading + (standardChannels[key] / count));
                                }
                            }
                            else if (isNoSignalSample && key == VBoxChannel.Time)
                            {
                                //don't average the UTC time on a "no signal" sample, we want to leave it as is
                                standardChannels[key] = utcValue;
                            }
                            else
                            {
                                if (!IsSpecialChannel(key))
                                {
                                    standardChannels[key] /= count;
                                }
                            }
                        }

                        if (averagingType != AveragingType.None)
                        {
                            var calcKeys = calculatedChannels.Keys.ToList();
                            foreach (var key in calcKeys)
                            {
                                calculatedChannels[key] /= count;
                            }

                            var canKeys = canChannels.Keys.ToList();
                            foreach (var key in canKeys)
                            {
                                canChannels[key] /= count;
                            }
                        }

                        oldUtcTime = utcValue;
                        count = 0;
                        compareValue = Math.Round((oldUtcTime + initialSampleRate) % 86400, 3); //mod the sample rate to 86400 (24 hours) in-case it goes over midnight
                        var newSample = DownSampleYieldResult(standardChannels, calculatedChannels, canChannels);
                        if (averagingType == AveragingType.Weighted)
                        {
                            // Starts the next period with this boundary sample at half weight.
                            // Because count is left at 1, the next sample is added, not copied.
                            DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, true, ref count, ref initialHeading, ref headingValues);
                            DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, true, initialHeading, ref headingValues, ref count);
                        }

                        previousSample = sample;
                        yield return newSample;
                    }
                    else
                    {
                        //we need to add sample to the running total, unless its first time round
                        if (!isNoSignalSample)
                        {
                            if (count == 0)
                            {
                                DownSampleAddInitialChannels(sample, standardChannels, calculatedChannels, canChannels, false, ref count, ref initialHeading, ref headingValues);
                            }
                            else
                            {
                                DownSampleSetChannelValues(sample, standardChannels, calculatedChannels, canChannels, averagingType, false, initialHeading, ref headingValues, ref count);
                            }
                        }
                    }

                    lastValue = utcValue;
                }
            }
        }

        /// <summary>
        /// Method to yield downsampled results.
        /// </summary>
        /// <param name="standardChannels">The standard channels.</param>
        /// <param name="calculatedChannels">The calculated channels.</param>
        /// <param name="canChannels">The can channels.</param>
        /// <returns></returns>
        private static SampleAsDictionary DownSampleYieldResult(Dictionary<VBoxChannel, double> standardChannels, Dictionary<string, double> calculatedChannels, Dictionary<string, double> canChannels)
        {
            // Copies the values so the caller's sample does not change when the running
            // dictionaries are cleared and reused.
            var newStandardChannels = new Dictionary<VBoxChannel, double>(standardChannels.Count);
            foreach (var kvp in standardChannels)
            {
                newStandardChannels.Add(kvp.Key, kvp.Value);
            }

            var newCalculatedChannels = new Dictionary<string, double>(calculatedChannels.Count);
            foreach (var kvp in calculatedChannels)
            {
                newCalculatedChannels.Add(kvp.Key, kvp.Value);
            }

            var newCanChannels = new Dictionary<string, double>(canChannels.Count);
            foreach (var kvp in canChannels)
            {
                newCanChannels.Add(kvp.Key, kvp.Value);
            }

            // The result never has unit dictionaries; the units are not carried over.
            return new SampleAsDictionary(newStandardChannels, newCalculatedChannels, newCanChannels);
        }

        /// <summary>
        /// Method to add initial channels to the given dictionaries, and to set the rest to zero.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="standardChannels">The standard channels.</param>
        /// <param name="calculatedChannels">The calculated channels.</param>
        /// <param name="canChannels">The can channels.</param>
        /// <param name="setToZero">if set to <c>true</c> then set to zero.</param>
        /// <param name="count">The count.</param>
        private static void DownSampleAddInitialChannels(SampleAsDictionary sample, Dictionary<VBoxChannel, double> standardChannels, Dictionary<string, double> calculatedChannels,
            Dictionary<string, double> canChannels, bool setToZero, ref int count, ref double initialHeading, ref List<double> headingValues)
        {
            // The running set takes this sample's keys. Channels it lacks are dropped from the
            // next period.
            standardChannels.Clear();
            foreach (var kvp in sample.StandardChannels)
            {
                if (kvp.Key == VBoxChannel.Heading)
                {
                    // Every later heading is measured relative to this value until the next period
                    // starts.
                    initialHeading = kvp.Value;
                    // The seed heading has a difference of 0 from itself, so 0 goes into the
                    // median set.
                    headingValues?.Add(0);
                }

                // setToZero leaves the keys in place but empties the sums, ready for a
                // half-weighted add.
                standardChannels.Add(kvp.Key, setToZero ? 0 : kvp.Value);
            }

            calculatedChannels.Clear();
            foreach (var kvp in sample.CalculatedChannels)
            {
                calculatedChannels.Add(kvp.Key, setToZero ? 0 : kvp.Value);
            }

            canChannels.Clear();
            foreach (var kvp in sample.CanChannels)
            {
                canChannels.Add(kvp.Key, setToZero ? 0 : kvp.Value);
            }

            // A zeroed seed is not counted. The half-weight add that follows counts it.
            if (!setToZero)
            {
                count++;
            }
        }

        /// <summary>
        /// Method to set channel values by averaging or keeping existing.
        /// </summary>
        /// <param name="sample">The sample currently being processed.</param>
        /// <param name="standardChannels">The standard channels dictionary.</param>
        /// <param name="calculatedChannels">The calculated channels dictionary.</param>
        /// <param name="canChannels">The can channels dictionary.</param>
        /// <param name="averagingType">Type of the averaging.</param>
        /// <param name="isfirstOrLastSample">if set to <c>true</c> if this is the first or last sample and is weighted,</param>
        /// <param name="count">The count.</param> 
        private static void DownSampleSetChannelValues(SampleAsDictionary sample, Dictionary<VBoxChannel, double> standardChannels, Dictionary<string, double> calculatedChannels,
            Dictionary<string, double> canChannels, AveragingType averagingType, bool isfirstOrLastSample, double initialHeading, ref List<double> headingValues, ref int count)
        {
            //in the instance where we are using the weighted averaging, if this is the first or last sample then we need to use a divider of 2 instead of 1
            var divideAmount = isfirstOrLastSample && averagingType == AveragingType.Weighted ? 2 : 1;
            // A sample is added only if it has the same number of channels as the running set. A
            // sample that gains or loses a channel is skipped for that group.
            if (sample.StandardChannels.Count == standardChannels.Count)
            {
                foreach (var kvp in sample.StandardChannels)
                {
                    if (!standardChannels.ContainsKey(kvp.Key))
                    {
                        continue;
                    }

                    if (kvp.Key == VBoxChannel.Heading)
                    {
                        if (averagingType != AveragingType.None || headingValues != null) //for normal averging or where we have an initial heading set (called nearest) do the following, else don't bother
                        {
                            // Headings are stored as signed differences from initialHeading, so
                            // the wrap at 360 does not distort sums.
                            var diff = AngleDegrees.DifferenceBetween(kvp.Value, initialHeading);
                            if (averagingType == AveragingType.Normal)
                            {
                                // Normal averaging: the first difference replaces the copied
                                // absolute heading, and later ones are added to it.
                                standardChannels[kvp.Key] = count == 1 ? diff : standardChannels[kvp.Key] += diff;
                            }
                            else
                            {
                                headingValues?.Add(diff);
                                // Weighted and median sums add diff / count. If count is 0, this
                                // gives NaN for a zero diff and the raw diff is used instead.
                                var r = diff / count;
                                standardChannels[kvp.Key] += double.IsNaN(r) ? diff : r;
                            }
                        }
                        else
                        {
                            standardChannels[kvp.Key] = kvp.Value;
                        }
                    }
                    else if (averagingType == AveragingType.None || IsSpecialChannel(kvp.Key))
                    {
                        standardChannels[kvp.Key] = kvp.Value;
                    }
                    else
                    {
                        // Boundary samples in weighted mode add half their value. All others add
                        // their full value.
                        standardChannels[kvp.Key] += kvp.Value / divideAmount;
                    }
                }
            }

            // Skipped when the calculated channel count differs from the running set.
            if (sample.CalculatedChannels.Count == calculatedChannels.Count)
            {
                foreach (var kvp in sample.CalculatedChannels)
                {
                    if (!calculatedChannels.ContainsKey(kvp.Key))
                    {
                        continue;
                    }

                    if (averagingType == AveragingType.None)
                    {
                        calculatedChannels[kvp.Key] = kvp.Value;
                    }
                    else
                    {
                        calculatedChannels[kvp.Key] += kvp.Value / divideAmount;
                    }
                }
            }

            // Skipped when the CAN channel count differs from the running set.
            if (sample.CanChannels.Count == canChannels.Count)
            {
                foreach (var kvp in sample.CanChannels)
                {
                    if (!canChannels.ContainsKey(kvp.Key))
                    {
                        continue;
                    }

                    if (averagingType == AveragingType.None)
                    {
                        canChannels[kvp.Key] = kvp.Value;
                    }
                    else
                    {
                        canChannels[kvp.Key] += kvp.Value / divideAmount;
                    }
                }
            }

            // Count goes up even when every group was skipped for mismatched channels, so the
            // divisor can exceed the samples actually summed.
            count++;
        }

        private static bool IsSpecialChannel(VBoxChannel channel)
        {
            // Counts, flags, enums and time are carried from the latest sample, not averaged.
            var result = channel == VBoxChannel.Time ||
                channel == VBoxChannel.Satellites ||
                channel == VBoxChannel.GpsSatellites ||
                channel == VBoxChannel.GlonassSatellites ||
                channel == VBoxChannel.SolutionType ||
                channel == VBoxChannel.WebcamFileIndex ||
                channel == VBoxChannel.BrakeTrigger ||
                channel == VBoxChannel.WavFileIndex;
            return result;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the interpolated sample from current sample and endingSample at given time
        /// </summary>
        /// <param name="endingSample">The ending sample.</param>
        /// <param name="interpolateAt">The interpolateAt.</param>
        /// <returns></returns>
        public SampleAsDictionary GetInterpolatedSample(SampleAsDictionary endingSample, double interpolateAt)
        {
            //check if both samples have utc time recorded
            if (!StandardChannels.TryGetValue(VBoxChannel.Time, out var startUtcTime))
            {
                return null;
            }

            if (!endingSample.StandardChannels.TryGetValue(VBoxChannel.Time, out var endUtcTime))
            {
                return null;
            }


            var startDays = 0D;
            var endDays = 0D;
            if (CanChannels != null && CanChannels.TryGetValue(ChannelNames.DayChannelName, out var calcDayValue))
            {
                startDays = calcDayValue;
            }

            if (endingSample.CanChannels != null && endingSample.CanChannels.TryGetValue(ChannelNames.DayChannelName, out var endingCalcDayValue))
            {
                endDays = endingCalcDayValue;
            }

            // The day count from the CAN day channel turns time of day into a continuous value, so
            // samples either side of midnight can be ordered. Example: day 1 at 10 s gives 86410.
            var startUtcWithDays = startUtcTime + startDays * 86400;
            var endUtcWithDays = endUtcTime + endDays * 86400;

            //isGivenTime covered by two samples;
            if (interpolateAt < startUtcWithDays || interpolateAt > endUtcWithDays)
            {
                return null;
            }

            //check if delta of two samples is greater than 0, otherwise it can be devided by 0 and causes NaN
            var period = endUtcWithDays - startUtcWithDays;

            if (period < 0)
            {
                return null;
            }

            // Equal times return this same instance, not a copy, which avoids dividing by zero.
            if (period == 0)
            {
                return this;
            }

            //get ratio for inerpolation
            var ratio = (interpolateAt - startUtcWithDays) / period;
            return GetInterpolatedSampleByRatio(endingSample, ratio);
        }

        /// <summary>
        /// Linear blend per channel: start + (end - start) × ratio. 0 gives this sample and 1 gives
        /// the ending sample. Channels missing from the ending sample come out as 0, and channels
        /// only in the ending sample are left out.
        /// </summary>
        public SampleAsDictionary GetInterpolatedSampleByRatio(SampleAsDictionary endingSample, double ratio)
        {
            var standardChannels = new Dictionary<VBoxChannel, double>();
            var calculatedChannels = new Dictionary<string, double>();
            var canChannels = new Dictionary<string, double>();

            //get interpolated channels
            foreach (var kvp in StandardChannels)
            {
                if (endingSample.StandardChannels.TryGetValue(kvp.Key, out var endingValue))
                {
                    if (IsIntegerChannel(kvp.Key))
                    {
                        standardChannels[kvp.Key] = Math.Round(kvp.Value + (endingValue - kvp.Value) * ratio, 0);
                    }
                    else
                    {
                        // Headings are blended linearly here, without handling the wrap at 360.
                        standardChannels[kvp.Key] = kvp.Value + (endingValue - kvp.Value) * ratio;
                    }
                }
                else
                {
                    standardChannels[kvp.Key] = 0;
                }
            }

            if (CalculatedChannels != null)
            {
                foreach (var kvp in CalculatedChannels)
                {
                    if (endingSample.CalculatedChannels != null && endingSample.CalculatedChannels.TryGetValue(kvp.Key, out var endingValue))
                    {
                        calculatedChannels[kvp.Key] = kvp.Value + (endingValue - kvp.Value) * ratio;
                    }
                    else
                    {
                        calculatedChannels[kvp.Key] = 0;
                    }
                }
            }

            if (CanChannels != null)
            {
                foreach (var kvp in CanChannels)
                {
                    if (endingSample.CanChannels != null && endingSample.CanChannels.TryGetValue(kvp.Key, out var endingValue))
                    {
                        canChannels[kvp.Key] = kvp.Value + (endingValue - kvp.Value) * ratio;
                    }
                    else
                    {
                        canChannels[kvp.Key] = 0;
                    }
                }
            }

            // Calculated and CAN dictionaries are always non-null in the result, even if the
            // source ones are null.
            return new SampleAsDictionary(standardChannels, calculatedChannels, canChannels);
        }

        private static bool IsIntegerChannel(VBoxChannel channel)
        {
            // These channels are rounded after interpolation so counts and enum values stay whole
            // numbers.
            var result = channel == VBoxChannel.Satellites ||
                channel == VBoxChannel.GpsSatellites ||
                channel == VBoxChannel.GlonassSatellites ||
                channel == VBoxChannel.SolutionType ||
                channel == VBoxChannel.WebcamFileIndex ||
                channel == VBoxChannel.BrakeTrigger ||
                channel == VBoxChannel.WavFileIndex;
            return result;
        }

        /// <summary>
        /// Clone a dictionary into a new one.
        /// </summary>
        public SampleAsDictionary Clone()
        {
            Dictionary<VBoxChannel, double> standardChannels = null;
            Dictionary<string, double> calculatedChannels = null;
            Dictionary<string, double> canChannels = null;

            if (StandardChannels != null)
            {
                standardChannels = new Dictionary<VBoxChannel, double>(StandardChannels.Count);
                foreach (var kvp in StandardChannels)
                {
                    standardChannels.Add(kvp.Key, kvp.Value);
                }
            }

            if (CalculatedChannels != null)
            {
                calculatedChannels = new Dictionary<string, double>(CalculatedChannels.Count);
                foreach (var kvp in CalculatedChannels)
                {
                    calculatedChannels.Add(kvp.Key, kvp.Value);
                }
            }

            if (CanChannels != null)
            {
                canChannels = new Dictionary<string, double>(CanChannels.Count);
                foreach (var kvp in CanChannels)
                {
                    canChannels.Add(kvp.Key, kvp.Value);
                }
            }

            // Makes a shallow value copy. Null dictionaries stay null, and unit dictionaries are
            // not copied.
            return new SampleAsDictionary(standardChannels, calculatedChannels, canChannels);
        }
        #endregion
    }
}
