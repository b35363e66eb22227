/*
 * Derives calculated channels (elapsed time, distance, longitudinal and lateral acceleration,
 * relative height, radius of turn) for a session's GNSS records as they stream past, and builds
 * UTC-time lookup maps from the results. AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate
 * must run first, because it stores the channel infos in session.CalculatedChannels that the
 * per-record writers read. The iterator AddCalculatedChannels gates records through the session's
 * start validator. It passes each GNSS record, with the last fully calculated record and the
 * smoothing filters for that pass, to the per-record overloads. PopulateForModifiedSessions
 * repeats the sequence for an edited session; as iterators, these methods finish their session
 * updates only when fully enumerated.
 */
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using System.Linq;
using static Melmevo.FileRoutines.Calculate;

namespace Melmevo.SessionManager
{
    public partial class CalculatedChannelService
    {
        /// <summary>
        /// True only when the group is the GPS group and the key matches, ignoring case, one of the
        /// six channel names this class calculates; the same key in any other group returns false.
        /// </summary>
        internal static bool IsCalculatedChannel(int channelGroupId, string channelKey)
        {
            return channelGroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier && (string.Compare(channelKey, Melmevo.FileRoutines.ChannelNames.ElapsedTime, true) == 0 || string.Compare(channelKey, Melmevo.FileRoutines.ChannelNames.Distance, true) == 0 || string.Compare(channelKey, Melmevo.FileRoutines.ChannelNames.LongitudinalAcceleration, true) == 0 || string.Compare(channelKey, Melmevo.FileRoutines.ChannelNames.LateralAcceleration, true) == 0 || string.Compare(channelKey, Melmevo.FileRoutines.ChannelNames.RelativeHeightChannelName, true) == 0 || string.Compare(channelKey, Melmevo.FileRoutines.ChannelNames.ROTCalculatedChannelName, true) == 0);
        }
        internal void AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate(SessionBase session)
        {
            // The IMU yaw rate is found by its exact, case-sensitive channel key, while heading,
            // speed and vertical velocity are found by their standard channel type.
            var hasIMUYawRate = session.AllAvailableChannels.Any(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.IMUYawRate);
            var hasHeading = session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.Heading);
            var hasSpeed = session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.Speed);
            var hasVerticalVelocity = session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.VerticalVelocity);

            // VBB sessions register through their own auto-calculated-channel method; every other
            // session adds MelmevoChannel definitions directly. The two branches use slightly
            // different conditions for elapsed time and radius of turn.
            if (session is VbbSession vbbSession)
            {
                // Elapsed time is only defined for a VBB session that has a known log rate; a NaN
                // rate skips it.
                if (!double.IsNaN(session.LogRate))
                    vbbSession.AddChannelDefinitionForAutoCalculatedChannel(string.Empty, Melmevo.FileRoutines.ChannelNames.ElapsedTime, "s");
                vbbSession.AddChannelDefinitionForAutoCalculatedChannel(string.Empty, Melmevo.FileRoutines.ChannelNames.Distance, "m");
                vbbSession.AddChannelDefinitionForAutoCalculatedChannel(string.Empty, Melmevo.FileRoutines.ChannelNames.LongitudinalAcceleration, "g");
                vbbSession.AddChannelDefinitionForAutoCalculatedChannel(string.Empty, Melmevo.FileRoutines.ChannelNames.LateralAcceleration, "g");
                // Relative height is integrated from vertical velocity, so it is only defined when
                // such a channel exists.
                if (hasVerticalVelocity)
                    vbbSession.AddChannelDefinitionForAutoCalculatedChannel(string.Empty, Melmevo.FileRoutines.ChannelNames.RelativeHeightChannelName, "m");

                // Radius of turn needs a known log rate and a yaw source (heading or IMU yaw
                // rate). Unlike the non-VBB branch, this condition does not test for a speed
                // channel.
                if (!double.IsNaN(session.LogRate) && (hasHeading || hasIMUYawRate))
                {
                    vbbSession.AddChannelDefinitionForAutoCalculatedChannel(string.Empty, Melmevo.FileRoutines.ChannelNames.ROTCalculatedChannelName, "m");
                }
            }
            else
            {
                // Two MelmevoChannel instances with the same arguments are built, one to produce
                // the key and one to be stored as the definition.
                session.AddChannelDefinition(new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.ElapsedTime, 0D, "s").GetKey(), new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.ElapsedTime, 0D, "s"));
                session.AddChannelDefinition(new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.Distance, 0D, "m").GetKey(), new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.Distance, 0D, "m"));
                session.AddChannelDefinition(new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.LongitudinalAcceleration, 0D, "g").GetKey(), new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.LongitudinalAcceleration, 0D, "g"));
                session.AddChannelDefinition(new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.LateralAcceleration, 0D, "g").GetKey(), new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.LateralAcceleration, 0D, "g"));
                if (hasVerticalVelocity)
                    session.AddChannelDefinition(new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.RelativeHeightChannelName, 0D, "m").GetKey(), new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.RelativeHeightChannelName, 0D, "m"));

                // Matches the hasROT test in the record iterator: a speed channel plus either
                // heading or IMU yaw rate.
                if ((hasSpeed && (hasHeading || hasIMUYawRate)))
                {
                    session.AddChannelDefinition(new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.ROTCalculatedChannelName, 0D, "m").GetKey(), new Melmevo.DataSource.MelmevoChannel(Melmevo.FileRoutines.ChannelNames.ROTCalculatedChannelName, 0D, "m"));
                }
            }

            // Each lookup is limited to the GPS group. List Find returns null when no match
            // exists, so any channel left undefined above ends up as a null entry in the tuple.
            var elapsedTimeChannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.ElapsedTime && c.GroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier);
            var distanceChannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.Distance && c.GroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier);
            var ROTChannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.ROTCalculatedChannelName && c.GroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier);
            var relativeHeightChannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.RelativeHeightChannelName && c.GroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier);
            var latAccelChannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.LateralAcceleration && c.GroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier);
            var longAccelChannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.LongitudinalAcceleration && c.GroupId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier);
            // The tuple order (eta, distance, longAccel, latAccel, RelativeHeight, ROT) is what
            // the per-record writer reads by name, so it must stay in step with those names.
            session.CalculatedChannels = (elapsedTimeChannel, distanceChannel, longAccelChannel, latAccelChannel, relativeHeightChannel, ROTChannel);
        }

        /// <summary>
        /// Lazy iterator: nothing, including the midnight-cross reset, runs until the caller starts
        /// enumerating. The total distance and fallback start point are set only after the last
        /// record is consumed. Non-GNSS records pass through unchanged. Empty records are dropped.
        /// </summary>
        internal IEnumerable<ChannelsRecord> AddCalculatedChannels(SessionBase session, IEnumerable<ChannelsRecord> records, double lograte, bool isUpdatingAfterSessionModification)
        {
            //Configure Height Calculation Smoothing
            WindowsmoothFilter relativeHeightSmoother = null;
            // Created only when there is no IMU yaw rate, because heading-derived yaw rate is the
            // only value fed through it.
            WindowsmoothFilter calculatedYawRateSmoother = null;
            // Holds the last record that received calculated values. Dashboard-only records never
            // replace it, so each new record's deltas are measured against the last fully
            // processed record.
            GNSSGroupChannelsRecord previousRecord = null;
            SessionChannelInfo imuyawratechannel = session.AllAvailableChannels.Find(c => c.ChannelKey == Melmevo.FileRoutines.ChannelNames.IMUYawRate);
            var hasverticalvelocity = session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.VerticalVelocity);
            var hasROT = session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.Speed) && (imuyawratechannel != null || session.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.Heading));

            if (hasverticalvelocity)
            {
                // A four-sample window smooths vertical velocity before it is integrated into
                // relative height.
                relativeHeightSmoother = new WindowsmoothFilter(4);
            }
            if (imuyawratechannel == null)
            {
                // The window scales with log rate: 10 Hz gives ceil(2.5) = 3 samples, 20 Hz gives
                // 5, and 2 Hz gives ceil(0.5) = 1. Math.Max keeps the window at one sample or
                // more.
                int order = (int)Math.Ceiling(lograte / 4);
                calculatedYawRateSmoother = new WindowsmoothFilter(Math.Max(order, 1));
            }
            // firstRecord stays true until a record has passed validation as either valid or fit
            // for the dashboard. gotGreenLightForRecords latches once the validator accepts a
            // record. lastRecord is the last record examined while validation was active.
            bool firstRecord = true;
            bool gotGreenLightForRecords = false;
            ChannelsRecord lastRecord = null;
            if (session is InMemorySessionBase inm)
            {
                inm.Storage.NoOfMidnightCrosses = 0;
            }
            foreach (ChannelsRecord record in records)
            {
                if (record.IsEmpty())
                {
                    continue;
                }

                if (record is GNSSGroupChannelsRecord gnsRecord)
                {
                    // Validation runs only until the first accepted record. It needs a validator,
                    // and for a VBB session both the global and the per-session user switch must
                    // be true or unset, since null counts as enabled.
                    if (!gotGreenLightForRecords && session.SessionStartValidator != null && (!(session is VbbSession vbs) || (SessionsMaster.Instance.IsStartRecordValidationEnabledByUserForVbb ?? true) && (vbs.IsStartRecordValidationEnabledByUser ?? true)))
                    {
                        lastRecord = record;
                        var isValidToStart = session.SessionStartValidator.IsValidToStart(session, gnsRecord, out var fitfordashboard);
                        if (isValidToStart)
                        {
                            gotGreenLightForRecords = true;
                            // The valid start point is recorded only when dashboard-only records
                            // were already emitted before this one. If the very first record
                            // passing the validator is valid, nothing is stored here.
                            if (!firstRecord)
                            {
                                session.ValidRecordStartPoint = (gnsRecord.GetUtcTimeIncludingDay(), gnsRecord.IsVbb ? gnsRecord.GetDay() : 0);
                                if (session is VbbSession vbss)
                                {
                                    // Moves the session's UTC offset back by whole days, so a
                                    // start record on day 2 subtracts 172800 seconds.
                                    vbss.UtcTimeOffsetInSeconds += - gnsRecord.GetDay() * 86400d;
                                    // Stores the VBB record position of the start record for its
                                    // own group and for each attached group. Dictionary.Add throws
                                    // if a group id appears twice.
                                    vbss.ValidRecordGroupOffset = new Dictionary<int, int>();
                                    vbss.ValidRecordGroupOffset.Add(gnsRecord.GroupId, gnsRecord.VbbRecordPosition);
                                    if (gnsRecord.OtherGroupRecords != null)
                                    {
                                        foreach (var ogrp in gnsRecord.OtherGroupRecords)
                                        {
                                            vbss.ValidRecordGroupOffset.Add(ogrp.GroupId, ogrp.VbbRecordPosition);
                                        }
                                    }
                                }
                            }
                        }

                        // Records that are neither valid nor fit for the dashboard are dropped
                        // entirely. Dashboard-fit ones are flagged, pass through without
                        // calculated values, and do not become previousRecord.
                        if (!fitfordashboard && !isValidToStart)
                        {
                            continue;
                        }
                        if (!isValidToStart) record.DashboardOnlyData = true;

                        firstRecord = false;
                    }
                    // Returns null for a non-VBB record whose time is rogue, and such records are
                    // not yielded.
                    var calculatedrecord = AddCalculatedChannels(session, gnsRecord, previousRecord, lograte, relativeHeightSmoother, calculatedYawRateSmoother, imuyawratechannel, hasverticalvelocity, hasROT, isUpdatingAfterSessionModification);
                    if (calculatedrecord != null)
                    {
                        if (!calculatedrecord.DashboardOnlyData) previousRecord = calculatedrecord;
                        yield return calculatedrecord;
                    }
                }
                else yield return record;
            }

            if (previousRecord != null)
            {
                session.TotalDistanceTravelledInMetres = previousRecord.GetChannelValue(Melmevo.FileRoutines.ChannelNames.Distance).Value;
            }

            // When the validator never accepted a record, the last record it examined becomes the
            // start point instead.
            if (!gotGreenLightForRecords && session.SessionStartValidator != null && lastRecord != null && (!(session is VbbSession vbsession) || (SessionsMaster.Instance.IsStartRecordValidationEnabledByUserForVbb ?? true) && (vbsession.IsStartRecordValidationEnabledByUser ?? true)))
            {
                session.ValidRecordStartPoint = (lastRecord.GetUtcTimeIncludingDay(), lastRecord.IsVbb ? lastRecord.GetDay() : 0);
            }
        }

        /// <summary>
        /// VBB sessions skip the rogue-time check. Other sessions drop records whose time is out of
        /// range or not moving forward relative to the previous calculated record. Dashboard-only
        /// records are returned with no values added.
        /// </summary>
        internal GNSSGroupChannelsRecord AddCalculatedChannels(SessionBase session, GNSSGroupChannelsRecord record, GNSSGroupChannelsRecord previousRecord, double lograte, WindowsmoothFilter relativeHeightSmoother, WindowsmoothFilter calculatedYawRateSmoother, SessionChannelInfo imuyawratechannel, bool hasverticalvelocity, bool hasROT, bool isUpdatingAfterSessionModification)
        {
            // For the first record, previousRecord is null, so only the 0 to 86400 range check
            // applies.
            if (session is VbbSession || !IsRougueData(record.GetUtcTime(), previousRecord?.GetUtcTime()))
            {
                if (!record.DashboardOnlyData)
                {
                    var (elapsedTimeSeconds, distanceTravelledMetres, longAccelgrams, latAccelgrams, relativeHeight, radiusofturnMetres) = AddCalculatedChannels(session, record, previousRecord, lograte, relativeHeightSmoother, calculatedYawRateSmoother, imuyawratechannel != null, imuyawratechannel?.Units, hasverticalvelocity, hasROT);

                    // Values are written into the channels resolved during definition. Relative
                    // height and radius of turn are written only when they were computed.
                    record.AddAutoCalculatedChannelValue(session, session.CalculatedChannels.eta, elapsedTimeSeconds, isUpdatingAfterSessionModification);
                    record.AddAutoCalculatedChannelValue(session, session.CalculatedChannels.distance, distanceTravelledMetres, isUpdatingAfterSessionModification);
                    record.AddAutoCalculatedChannelValue(session, session.CalculatedChannels.latAccel, latAccelgrams, isUpdatingAfterSessionModification);
                    record.AddAutoCalculatedChannelValue(session, session.CalculatedChannels.longAccel, longAccelgrams, isUpdatingAfterSessionModification);
                    if (relativeHeight.HasValue)
                        record.AddAutoCalculatedChannelValue(session, session.CalculatedChannels.RelativeHeight, relativeHeight.Value, isUpdatingAfterSessionModification);
                    if (radiusofturnMetres.HasValue)
                        record.AddAutoCalculatedChannelValue(session, session.CalculatedChannels.ROT, radiusofturnMetres.Value, isUpdatingAfterSessionModification);
                }

                return record;
            }
            else return null;
        }

        /// <summary>
        /// A time outside 0 to 86400 seconds is rogue. A step back of more than 100 seconds is
        /// treated as a midnight crossover and kept: for example, 86399.9 followed by 0.1 passes. A
        /// repeat or smaller step back is rejected: 150 after 200 gives a diff of -50, and an equal
        /// time gives 0.
        /// </summary>
        private bool IsRougueData(double utcTime, double? prevTime)
        {
            if (utcTime < 0 || utcTime > 86400) return true;

            if (prevTime.HasValue)
            {
                var diff = utcTime - prevTime.Value;
                if (utcTime < prevTime && Math.Abs(diff) > 100) //Midnight crossover
                {
                    return false;
                }
                if (diff <= 0) //Time jump or clock moved backwards
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lazy pass that yields every record unchanged while feeding each pair of consecutive GNSS
        /// UTC times, including the day, to the log-rate updater.
        /// </summary>
        internal IEnumerable<ChannelsRecord> ApplyVariableLogRate(VbbSession session, IEnumerable<ChannelsRecord> records)
        {
            double? prevUtcTime = null;
            foreach (ChannelsRecord record in records)
            {
                if (record is GNSSGroupChannelsRecord)
                {
                    var utctime = record.GetUtcTimeIncludingDay();
                    if (prevUtcTime.HasValue)
                    {
                        ApplyVariableLogRate(session, utctime, prevUtcTime.Value);
                    }
                    prevUtcTime = utctime;
                }
                yield return record;
            }
        }

        /// <summary>
        /// Compares the interval, rounded to milliseconds, with the stored one. For example, 0.1 s
        /// gives a 10 Hz rate. Any different interval whose rate is at least 1 Hz replaces the
        /// stored values, whether it is shorter or longer; a 2 s gap (0.5 Hz) or a negative gap is
        /// ignored.
        /// </summary>
        private void ApplyVariableLogRate(VbbSession session, double currentUtcTime, double oldUtcTime)
        {
            var timeInterval = Math.Round(currentUtcTime - oldUtcTime, 3);
            if (session.MinimumTimeInterval != timeInterval)
            {
                var logRate = Math.Round(1 / timeInterval, 3);
                if (logRate >= 1)
                {
                    session.LogRate = logRate;
                    session.MinimumTimeInterval = timeInterval;
                    session.HasVariableGPSLogRate = true;
                }
            }
        }

        /// <summary>
        /// With no previous record, every value stays zero, with relative height at zero only when
        /// a vertical velocity channel exists, so the first record anchors all running totals. The
        /// step is 1/lograte rounded: 10 Hz gives 0.1 and 20 Hz gives 0.05, while NaN stays NaN.
        /// </summary>
        private (double elapsedTimeSeconds, double distanceTravelledMetres, double longAccelgrams, double latAccelgrams, double? relativeHeight, double? radiusofturnMetres) AddCalculatedChannels(SessionBase session, GNSSGroupChannelsRecord currentRecord, GNSSGroupChannelsRecord previousRecord, double lograte, WindowsmoothFilter relativeHeightSmoother, WindowsmoothFilter calculatedYawRateSmoother, bool hasimuyawrate, string imuyawratechannelunit, bool hasverticalvelocitychannel, bool hasROT)
        {
            var vbbSession = session as VbbSession;
            var elapsedTimeSeconds = 0.0;
            var longAccelgrams = (AccelerationG)0d;
            var latAccelgrams = (AccelerationG)0d;
            var distanceTravelledMetres = 0.0;
            DistanceMetres? relativeHeight = hasverticalvelocitychannel ? (DistanceMetres)0d : default(DistanceMetres?);
            var lograterateExact = Math.Round(1 / lograte, 3);
            var utcTime = currentRecord.GetChannelValue(VBoxChannel.Time);
            var gpsSpeedKmh = currentRecord.GetChannelValue(VBoxChannel.Speed);
            // Speeds are rounded to three decimals on both records, so threshold tests and
            // accelerations use the same rounded values.
            if (gpsSpeedKmh != null) gpsSpeedKmh = Math.Round(gpsSpeedKmh.Value, 3);
            var heading = currentRecord.GetChannelValue(VBoxChannel.Heading);
            var verticalVelocity = hasverticalvelocitychannel ? currentRecord.GetChannelValue(VBoxChannel.VerticalVelocity) : null;
            double? prevHeading = null, prevUtcTime = null;
            if (previousRecord != null)
            {
                prevUtcTime = previousRecord.GetChannelValue(VBoxChannel.Time);
                var prevVelocity = previousRecord.GetChannelValue(VBoxChannel.Speed);
                if (prevVelocity != null) prevVelocity = Math.Round(prevVelocity.Value, 3);
                // Running totals continue from the previous record's own calculated channels,
                // which is why previousRecord must be a record that received them.
                var prevElapsed = previousRecord.GetChannelValue(Melmevo.FileRoutines.ChannelNames.ElapsedTime);
                var prevDistance = previousRecord.GetChannelValue(Melmevo.FileRoutines.ChannelNames.Distance);
                prevHeading = previousRecord.GetChannelValue(VBoxChannel.Heading);
                var prevVerticalVelocity = hasverticalvelocitychannel ? previousRecord.GetChannelValue(VBoxChannel.VerticalVelocity) : null;
                if (prevUtcTime.HasValue)
                {
                    if (gpsSpeedKmh.HasValue && utcTime.HasValue && prevUtcTime.HasValue && prevVelocity.HasValue)
                    {
                        longAccelgrams = LongitudinalAcceleration(new DataNowAndThen(gpsSpeedKmh.Value, prevVelocity.Value), new DataNowAndThen(utcTime.Value, prevUtcTime.Value));
                    }
                    if (gpsSpeedKmh.HasValue && utcTime.HasValue && heading.HasValue && prevUtcTime.HasValue && prevHeading.HasValue)
                    {
                        latAccelgrams = LateralAcceleration(new DataNowAndThen(heading.Value, prevHeading.Value), new DataNowAndThen(utcTime.Value, prevUtcTime.Value), (SpeedKilometresPerHour)gpsSpeedKmh.Value);
                    }
                    if (gpsSpeedKmh.HasValue && utcTime.HasValue && prevUtcTime.HasValue && prevVelocity.HasValue)
                    {
                        // Both speeds at or above the minimum GPS speed: the distance is
                        // integrated from the previous total.
                        if (gpsSpeedKmh.Value >= (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour && prevVelocity.Value >= (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                        {
                            distanceTravelledMetres = (double)Distance((DistanceMetres)prevDistance.Value, new DataNowAndThen(gpsSpeedKmh.Value, prevVelocity.Value), new DataNowAndThen(utcTime.Value, prevUtcTime.Value));
                        }
                        else if (gpsSpeedKmh.Value >= (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour && prevVelocity.Value < (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                        {
                            // Speed rising through the threshold: change is the fraction of the
                            // speed rise spent below it, and only the rest of the distance counts.
                            // For instance, speeds 1 then 5 with a threshold of 2 give change
                            // 0.25, so 75% of the added distance is kept.
                            var change = ((double)SpeedConstants.MinimumGpsSpeedKilometresPerHour - prevVelocity.Value) / (gpsSpeedKmh.Value - prevVelocity.Value);
                            var added = Distance((DistanceMetres)0d, new DataNowAndThen(gpsSpeedKmh.Value, 0d), new DataNowAndThen(utcTime.Value, prevUtcTime.Value));
                            distanceTravelledMetres = prevDistance.GetValueOrDefault() + (double)added * (1 - change);
                        }
                        else
                        {
                            // Current speed below the threshold: the distance is held at the
                            // previous total.
                            distanceTravelledMetres = prevDistance.GetValueOrDefault();
                        }
                    }

                    if (utcTime.HasValue && prevUtcTime.HasValue)
                    {
                        // Without a log rate, elapsed time is built from raw UTC differences. A
                        // forward step adds the difference. A small backward step adds nothing.
                        // Each result is rounded to centiseconds.
                        if (double.IsNaN(lograte))
                        {
                            elapsedTimeSeconds = prevElapsed.GetValueOrDefault();
                            //ELAPSED TIME CROSSOVER CODE
                            if (utcTime.Value > prevUtcTime.Value)
                            {
                                elapsedTimeSeconds += utcTime.Value - prevUtcTime.Value;
                            }
                            else if (prevUtcTime.Value - utcTime.Value > 43200) //Crossover Or Midnight
                            {
                                // A drop of more than half a day is taken as midnight. For
                                // example, 86399.5 then 0.3 adds 0.3 + 86400 - 86399.5 = 0.8
                                // seconds.
                                elapsedTimeSeconds += utcTime.Value;
                                elapsedTimeSeconds = (elapsedTimeSeconds + 86400) - prevUtcTime.Value;
                            }
                            elapsedTimeSeconds = Math.Round(elapsedTimeSeconds, 2);
                        }
                        else if (prevElapsed.HasValue)
                        {
                            //Apply Variable Log Rate On The Fly
                            if (vbbSession != null)
                            {
                                // For VBB sessions the step size follows the session's current
                                // interval, updated from this pair of times, rather than the
                                // nominal log rate.
                                ApplyVariableLogRate(vbbSession, utcTime.Value, prevUtcTime.Value);
                                lograterateExact = vbbSession.MinimumTimeInterval;
                            }

                            elapsedTimeSeconds = (double)Calculate.ElapsedTime((TimeSeconds)prevElapsed.Value, lograterateExact,
                                        new DataNowAndThen(utcTime.Value, prevUtcTime.Value), 0, (SpeedKilometresPerHour)prevVelocity.GetValueOrDefault(), (SpeedKilometresPerHour)2.5);
                        }
                    }

                    if (utcTime.HasValue)
                    {
                        // Both the current and previous vertical velocities are required, and only
                        // the current one is smoothed. The smoother is never null here, because a
                        // vertical velocity is read only when the channel exists, and the smoother
                        // is created under that same condition.
                        if (verticalVelocity.HasValue && prevVerticalVelocity.HasValue)
                        {
                            var smoothedVerticalVelocity = relativeHeightSmoother.GetNextValue(verticalVelocity.Value);
                            relativeHeight = RelativeHeight((DistanceMetres)ChannelsRecordExtension.GetChannelValue(previousRecord, Melmevo.FileRoutines.ChannelNames.RelativeHeightChannelName).GetValueOrDefault(), new DataNowAndThen(smoothedVerticalVelocity, prevVerticalVelocity.Value), new DataNowAndThen(utcTime.Value, prevUtcTime.Value));
                        }
                    }
                }
            }

            var yawRateinDegreePerSeconds = hasimuyawrate ? currentRecord.GetChannelValueFromAnyGroup(Melmevo.FileRoutines.ChannelNames.IMUYawRate) : default(double?);
            double? radiusofturnMetres = default, smoothedCalculatedYawRateInDegreePerSecond = default;
            // Heading-derived yaw rate is computed only when no IMU yaw rate exists, since the
            // smoother is null otherwise. The filter is fed only when both headings are present.
            if (calculatedYawRateSmoother != null && prevHeading.HasValue && heading.HasValue)
            {
                var timedifferenceInSeconds = utcTime.Value - prevUtcTime.Value;
                var calculatedYawRateInDegreePerSecond = GetYawRateFromHeading(heading.Value, prevHeading.Value, timedifferenceInSeconds);
                if (calculatedYawRateInDegreePerSecond == 0)
                {
                    //Workaround for Zero
                    calculatedYawRateInDegreePerSecond = 0.0000001;
                }
                smoothedCalculatedYawRateInDegreePerSecond = calculatedYawRateSmoother.GetNextValue(calculatedYawRateInDegreePerSecond);
            }

            if (hasROT)
            {
                // Evaluates as no speed, or no yaw source of either kind, giving a radius of 0.
                // When hasROT is false the radius stays null and is not written.
                radiusofturnMetres = !gpsSpeedKmh.HasValue || !yawRateinDegreePerSeconds.HasValue && !smoothedCalculatedYawRateInDegreePerSecond.HasValue ? 0 :
                    GetRadiusOfTurn(gpsSpeedKmh.Value, yawRateinDegreePerSeconds, imuyawratechannelunit, smoothedCalculatedYawRateInDegreePerSecond);
            }
            return (elapsedTimeSeconds, distanceTravelledMetres, (double)longAccelgrams, (double)latAccelgrams, relativeHeight.HasValue ? (double)relativeHeight.Value : default(double?), radiusofturnMetres);
        }

        /// <summary>
        /// The IMU path divides speed by yaw rate in radians per second and keeps its sign. The
        /// heading path uses 360/rate seconds per turn times speed, divided by 2π, as an absolute
        /// value. 10 m/s at 10°/s gives about 57.3 m either way. Only the upper bound is capped, at
        /// 1000 m; NaN passes through the cap unchanged.
        /// </summary>
        private double GetRadiusOfTurn(double speedinkmh, double? yawRate, string yawrateunits, double? smoothedCalculatedYawRateInDegreePerSecond = default, double maximumTurnRadiusMetres = 1000)
        {
            double turnRadiusMetres;
            if (!yawRate.HasValue)
            {
                if (!smoothedCalculatedYawRateInDegreePerSecond.HasValue)
                {
                    turnRadiusMetres = double.NaN;
                }
                else
                {
                    var metrespersec = speedinkmh * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    turnRadiusMetres = Math.Abs(360 / smoothedCalculatedYawRateInDegreePerSecond.Value * metrespersec / 2 / Math.PI);
                }
            }
            else
            {
                double yawRateorigradInSecond;
                // Any unit string not in this list is treated as radians per second and used as
                // is.
                if (string.Equals(yawrateunits, "degrees", StringComparison.OrdinalIgnoreCase) || string.Equals(yawrateunits, "degrees/s", StringComparison.OrdinalIgnoreCase) || string.Equals(yawrateunits, "degree/s", StringComparison.OrdinalIgnoreCase) || string.Equals(yawrateunits, "degree", StringComparison.OrdinalIgnoreCase) || string.Equals(yawrateunits, "°") || string.Equals(yawrateunits, "°/s"))
                {
                    yawRateorigradInSecond = Core.Maths.DegreeToRadian(yawRate.Value);
                }
                else
                {
                    yawRateorigradInSecond = yawRate.Value;
                }
                turnRadiusMetres = speedinkmh * SpeedConstants.KilometresPerHourToMetresPerSecond / yawRateorigradInSecond;
            }

            if (turnRadiusMetres > maximumTurnRadiusMetres)
            {
                turnRadiusMetres = maximumTurnRadiusMetres;
            }
            return turnRadiusMetres;
        }

        /// <summary>
        /// Each map is cleared only if it exists; a null map is skipped.
        /// </summary>
        internal void ClearUtcTimeMaps(SessionBase session)
        {
            session.UTCTimeByElapsedTime?.Clear();
            session.UTCTimeByDistance?.Clear();
            session.UTCTimeByVideoTime?.Clear();
            session.UTCTimeByPluginDefinedLinearChannelValue?.Clear();
        }

        /// <summary>
        /// Rebuilds all calculated data for an edited session. It drops cached positions and UTC
        /// maps, removes every auto-calculated session-level channel, redefines the channels and
        /// reruns the calculation with isUpdatingAfterSessionModification set. Each resulting GNSS
        /// record is then indexed into the UTC maps as it is yielded.
        /// </summary>
        internal IEnumerable<ChannelsRecord> PopulateForModifiedSessions(SessionBase session, IEnumerable<ChannelsRecord> records)
        {
            session.PositionsByUtcTime = null;
            ClearUtcTimeMaps(session);
            // ToList takes a snapshot so the removals that follow don't modify the sequence being
            // enumerated.
            var calculatedChannels = session.AvailableSessionLevelChannels.Where(c => c.IsAutoCalculatedChannel).ToList();
            calculatedChannels.ForEach(c => session.RemoveChannel(c.ChannelKey));
            calculatedChannels.ForEach(c => session.AvailableSessionLevelChannels.Remove(c));
            if (session is InMemorySessionBase inm)
            {
                inm.Storage.NoOfMidnightCrosses = 0;
            }

            AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate(session);

            var calculatedRecords = AddCalculatedChannels(session, records, session.LogRate, true);
            List<SessionChannelInfo> aviIndexChannels = null;
            List<SessionChannelInfo> aviSyncChannels = null;
            ChannelsRecord firstRecord = null;
            ChannelsRecord lastRecord = null;
            foreach (var record in calculatedRecords)
            {
                // Video channels are resolved when the first record arrives, after the
                // redefinition above has run. Extra index and sync channels are sorted by key so
                // that the Nth index channel pairs with the Nth sync channel in
                // PopulateUtcTimeMaps.
                if (firstRecord == null)
                {
                    var firstAviIndexChannel = session.AllAvailableChannels.Find(c => c.StandardChannel == VBoxChannel.VideoFileName);
                    var firstAviSyncTimeChannel = session.AllAvailableChannels.Find(c => c.StandardChannel == VBoxChannel.VideoSyncTime);
                    if (firstAviIndexChannel != null && firstAviSyncTimeChannel != null)
                    {
                        aviIndexChannels = new List<SessionChannelInfo>();
                        aviIndexChannels.Add(firstAviIndexChannel);
                        aviSyncChannels = new List<SessionChannelInfo>();
                        aviSyncChannels.Add(firstAviSyncTimeChannel);

                        aviIndexChannels.AddRange(session.AllAvailableChannels.Where(c => c.StandardChannel == VBoxChannel.None &&
                            c.ChannelKey.StartsWith((VBoxChannel.VideoFileName).ToString())).OrderBy(d => d.ChannelKey));

                        aviSyncChannels.AddRange(session.AllAvailableChannels.Where(c => c.StandardChannel == VBoxChannel.None &&
                            c.ChannelKey.StartsWith((VBoxChannel.VideoSyncTime).ToString())).OrderBy(d => d.ChannelKey));
                    }
                    firstRecord = record;
                }
                lastRecord = record;

                if (record is GNSSGroupChannelsRecord gnsRecord)
                {
                    PopulateUtcTimeMaps(session, record, record.GetUtcTimeIncludingDay(), aviIndexChannels, aviSyncChannels);
                }
                yield return record;
            }

            // Start and end times come from the first and last records yielded, of any record
            // type, and become null when no records were produced.
            var startTime = firstRecord?.GetUtcTimeIncludingDay();
            session.StartTime = startTime == null ? null : (TimeSeconds?)startTime.GetValueOrDefault();
            var endTime = lastRecord?.GetUtcTimeIncludingDay();
            session.EndTime = endTime == null ? null : (TimeSeconds?)endTime.GetValueOrDefault();
        }

        /// <summary>
        /// Guards all the maps with a lock on the elapsed-time map, waiting up to two seconds. If
        /// the lock is not obtained, this record is left out of every map.
        /// </summary>
        internal void PopulateUtcTimeMaps(SessionBase session, ChannelsRecord record, double utcTimeWithDay, List<SessionChannelInfo> aviIndexChannels = null, List<SessionChannelInfo> aviSyncChannels = null)
        {
            if (System.Threading.Monitor.TryEnter(session.UTCTimeByElapsedTime, 2000))
            {
                var eta = record.GetChannelValue(Melmevo.FileRoutines.ChannelNames.ElapsedTime).GetValueOrDefault();
                var dist = record.GetChannelValue(Melmevo.FileRoutines.ChannelNames.Distance).GetValueOrDefault();
                // Zero elapsed time or distance, as on the first record, is not mapped. For
                // repeated keys the first UTC time wins, so a distance held while stopped maps to
                // the moment it was first reached.
                if (eta != 0)
                {
                    if (!session.UTCTimeByElapsedTime.ContainsKey((TimeSeconds)eta))
                    {
                        session.UTCTimeByElapsedTime.Add((TimeSeconds)eta, (TimeSeconds)utcTimeWithDay);
                    }
                }
                if (dist != 0)
                {
                    if (!session.UTCTimeByDistance.ContainsKey((DistanceMetres)dist))
                    {
                        session.UTCTimeByDistance.Add((DistanceMetres)dist, (TimeSeconds)utcTimeWithDay);
                    }
                }

                if (aviIndexChannels != null && aviSyncChannels != null && session is IVideoSupportingSession vss)
                {
                    for (int i = 0; i < aviIndexChannels.Count; i++)
                    {
                        var channel = aviIndexChannels[i].ToMelmevoChannel();
                        var channelvalue = record.GetChannelValue(aviIndexChannels[i]);
                        var videotime = record.GetChannelValue(aviSyncChannels[i]);
                        // A sync time of -1 marks a record with no video position. Per file name,
                        // a video-time-to-UTC map is created on first use.
                        if (videotime.HasValue && videotime.Value != -1)
                        {
                            var videosyncTime = (float)videotime.Value;
                            var fileName = vss.GetFileNameFromAVIIndex(channel, channelvalue.Value);
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                Dictionary<float, TimeSeconds> utctimebyvideotime;
                                if (!session.UTCTimeByVideoTime.ContainsKey(fileName))
                                {
                                    utctimebyvideotime = new Dictionary<float, TimeSeconds>();
                                    session.UTCTimeByVideoTime.Add(fileName, utctimebyvideotime);
                                }
                                else
                                {
                                    utctimebyvideotime = session.UTCTimeByVideoTime[fileName];
                                }

                                if (!utctimebyvideotime.ContainsKey(videosyncTime))
                                {
                                    utctimebyvideotime.Add(videosyncTime, (TimeSeconds)utcTimeWithDay);
                                }
                            }
                        }
                    }
                }

                // Releases the same object locked above; this runs only when TryEnter succeeded.
                System.Threading.Monitor.Exit(session.UTCTimeByElapsedTime);
            }
        }
    }
}
