/*
 * Adds lap-timing processing to the base test service's session lifecycle. The first usable GNSS
 * fix of a session is used to look up the circuit. Every GNSS record then gets a Position channel
 * (a running sample index) and a Delta channel, and is added to a rolling buffer. When a run
 * starts or ends, the lap start time and sample positions are updated. When a run ends, the
 * fastest lap (or the lap the user picked) becomes the reference, and every lap's delta is
 * recomputed against it. All of this state is held on the view model. SetReferenceLap must fill
 * ReferenceRecord and ReferenceLocations before CalculateDelta can use them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.TrackDatabaseControls;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    public class LapTimingPluginService : TestServiceBase<LapTimingPluginViewModel, LapTimingRunResult, LapTimingLineResult>
    {
        /// <summary>
        /// Resets the per-session counters before any records arrive, so each session's Position
        /// values start at 0. A null buffer makes AddSampleToBuffer create a new one.
        /// </summary>
        protected override void OnSessionScanInitiated(LapTimingPluginViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);

            /* Set internal settings for processing. */
            plugin.PositionIndex = 0;
            plugin.LapStartTime = 0.0;
            plugin.PositionOffset = 0;
            plugin.LapStartPosition = 0;
            plugin.LastStartPosition = 0;
            plugin.LastIndex = 0;
            plugin.RecordsBuffer = null;
        }

        protected override void OnAllSessionScansFinished(LapTimingPluginViewModel plugin, bool channelSmoothingReload)
        {
            base.OnAllSessionScansFinished(plugin, channelSmoothingReload);

            /* Hack to avoid having to update ICollectionViews manually every time a session is loaded or deleted. */
            if (plugin.ReferenceLap == null)
            {
                return;
            }

            // The view-model change runs through the application dispatcher, like the other
            // view-model updates in this service.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                plugin.ReferenceLap.IsSelected = true;
                plugin.ReferenceLap.RefreshProperties();
            });
        }

        protected override void OnSessionRemoved(LapTimingPluginViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);

            /* Reset variable so next loaded session determines correct circuit. */
            if (!plugin.SessionInfoList.Any())
            {
                plugin.CircuitDetermined = false;
            }
        }

        /// <summary>
        /// Only GNSS records are processed. Delta is worked out before the record is buffered and
        /// before PositionIndex grows, so the record gets Position p and the buffer holds only
        /// earlier samples at that point.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(LapTimingPluginViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            /* Cast record to GNSS type. */
            if (record is GNSSGroupChannelsRecord gnssrecord)
            {
                /* If not done so, work out what circuit was used for this session. */
                if (!plugin.CircuitDetermined)
                {
                    // This stays false and is tried again on later records until DetermineCircuit
                    // accepts a fix.
                    plugin.CircuitDetermined = DetermineCircuit(plugin, gnssrecord);
                }

                /* Add position and delta to the corresponding channels record. */
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Position", plugin.PositionIndex), plugin, false);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Delta", CalculateDelta(plugin, session)), plugin, false);

                /* Store sample in buffer. */
                AddSampleToBuffer(plugin, gnssrecord);

                /* Increment position index. */
                plugin.PositionIndex++;
            }
        }

        protected override void TestRunInitiated(LapTimingPluginViewModel plugin, string testSetupID, LapTimingRunResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);

            // With no start line, the lap start time falls back to 0.
            plugin.LapStartTime = startLine?.GetChannelValue(testRun.Session, plugin, ChannelNames.ElapsedTime) ?? default(double);

            // Set here only for the first lap after a reset. Later laps get it from
            // TestRunCompleted.
            if (plugin.LapStartPosition == 0)
            {
                plugin.LapStartPosition = Convert.ToInt32(startLine?.GetChannelValue(testRun.Session, plugin, "Position") ?? default(double));
            }
        }

        protected override void TestRunCompleted(LapTimingPluginViewModel plugin, string testSetupId, LapTimingRunResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);

            /* Retrieve records in test range. */
            var records = testRun.GetRecordsInTestRange(new List<MelmevoChannel>() { new MelmevoChannel("Position", 0) });
            // With an empty range, the sample positions, reference lap and deltas are all left as
            // they were.
            if (records.Count == 0)
            {
                return;
            }

            /* Extract position of first and last samples and calculate next lap start position. */
            testRun.FirstSample = Convert.ToInt32(records.First().GetChannelValue("Position", plugin, false) ?? -1.0);
            int lastPosition = Convert.ToInt32(records.Last().GetChannelValue("Position", plugin, false) ?? -1.0);
            testRun.LastSample = lastPosition;
            // The next lap starts one sample after this lap ends. For example, a last sample of
            // 340 gives 341. This change makes CalculateDelta recompute its offset on the next
            // record.
            plugin.LapStartPosition = lastPosition + 1;

            /* Determine fastest lap for this session. */
            var fastestLap = FindFastestLap(plugin);

            /* Calculate original lap time delta to fastest lap. */
            testRun.OriginalDelta = (NegatingTimeSeconds)(fastestLap != null ? Math.Round((double)testRun.Time - (double)fastestLap.Time, 3)
                                                                             : double.NaN);

            /* Check if datum lap has changed. */
            if (plugin.ReferenceLap == null || plugin.ReferenceLap != fastestLap)
            {
                SetReferenceLap(plugin, fastestLap);
            }

            /* Update lap properties, including datum information's selection property. */
            SetLapDatumAndDeltaProperties(plugin, fastestLap);
        }

        /// <summary>
        /// Returns null when there are no sessions, no circuit has been determined, or there are no
        /// results. A lap the user picked wins when one is flagged. Otherwise the lap with the
        /// lowest Time is used, and OrderBy keeps the first in AllResults order on a tie.
        /// </summary>
        private LapTimingRunResult FindFastestLap(LapTimingPluginViewModel plugin)
        {
            if (!plugin.SessionInfoList.Any() || !plugin.CircuitDetermined)
            {
                return null;
            }

            var resultRegions = plugin.ResultGridAreas.AllResults().ToList();

            if (!resultRegions.Any())
            {
                return null;
            }

            if (plugin.UserSelectedDatum)
            {
                var userSelectedReference = resultRegions.FirstOrDefault(r => r.ReferenceLap);

                if (userSelectedReference != null)
                {
                    return userSelectedReference;
                }
            }

            return resultRegions.OrderBy(r => r.Time).FirstOrDefault();
        }

        /// <summary>
        /// Clearing all three makes CalculateDelta return 0. When a lap is set, ReferenceRecord and
        /// ReferenceLocations are index-aligned: entry i of one is the location of entry i of the
        /// other.
        /// </summary>
        private void SetReferenceLap(LapTimingPluginViewModel plugin, LapTimingRunResult lapTimingRunResult)
        {
            /* Clear reference lap as none is set. */
            if (lapTimingRunResult == null)
            {
                plugin.ReferenceLap = null;
                plugin.ReferenceRecord = null;
                plugin.ReferenceLocations = null;

                return;
            }

            /* Set reference lap. */
            plugin.ReferenceLap = lapTimingRunResult;
            // Cast throws InvalidCastException if any record in the range is not a
            // GNSSGroupChannelsRecord.
            plugin.ReferenceRecord = plugin.ReferenceLap.GetRecordsInTestRange(VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Height, new List<string>() { ChannelNames.ElapsedTime })
                                                        .Cast<GNSSGroupChannelsRecord>()
                                                        .ToList();
            plugin.ReferenceLocations = plugin.ReferenceRecord.Select(s => s.GetLocation(lapTimingRunResult.Session))
                                                              .ToList();
        }

        /// <summary>
        /// With no fastest lap (no circuit determined yet), every lap's delta is NaN.
        /// </summary>
        private void SetLapDatumAndDeltaProperties(LapTimingPluginViewModel plugin, LapTimingRunResult fastestLap)
        {
            // A lap is flagged as reference only if it is the same instance as fastestLap, so that
            // lap's Delta is 0. For example, a 93.1 s lap against a 91.2 s reference gets 1.9.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                foreach (var lap in plugin.ResultGridAreas.AllResults().ToList())
                {
                    lap.SetReferenceLapProperty(lap == fastestLap);
                    lap.Delta = (NegatingTimeSeconds)(fastestLap != null ? (double)lap.Time - (double)fastestLap.Time : double.NaN);
                }
            });
        }

        /// <summary>
        /// Returns false to retry on the next record when latitude or longitude equals 0 within
        /// 1e-11, or the satellite count is below 4. Any other fix returns true, even if no circuit
        /// is found, so the search runs only once.
        /// </summary>
        private bool DetermineCircuit(LapTimingPluginViewModel plugin, GNSSGroupChannelsRecord record)
        {
            /* Extract position from first GNSS sample. */
            double latitude = record.GetChannelValue(VBoxChannel.Latitude) ?? default(double);
            double longitude = record.GetChannelValue(VBoxChannel.Longitude) ?? default(double);
            double converge = record.GetChannelValue(VBoxChannel.Satellites) ?? default(double);

            /* Make sure latitude, longitude and converge are appropriate, circuit database is available within plugin. */
            if (Maths.Compare(latitude, 0, 0.00000000001) == ValueIs.Equal
                || Maths.Compare(longitude, 0, 0.00000000001) == ValueIs.Equal || Maths.Compare(converge, 4, 0.00000000001) == ValueIs.LessThan)
            {
                return false;
            }

            var discovered = DiscoverCircuit(plugin, latitude, longitude);

            if (discovered == null || !discovered.Any())
            {
                return true;
            }

            // Circuits are offered, and the first one selected, only when IsOutlineLoaded reports
            // that none of their outlines is loaded yet.
            if (!discovered.Any(d => IsOutlineLoaded(plugin, d.filename)))
            {
                plugin.NewCircuits = discovered.Select(c => c.circuit).ToList();
                plugin.Circuit = discovered.First().circuit;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 until a lap start position is known and a reference lap exists. The first
        /// sample matched after an offset reset also gives 0.
        /// </summary>
        private double CalculateDelta(LapTimingPluginViewModel plugin, SessionBase session)
        {
            double delta = 0.0;

            /* Return 0 if start position not found. */
            if (plugin.LapStartPosition == 0)
            {
                return delta;
            }

            /* Recalculate position offset. */
            if (plugin.LapStartPosition != plugin.LastStartPosition)
            {
                // The offset is fixed when the lap start changes. For example, PositionIndex 100
                // and LapStartPosition 95 give an offset of 5.
                plugin.PositionOffset = plugin.PositionIndex - plugin.LapStartPosition;
                plugin.LastStartPosition = plugin.LapStartPosition;

                /* Reset last index. */
                plugin.LastIndex = 0;
            }

            /* Return delta of zero if no datum is set. */
            if (plugin.ReferenceLap == null)
            {
                return delta;
            }

            /* Find closest reference position. */
            bool firstIndex = plugin.LastIndex == 0;
            // With a full 20-entry buffer and offset 5, this reads entry 15, the sample five
            // positions before the current one. Since the offset only changes with the lap start,
            // later calls keep the same lag. The index is valid only while the offset is between 1
            // and the buffer count.
            var plottedLocation = plugin.RecordsBuffer[plugin.RecordsBuffer.Count - plugin.PositionOffset];
            // The previous match index is passed in, and the returned second item becomes the new
            // match. It is used to index ReferenceRecord, which relies on ReferenceRecord and
            // ReferenceLocations being aligned.
            plugin.LastIndex = plottedLocation.GetLocation(session).Value.FindClosestPoint(plugin.ReferenceLocations, plugin.LastIndex).Item2;
            var closestSampleLocation = plugin.ReferenceRecord[plugin.LastIndex];

            /* Calculate new delta. */
            double plottedLocationTime = (double)(plottedLocation.GetChannelValue(ChannelNames.ElapsedTime) ?? default(double)) - plugin.LapStartTime;
            // Both times are measured from the start of their own lap. A positive delta means this
            // lap reached the point later than the reference.
            double closestSampleLocationTime = closestSampleLocation.GetUtcTime() - (double)plugin.ReferenceLap.TestConditionResult.StartOfTest.UtcTime;
            delta = firstIndex ? 0.0 : plottedLocationTime - closestSampleLocationTime;

            // For example, 12.304 − 11.95 gives 0.354, which rounds to 0.35.
            return Math.Round(delta, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Keeps only the 20 newest records. Adding a 21st removes the oldest from the front.
        /// </summary>
        private void AddSampleToBuffer(LapTimingPluginViewModel plugin, GNSSGroupChannelsRecord gnssrecord)
        {
            /* Create new buffer. */
            if (plugin.RecordsBuffer == null)
            {
                plugin.RecordsBuffer = new List<GNSSGroupChannelsRecord>();
            }

            /* Add position to buffer. */
            plugin.RecordsBuffer.Add(gnssrecord);

            /* Clear unnecessary positions. */
            while (plugin.RecordsBuffer.Count > (2 * 10))
            {
                plugin.RecordsBuffer.RemoveAt(0);
            }
        }

        /// <summary>
        /// Does nothing unless the settings are LapTimingSettings. Otherwise it clears the
        /// outlines, the reference lap, the lap start and the user datum, so that laps are
        /// recomputed against the new circuit.
        /// </summary>
        internal void SetCircuitOverlay(LapTimingPluginViewModel plugin, Circuit replacement)
        {
            if (!(plugin.MySetting is LapTimingSettings settings))
            {
                return;
            }

            /* Clear existing data. */
            RemoveAllMapOutlines(plugin, false);
            plugin.ReferenceLap = null;
            plugin.LapStartPosition = 0;
            plugin.UserSelectedDatum = false;

            /* Determine finish line split point for new circuit. */
            var result = GetFilenameAndSplits(plugin, replacement);
            string circuitCirFilename = result.filename;
            var splits = result.splits;

            /* Load circuit outline and added additional enabled splits to settings. */
            LoadCirFile(plugin, circuitCirFilename, true);
            // List.Find returns the first Finish or Start split, or null if there is none.
            settings.AddStartFinish(splits.Find(s => s.Type == SplitType.Finish || s.Type == SplitType.Start));

            /* Skip charting if LapTiming loaded data from disk. */
            if (plugin.IsSessionLoading)
            {
                return;
            }

            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                /* Combine grid areas and plot charts. */
                plugin.ConfigurationChangedCommand.Execute(null);
            });
        }

        internal void UserToggledDatum(LapTimingPluginViewModel plugin, LapTimingRunResult lap)
        {
            // Picking a different lap marks it as the user's datum. Toggling off the current
            // reference clears that mark.
            plugin.UserSelectedDatum = !(plugin.ReferenceLap == lap);

            if (plugin.ReferenceLap == lap)
            {
                SetReferenceLap(plugin, null);
                // Falls back to the fastest result with Run > 0. First throws
                // InvalidOperationException if there is no such result.
                var closestTime = plugin.ResultGridAreas.AllResults()
                                                       .Where(r => r.Run > 0)
                                                       .OrderBy(r => r.Time)
                                                       .First();
                SetReferenceLap(plugin, closestTime);
                SetLapDatumAndDeltaProperties(plugin, closestTime);
                return;
            }

            SetReferenceLap(plugin, lap);
            SetLapDatumAndDeltaProperties(plugin, lap);
        }

        /// <summary>
        /// Returns null when there is no database folder or no circuits are found nearby. Previews
        /// are made on the dispatcher. Only circuits whose .cir file exists are kept.
        /// </summary>
        private List<(Circuit circuit, string filename, List<SplitPoint> splits)> DiscoverCircuit(LapTimingPluginViewModel plugin, double latitude, double longitude)
        {
            if (string.IsNullOrEmpty(plugin.CircuitDatabaseFolder))
            {
                return null;
            }

            var matches = TrackUtilities.GetCircuitsNear(latitude, longitude, false);
            if (matches == null)
            {
                return null;
            }

            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                /* Generate thumbnails for new circuits. */
                matches.ForEach(m => TrackUtilities.GetPreview(m));
            });

            /* Format and return queue. */
            return matches.Select((c, s) => GetFilenameAndSplits(plugin, c))
                          .Where((c, s) => File.Exists(c.filename))
                          .ToList();
        }

        private (Circuit circuit, string filename, List<SplitPoint> splits) GetFilenameAndSplits(LapTimingPluginViewModel plugin, Circuit currentCircuit)
        {
            // With no folder, the default tuple has a null circuit, filename and splits.
            if (string.IsNullOrEmpty(plugin.CircuitDatabaseFolder))
            {
                return default;
            }

            // For example, country FR and name Circuit A give folder\FR\Circuit A.cir.
            return (currentCircuit, Path.Combine(plugin.CircuitDatabaseFolder, currentCircuit.Country, $"{currentCircuit.Name}.cir"), currentCircuit.Splits);
        }
    }
}
