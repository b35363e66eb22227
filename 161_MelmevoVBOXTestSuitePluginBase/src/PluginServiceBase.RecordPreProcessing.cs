using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using System.Linq;
using System.Collections.Generic;
using System;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.Geodetics;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    using Melmevo.WPF.Controls;

    public partial class PluginServiceBase
    {
        internal void DoSamplesPostProcessMain(PluginViewModelBase plugin, SessionBase session, Action<int> ProgressCountInSample)
        {
            if (plugin.NotSupportingVbbForNow && session is VbbSession)
            {
                return;
            }

            if (plugin.ChannelsComputedByPluginMain != null)
            {
                if (plugin.ChannelsComputedByPluginMain.Any(c => c.ComputedBasedOnTestResult))
                {
                    int progress = 0;
                    var dataPresent = session.GetAllRecords(GetRequiredChannelsForData(plugin, session, false).Select(c => c.Chnl).ToList());

                    foreach (var rec in OnRecordsReceivedForSecondIteration(plugin, session, dataPresent).Where(x => x != null))
                    {
                        if (rec is GNSSGroupChannelsRecord)
                        {
                            progress++;
                            ProgressCountInSample(progress);
                        }
                    }
                }
            }
        }

        internal void InitialiseRescan(PluginViewModelBase plugin, SessionBase session)
        {
            plugin.SampleProgress = 0;

            plugin.IsReloadingLonely = true;
        }

        private void RecordReceivedPreProcessMain(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record)
        {
            if (plugin.LastSessionInitiated?.Session?.HasVariableGPSLogRate ?? false)
            {
                var currentTime = record.GetUtcTimeIncludingDay();
                if (plugin.PrevUtcTimeForVariableLogRate.HasValue)
                {
                    var changeInTime = currentTime - plugin.PrevUtcTimeForVariableLogRate;
                    if (changeInTime > 0)
                    {
                        // The rate is the reciprocal of the time between consecutive records. For
                        // example, 0.01 s gives 100. Zero or negative gaps keep the previous rate,
                        // which avoids division by zero on duplicate timestamps.
                        plugin.CurrentVariableLogRate = 1 / changeInTime;
                    }
                }
                // The previous time is updated on every record, even when the gap was not
                // positive.
                plugin.PrevUtcTimeForVariableLogRate = currentTime;
            }

            if (plugin.ExtraSmoothedChannelCreatorForPlugins != null)
            {
                plugin.ExtraSmoothedChannelCreatorForPlugins.Smooth(record, plugin, session);
            }

            if (plugin.OnlineNoSessionPluginLevelSessionInfo != null || (plugin.IsSessionLoading && plugin.LastSessionInitiated != null))
            {
                if (plugin.IsInOnlineMode || plugin.MapVM.HasOutlineFiles_NonSession)
                {
                    if (record is GNSSGroupChannelsRecord rec)
                    {
                        if (!plugin.IsInOnlineMode && plugin.MapVM.HasOutlineFiles_NonSession)
                        {
                            if (!plugin.ChannelsComputedByPluginMain.Any(c => c.Channel.Name == "DistanceToLine"))
                            {
                                return;
                            }
                        }

                        // Distance-to-line tracking is skipped entirely while a lone rescan is
                        // running; InitialiseRescan sets this flag.
                        if (plugin.IsReloadingLonely)
                        {
                            return;
                        }

                        var didTrack = plugin.MapVM.Track(rec,
                         plugin.IsSessionLoading ? plugin.LastSessionInitiated : plugin.OnlineNoSessionPluginLevelSessionInfo,
                            plugin?.LastSessionInitiated?.Session != null ? plugin.LastSessionInitiated.Session.LogRate : Melmevo.SessionManager.SessionsMaster.Instance.GetOnlineConnectionSession(plugin?.HostId).LogRate, plugin.CurrentUTCTime, plugin.CurrentSpeed, out var signedDist, out var onLeftSide, out var predictedSignedDist, out var onPredictedLeftSide);

                        // Track returns unsigned distances plus a side flag. Right-hand side is
                        // negative, so the sign changes when the vehicle crosses the line.
                        if (!onLeftSide)
                        {
                            signedDist = -signedDist;
                        }

                        if (!onPredictedLeftSide)
                        {
                            predictedSignedDist = -predictedSignedDist;
                        }

                        // If tracking fails, the last tracked distances are carried forward. The
                        // stored previous values only change on a successful track.
                        if (!didTrack)
                        {
                            signedDist = plugin.PrevDistToNearestLine;
                            predictedSignedDist = plugin.PrevPredictedDistToNearestLine;
                        }
                        else
                        {
                            plugin.PrevDistToNearestLine = signedDist;
                            plugin.PrevPredictedDistToNearestLine = predictedSignedDist;
                        }

                        if (!double.IsNaN(signedDist))
                        {
                            // The NaN guard stops a NaN from being written when neither Track nor
                            // any previous value gave a distance.
                            var outlineDistChnl = new MelmevoChannel("DistanceToLine", signedDist);
                            record.AddOrModifyChannelValue(session, outlineDistChnl, plugin);
                        }

                        if (plugin.MapVM.PathFollow && !double.IsNaN(predictedSignedDist))
                        {
                            var predictedOutlineDistChnl = new MelmevoChannel("PredictedDistanceToLine", predictedSignedDist);
                            record.AddOrModifyChannelValue(session, predictedOutlineDistChnl, plugin);
                        }
                    }
                }
            }

            // Runs unconditionally (not gated on path-following / online mode).
            // ComputeXYComparePerpendicularDistance short-circuits when the compare settings
            // are missing, so it stays cheap for sessions without them.
            try
            {
                // Per-record exceptions are swallowed here, so a failure leaves that record's
                // XYCompare_Distance unwritten. Any per-scan state already changed stays as it
                // was.
                ComputeXYComparePerpendicularDistance(plugin, session, record);
            }
            catch
            {
                // Swallow per-record exceptions so a single bad record does not break the
                // rest of session post-processing.
            }
        }

        // Per-record orchestrator. Keeps a window of recent GNSS records sized to the lag
        // plus 3 rows. The processing record is the second newest one; the reference
        // position is read from it, and the IMU positions at the lagged index and either
        // side of it form two segments. The distance from the reference to those segments
        // (or a heading-based fallback) is written to the XYCompare_Distance channel of the
        // processing record. Records where the reference did not change are held and
        // back-filled once the next fresh reference arrives.
        private void ComputeXYComparePerpendicularDistance(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record)
        {
            if (session is null)
            {
                return;
            }

            if (plugin.MapVM is null)
            {
                // Map view model not attached - cannot reach the compare settings.
                return;
            }

            if (!(record is GNSSGroupChannelsRecord gpsRecord))
            {
                return;
            }

            var sessionKey = session.SessionKey;
            var compare = plugin.MapVM.GetXYComparisonSettings(sessionKey);
            if (!IsCompareSettingsUsable(compare))
            {
                return;
            }

            var state = plugin.GetXYComparePerScanState(sessionKey);
            state.RecordCount++;

            // Reset per-scan state at the first record of the scan so stale ring buffer /
            // back-fill state does not leak in.
            if (state.RecordCount == 1)
            {
                state.Reset();
                state.RecordCount = 1;
            }

            var logRate = session.LogRate > 0 ? session.LogRate : 100;
            // Lag in rows is seconds times log rate, rounded and floored at 0. For example, 0.25 s
            // at 100 Hz gives 25 rows, and a negative setting gives 0.
            var staticLagRows = System.Math.Max(0, (int)System.Math.Round(compare.TimeLagSeconds * logRate));
            var medianLagRows = System.Math.Max(0, (int)System.Math.Round(compare.DetectedMedianLagSeconds * logRate));
            // With auto-detect on, the buffer keeps twice the median lag, or the static lag if
            // that is larger. This leaves room for a detected lag that runs above the median. The
            // effective lag is later clamped to this value.
            var bufferLagRows = compare.AutoDetectTimeLag
                ? System.Math.Max(staticLagRows, medianLagRows * 2)
                : staticLagRows;
            // The 3 extra rows are the processing record at Count-2, the newest record after it,
            // and one row on each side of the lagged index. With effectiveLagRows <=
            // bufferLagRows, prevIdx stays at 0 or above and nextIdx stays inside the window.
            var windowSize = bufferLagRows + 3;

            state.RecentRecords.Add(gpsRecord);
            while (state.RecentRecords.Count > windowSize)
            {
                state.RecentRecords.RemoveAt(0);
            }

            // Resolve IMU position channels from the session.
            ResolveImuLatLonChannels(session, compare,
                plugin,
                out var imuLatChnl, out var imuLonChnl);

            if (state.RecentRecords.Count < windowSize)
            {
                // Not enough history yet - leave the record's compare column untouched.
                return;
            }

            // The processing record is the second newest, not the newest. This way the newest
            // record is always present in the window.
            var processingIndex = state.RecentRecords.Count - 1 - 1;
            var effectiveLagRows = ResolveEffectiveLagRows(state, compare, session, state.RecentRecords[processingIndex], staticLagRows, medianLagRows, bufferLagRows, plugin);
            // Because of the clamp in ResolveEffectiveLagRows, nowIdx is at least 1. For example,
            // windowSize 28 and lag 25 give processingIndex 26, nowIdx 1, prevIdx 0 and nextIdx 2.
            var nowIdx = processingIndex - effectiveLagRows;
            var prevIdx = nowIdx - 1;
            var nextIdx = nowIdx + 1;

            var newestRecord = state.RecentRecords[processingIndex];
            var prevRec = state.RecentRecords[prevIdx];
            var nowRec = state.RecentRecords[nowIdx];
            var nextRec = state.RecentRecords[nextIdx];

            // Reference position is read from the processing record.
            if (!TryReadFreshReferenceLatLon(newestRecord, compare, plugin, out var refLat, out var refLon))
            {
                return;
            }

            // A repeated reference is held and returns before FreshCount, PrevRef* or the distance
            // channel are touched. Its XYCompare_Distance is only written later by
            // BackFillHeldRecords.
            if (!IsFreshSample(state, refLat, refLon))
            {
                state.HeldRecords.Add(newestRecord);
                return;
            }

            state.FreshCount++;
            state.PrevRefLat = refLat;
            state.PrevRefLon = refLon;

            // This check comes after the fresh-sample bookkeeping. As a result, the reference
            // still advances even when no IMU channels exist, and held records from before stay
            // queued.
            if (imuLatChnl is null || imuLonChnl is null)
            {
                // Reference resolved but no IMU position channels - cannot compute the segments.
                return;
            }

            // Read IMU positions either side of the lagged index, building the segments to project onto.
            var prev = ReadImuPoint(prevRec, imuLatChnl, imuLonChnl, plugin, session);
            var now = ReadImuPoint(nowRec, imuLatChnl, imuLonChnl, plugin, session);
            var next = ReadImuPoint(nextRec, imuLatChnl, imuLonChnl, plugin, session);

            // Any missing endpoint discards the held records and PrevFreshD. The next fresh sample
            // then starts a new back-fill run instead of interpolating across the gap.
            if (prev is null || now is null || next is null)
            {
                // Segment geometry is invalid for this lag frame - drop the back-fill state.
                state.HeldRecords.Clear();
                state.PrevFreshD = null;
                return;
            }

            // Lat/lon channel values are divided by 60 before being passed to FromDegrees.
            // ReadImuPoint uses the same scaling, so both points are in the same units.
            var refGeo = Geodetic.FromDegrees(refLat / 60d, refLon / 60d, 0);

            var alphaDist = TryProjectOntoSegment(prev, now, refGeo);
            var betaDist = TryProjectOntoSegment(now, next, refGeo);

            var perpDist = ChooseSegmentDistanceOrFallback(alphaDist, betaDist,
                nowRec, now, compare, plugin, refGeo, state);

            // A non-finite distance is still written as NaN on the processing record. It also
            // resets back-fill, so held records are never interpolated toward NaN.
            if (double.IsNaN(perpDist) || double.IsInfinity(perpDist))
            {
                WritePerpDistance(session, plugin, newestRecord, double.NaN);
                state.HeldRecords.Clear();
                state.PrevFreshD = null;
                return;
            }

            WritePerpDistance(session, plugin, newestRecord, perpDist);

            // Back-fill any held records with a linear interpolation between prevFreshD
            // (last fresh d) and perpDist (this fresh d).
            BackFillHeldRecords(session, plugin, state, perpDist);

            state.PrevFreshD = perpDist;

            // Capture a map point for fresh samples only, together with the lag in
            // seconds for this sample (effectiveLagRows / logRate).
            var sampleLagSeconds = effectiveLagRows / logRate;
            // Map points are added only for fresh samples that produced a finite distance.
            // FreshPoints, FreshUtcTimes and FreshLagSeconds grow together and stay index-aligned.
            CaptureFreshMapPoint(state, session, newestRecord, refGeo, sampleLagSeconds);
        }

        // Returns the static lag (rows) unless auto-detect is on; then derives the lag from
        // the GNSS and IMU time-of-day channels, falling back to the last detected lag or the
        // median lag, and clamps it to the buffer lag.
        private static int ResolveEffectiveLagRows(XYComparePerScanState state,
            XYComparisonSettings compare,
            SessionBase session,
            GNSSGroupChannelsRecord gpsRecord,
            int staticLagRows,
            int medianLagRows,
            int bufferLagRows,
            PluginViewModelBase plugin)
        {
            if (!compare.AutoDetectTimeLag)
            {
                return staticLagRows;
            }

            if (!state.DynamicLagChannelsResolved)
            {
                // Time-of-day channels are looked up once per scan. A failed lookup is cached as
                // null, and detection then relies on the fallback lags.
                var channels = Extensions.GetAllChannels(session, plugin);
                state.GnssTodChannel = channels?.FirstOrDefault(c => c?.ChannelName == "GNSSToD")?.ToChannelInfo()?.Channel;
                state.ImuTodChannel = channels?.FirstOrDefault(c => c?.ChannelName == "IMUToD")?.ToChannelInfo()?.Channel;
                state.DynamicLagChannelsResolved = true;
            }

            int? dynamicRows = null;
            if (state.GnssTodChannel != null && state.ImuTodChannel != null)
            {
                var gnssTod = gpsRecord.GetChannelValueFromAnyGroup(state.GnssTodChannel, plugin);
                var imuTod = gpsRecord.GetChannelValueFromAnyGroup(state.ImuTodChannel, plugin);
                if (gnssTod.HasValue && imuTod.HasValue &&
                    !(gnssTod.Value == 0 && imuTod.Value == 0) &&
                    imuTod.Value >= gnssTod.Value)
                {
                    // Dynamic lag is IMU time-of-day minus GNSS time-of-day. Both are treated as
                    // milliseconds. Negative deltas and the all-zero pair are ignored.
                    double deltaMilliseconds = imuTod.Value - gnssTod.Value;
                    double deltaSeconds = deltaMilliseconds / 1000d;
                    var logRateLocal = session.LogRate > 0 ? session.LogRate : 100;
                    double sampleIntervalSeconds = 1d / logRateLocal;
                    // The delta is snapped to whole sample intervals. For example, 247 ms at 100
                    // Hz gives 0.25 s and then 25 rows. The second rounding only removes
                    // floating-point drift.
                    double roundedLagSeconds = System.Math.Round(deltaSeconds / sampleIntervalSeconds) * sampleIntervalSeconds;
                    roundedLagSeconds = System.Math.Round(roundedLagSeconds * logRateLocal) / logRateLocal;
                    dynamicRows = System.Math.Max(0, (int)System.Math.Round(roundedLagSeconds * logRateLocal));
                }
            }

            int desiredRows;
            if (dynamicRows.HasValue)
            {
                state.LastDynamicLagRows = dynamicRows;
                desiredRows = dynamicRows.Value;
            }
            else
            {
                // When this record has no usable time-of-day, the last dynamic lag is reused. The
                // median lag is used only if none has been seen yet in this scan.
                desiredRows = state.LastDynamicLagRows ?? medianLagRows;
            }
            // The lag is clamped to bufferLagRows so the lagged indices stay inside the record
            // window.
            return System.Math.Min(desiredRows, bufferLagRows);
        }

        private static bool IsCompareSettingsUsable(XYComparisonSettings compare)
        {
            if (compare == null)
            {
                return false;
            }

            if (compare.LatitudeChannel?.Channel == null)
            {
                return false;
            }

            if (compare.LongitudeChannel?.Channel == null)
            {
                return false;
            }

            if (compare.HeadingChannel?.Channel == null)
            {
                return false;
            }

            return true;
        }

        // Single point of truth for "is the reference GPS valid right now?".
        // Treats missing values, NaN *and* (0, 0) as invalid.
        private static bool TryReadFreshReferenceLatLon(GNSSGroupChannelsRecord rec,
            XYComparisonSettings compare,
            PluginViewModelBase plugin,
            out double refLat,
            out double refLon)
        {
            refLat = 0;
            refLon = 0;

            double? latRaw = rec.GetChannelValueFromAnyGroup(compare.LatitudeChannel.Channel, plugin);
            double? lonRaw = rec.GetChannelValueFromAnyGroup(compare.LongitudeChannel.Channel, plugin);

            if (!latRaw.HasValue || !lonRaw.HasValue)
            {
                return false;
            }

            // An exact (0, 0) is checked before NaN and is treated as invalid as well. A real
            // position exactly on the origin would also be rejected.
            if (latRaw.Value == 0 && lonRaw.Value == 0)
            {
                return false;
            }

            if (double.IsNaN(latRaw.Value) || double.IsNaN(lonRaw.Value))
            {
                return false;
            }

            refLat = latRaw.Value;
            // Only the reference longitude uses the compare setting's inversion. IMU points use
            // session.InvertLongitude instead.
            refLon = compare.InvertLongitude ? -lonRaw.Value : lonRaw.Value;
            return true;
        }

        // Stuck-reference filter: a (lat, lon) pair that is identical to the previously
        // fresh pair is treated as held, so it does not advance the back-fill state.
        private static bool IsFreshSample(
            XYComparePerScanState state,
            double refLat,
            double refLon)
        {
            // This uses exact floating-point equality, so any change at all counts as a fresh
            // sample.
            if (state.PrevRefLat.HasValue && state.PrevRefLon.HasValue &&
                refLat == state.PrevRefLat.Value && refLon == state.PrevRefLon.Value)
            {
                return false;
            }

            // First sample (no PrevRefLat / PrevRefLon yet) is always fresh,
            // and a value that changed at all is also fresh.
            return true;
        }

        // Resolve the IMU position channels from the session.
        // 1) Use session.LatitudeChannel / session.LongitudeChannel unless their names equal
        //    the reference channel names, so the reference is never read again as "IMU".
        // 2) Otherwise take the first session channel whose StandardChannel is Latitude /
        //    Longitude and whose name differs from the reference lat/lon names.
        private static void ResolveImuLatLonChannels(SessionBase session,
            XYComparisonSettings compare, PluginViewModelBase plugin, out MelmevoChannel imuLatChnl, out MelmevoChannel imuLonChnl)
        {
            var refLatName = compare.LatitudeChannel.ChannelName;
            var refLonName = compare.LongitudeChannel.ChannelName;

            // A session channel is rejected when it has the same name as the reference channel.
            // Otherwise the reference would be compared with itself and always give zero.
            imuLatChnl = session.LatitudeChannel != null &&
                         !string.IsNullOrEmpty(session.LatitudeChannel.Name) &&
                         session.LatitudeChannel.Name != refLatName ? session.LatitudeChannel : null;
            imuLonChnl = session.LongitudeChannel != null &&
                         !string.IsNullOrEmpty(session.LongitudeChannel.Name) &&
                         session.LongitudeChannel.Name != refLonName ? session.LongitudeChannel : null;

            if (imuLatChnl != null && imuLonChnl != null)
            {
                return;
            }

            // The channel list is fetched only if at least one IMU channel is still unresolved.
            var all = session.GetAllChannels(plugin);
            if (imuLatChnl is null)
            {
                var latCandidate = all?.FirstOrDefault(c =>
                    c.StandardChannel == VBoxChannel.Latitude &&
                    c.ChannelName != refLatName);
                imuLatChnl = latCandidate?.ToChannelInfo()?.Channel;
            }

            if (imuLonChnl is null)
            {
                var lonCandidate = all?.FirstOrDefault(c =>
                    c.StandardChannel == VBoxChannel.Longitude &&
                    c.ChannelName != refLonName);
                imuLonChnl = lonCandidate?.ToChannelInfo()?.Channel;
            }
        }

        // Uses the smaller of the available segment distances. When both segment
        // projections are unavailable, falls back to the IMU position plus heading
        // perpendicular distance, holding the last good heading at low speed.
        // Returns 0 if the heading channel has no value.
        private double ChooseSegmentDistanceOrFallback(double? segADist,
            double? segBDist,
            GNSSGroupChannelsRecord nowRecord,
            ImuPoint imuNow,
            XYComparisonSettings compare,
            PluginViewModelBase plugin,
            Geodetic refGeo,
            XYComparePerScanState state)
        {
            // The smaller distance is used when both segments project. This covers a reference
            // near the shared vertex at the now index.
            if (segADist.HasValue && segBDist.HasValue)
            {
                return System.Math.Min(segADist.Value, segBDist.Value);
            }

            if (segADist.HasValue)
            {
                return segADist.Value;
            }

            if (segBDist.HasValue)
            {
                return segBDist.Value;
            }

            double? rawHeading = nowRecord.GetChannelValueFromAnyGroup(compare.HeadingChannel.Channel, plugin);
            // With no heading value, this returns 0 rather than NaN, so a zero distance is written
            // and used for back-fill.
            if (!rawHeading.HasValue)
            {
                return 0;
            }

            var effectiveHeading = rawHeading.Value;
            // Below the low-speed threshold, heading is unreliable, so the last heading from above
            // the threshold is reused. If none exists yet, the raw value is used.
            if (imuNow.Speed >= LowSpeedHeadingHoldThresholdKmh)
            {
                state.LastGoodHeading = effectiveHeading;
            }
            else if (state.LastGoodHeading.HasValue)
            {
                effectiveHeading = state.LastGoodHeading.Value;
            }

            return ComputePerpFromPointAndHeading(imuNow, effectiveHeading, refGeo);
        }

        private static void WritePerpDistance(SessionBase session, PluginViewModelBase plugin,
            ChannelsRecord targetRecord, double value)
        {
            var channel = new MelmevoChannel("XYCompare_Distance", value);
            targetRecord.AddOrModifyChannelValue(session, channel, plugin);
        }

        // Linear back-fill - for each held record i (chronological order) d = prevFreshD +
        // (perpDist - prevFreshD) * ((i + 1) / N) where N = heldRecords.Count + 1. Does not
        // compensate for genuine vehicle accel / decel.
        private static void BackFillHeldRecords(
            SessionBase session,
            PluginViewModelBase plugin,
            XYComparePerScanState state,
            double perpDist)
        {
            // With no previous fresh distance, there is nothing to interpolate from. Held records
            // are dropped without a value.
            if (!state.PrevFreshD.HasValue || state.HeldRecords.Count == 0)
            {
                state.HeldRecords.Clear();
                return;
            }

            var startDist = state.PrevFreshD.Value;
            // N counts the held records plus the fresh one, so the fractions stop short of 1. For
            // example, 3 held records between 2.0 and 6.0 get 3.0, 4.0 and 5.0.
            var n = state.HeldRecords.Count + 1;
            for (int i = 0; i < state.HeldRecords.Count; i++)
            {
                var fraction = (double)(i + 1) / n;
                var interpolated = startDist + (perpDist - startDist) * fraction;
                WritePerpDistance(session, plugin, state.HeldRecords[i], interpolated);
            }

            state.HeldRecords.Clear();
        }

        // Stores the reference point, in the session's local frame, together with the
        // record's UTC time and the sample lag, for display on the map.
        private static void CaptureFreshMapPoint(
            XYComparePerScanState state,
            SessionBase session,
            ChannelsRecord gpsRecord,
            Geodetic refGeo,
            double sampleLagSeconds)
        {
            session.GetPositionReference(out var referenceEcef, out var referenceGeodetic);
            
            // If the session has no position reference, no map point is added, and the three fresh
            // lists stay the same length.
            if (referenceGeodetic == null || referenceEcef == null)
            {
                return; // no reference configured - skip rather than guess
            }

            var refEcef = refGeo.ToEcefEGM96();
            var originGeodetic = referenceGeodetic.Value;
            var originEcef = referenceEcef.Value;
            var refNed = refEcef.ToNed(ref originGeodetic, ref originEcef);

            state.FreshPoints.Add(new LatLongAndXY(refGeo, refNed, null));
            state.FreshUtcTimes.Add(gpsRecord.GetUtcTimeIncludingDay());
            state.FreshLagSeconds.Add(sampleLagSeconds);
        }

        private static ImuPoint ReadImuPoint(GNSSGroupChannelsRecord rec,
            MelmevoChannel latCh, MelmevoChannel lonCh,
            PluginViewModelBase plugin, SessionBase session)
        {
            if (rec is null)
            {
                return null;
            }

            var latRaw = rec.GetChannelValueFromAnyGroup(latCh, plugin);
            var lonRaw = rec.GetChannelValueFromAnyGroup(lonCh, plugin);
            // A missing speed becomes 0. That puts the point below the low-speed threshold, so it
            // is skipped for segment projection.
            var spdRaw = rec.GetChannelValue(VBoxChannel.Speed, plugin);

            if (!latRaw.HasValue || !lonRaw.HasValue)
            {
                return null;
            }

            // Exact (0,0) is the "no acquisition / timed-out" sentinel and would project
            // the segment onto the origin.
            if (latRaw.Value == 0 && lonRaw.Value == 0)
            {
                return null;
            }

            if (double.IsNaN(latRaw.Value) || double.IsNaN(lonRaw.Value))
            {
                return null;
            }

            var lonValue = session.InvertLongitude ? -lonRaw.Value : lonRaw.Value;
            var geo = Geodetic.FromDegrees(latRaw.Value / 60d, lonValue / 60d, 0);
            return new ImuPoint
            {
                Geo = geo,
                Ecef = geo.ToEcefEGM96(),
                Speed = spdRaw.GetValueOrDefault()
            };
        }

        // Distance from refGeo to the segment pA -> pB, computed in pA's local NED frame.
        // Returns null when either endpoint is missing or below the low-speed threshold,
        // or when the projection does not fall on the segment.
        private static double? TryProjectOntoSegment(ImuPoint pA, ImuPoint pB, Geodetic refGeo)
        {
            if (pA is null || pB is null)
            {
                return null;
            }

            // A segment is skipped if either endpoint is below the speed threshold. Positions that
            // are close together at low speed do not define a reliable direction.
            if (pA.Speed < LowSpeedHeadingHoldThresholdKmh)
            {
                return null;
            }

            if (pB.Speed < LowSpeedHeadingHoldThresholdKmh)
            {
                return null;
            }

            // Both B and the reference are expressed in A's local NED frame, with A at the origin.
            // The 2D test uses North/East only, so height is ignored.
            var nedA = pB.Ecef.ToNed(ref pA.Geo, ref pA.Ecef);
            var refEcef = refGeo.ToEcefEGM96();
            var nedRef = refEcef.ToNed(ref pA.Geo, ref pA.Ecef);

            var referencePoint = new Point(0, 0);
            var directionPoint = new Point(nedA.North, nedA.East);

            var distanceToLineSquared = Geometry.GetDistanceSquareBetweenPointAndLineSegment(
                new Point(nedRef.North, nedRef.East),
                referencePoint,
                directionPoint,
                false,
                out _,
                out var intersects);

            // The false flag confines the test to the segment itself. A reference that projects
            // outside it gives null, so the other segment or the heading fallback is used.
            if (!intersects)
            {
                return null;
            }

            return System.Math.Sqrt(distanceToLineSquared);
        }

        // IMU-position plus heading fallback: distance from the reference to the line
        // through the IMU position along the heading, computed in the IMU position's
        // local NED frame.
        private static double ComputePerpFromPointAndHeading(ImuPoint pA, double headingDeg, Geodetic refGeo)
        {
            // headingDeg is geographic bearing (deg, 0 = north, clockwise).
            var refEcef = refGeo.ToEcefEGM96();
            var nedRef = refEcef.ToNed(ref pA.Geo, ref pA.Ecef);

            var headingRad = headingDeg * System.Math.PI / 180d;

            var referencePoint = new Point(0, 0);
            // With north on X and east on Y, (cos, sin) of a clockwise-from-north bearing is the
            // unit travel direction. Passing true treats it as an infinite line, so the distance
            // is always perpendicular.
            var directionPoint = new Point(System.Math.Cos(headingRad), System.Math.Sin(headingRad));

            var distanceToLineSquared = Geometry.GetDistanceSquareBetweenPointAndLineSegment(
                new Point(nedRef.North, nedRef.East),
                referencePoint,
                directionPoint,
                true,
                out _,
                out _);

            return System.Math.Sqrt(distanceToLineSquared);
        }
    }
}
