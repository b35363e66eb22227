/*
 * Buffers raw longitudinal acceleration, yaw rate, speed and lateral-deviation samples while a
 * session is scanned, and writes causally filtered acceleration and yaw rate into the
 * plugin-defined channels IIHS_FilteredLngAccel and IIHS_FilteredYawRate. When a session scan
 * finishes, or an in-memory (offline) run completes, the buffered raw samples are refiltered with
 * a zero-phase Butterworth filter and each matching result is recalculated from them. After a
 * scan, the overwritten channel values and AEB/AES event markers are added as well. The buffers
 * are shared state on the view model: they are allocated at scan start, consumed and set to null
 * after recalculation, and set to null again on restart. Record preprocessing does nothing while
 * they are null. Line results drive the FCW, impact, AEB and AES events, and custom gauges report
 * test status, FCW state and time-to-collision.
 */
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
	/// <summary>
	/// Hooks into the base test service's scan, line-result, run-completion and gauge callbacks,
	/// keeping all per-scan data on the IIHSFCPTestViewModel rather than in fields of its own.
	/// </summary>
	public class IIHSFCPTestService : TestServiceBase<IIHSFCPTestViewModel, IIHSFCPTestResult, IIHSFCPLineResult>
	{
		/// <summary>
		/// Used by the offline status gauge: a run whose end time lies 0 to 30 seconds before the
		/// current record counts as just ended.
		/// </summary>
		private const double CompletePhaseMaxDurationSeconds = 30;

		protected override void OnSessionScanInitiated(IIHSFCPTestViewModel plugin, SessionBase session)
		{
			base.OnSessionScanInitiated(plugin, session);
			// New filter instances per scan so causal filter state from an earlier session does
			// not leak into this one.
			plugin.AccelFilter = new ButterworthFilter(session.LogRate, 6.0, 12);
			plugin.YawRateFilter = new ButterworthFilter(session.LogRate, 6.0, 12);
			plugin.HasImu = session.HasImu;
			plugin.RawAccelValues = new List<double>();
			plugin.AccelRecordUtcTimes = new List<double>();
			plugin.RawYawRateValues = new List<double>();
			plugin.YawRateRecordUtcTimes = new List<double>();
			plugin.SessionLogRate = session.LogRate;
			// Records are cached only for sessions that are not in-memory; when AccelRecords is
			// null, OverwriteFilteredChannelValues re-reads the records from the session instead.
			if (session is not InMemorySessionBase)
			{
				plugin.AccelRecords = new List<ChannelsRecord>();
				plugin.YawRateRecords = new List<ChannelsRecord>();
			}
			plugin.SpeedValues = new List<double>();
			plugin.SpeedRecordUtcTimes = new List<double>();
			plugin.LatDevValues = new List<double>();
			plugin.LatDevRecordUtcTimes = new List<double>();
			plugin.TestJustCompleted = false;
			plugin.PreviousTtcValue = null;

			var setting = (IIHSFCPSettings)plugin.MySetting;
			if (plugin.HasImu == true)
			{
				// The yaw-rate channel is taken from the first IMU channel only when the session
				// has an IMU; otherwise the setting keeps whatever value it already had.
				setting.YawRateChannel = session.ImuChannels.Item1;
			}
			// Becomes null when the session has no such channel, which turns off acceleration
			// buffering in OnRecordReceivedPreProcess.
			setting.XAccelChannel = session.GetSessionChannelInfo("Longitudinal acceleration", plugin)?.ToMelmevoChannel(false);
		}

		protected override void OnRecordReceivedPreProcess(IIHSFCPTestViewModel plugin, SessionBase session, ChannelsRecord record)
		{
			base.OnRecordReceivedPreProcess(plugin, session, record);

			// The buffers are null between the phaseless recalculation (or a restart) and the next
			// scan start, so records arriving then are not buffered.
			if (plugin.RawAccelValues == null)
			{
				return;
			}

			var setting = (IIHSFCPSettings)plugin.MySetting;

			if (setting.XAccelChannel != null &&
				!string.IsNullOrEmpty(setting.XAccelChannel.Name) &&
				record.IsInSameGroupAsChannel(setting.XAccelChannel, plugin, session))
			{
				// A missing value is stored as 0.0 so the acceleration lists stay one-to-one with
				// acceleration-group records, which the later index-based overwrite relies on.
				var rawAccel = record.GetChannelValue(setting.XAccelChannel.Name, plugin) ?? 0.0;
				var utcTime = record.GetUtcTimeIncludingDay();
				plugin.RawAccelValues.Add(rawAccel);
				plugin.AccelRecordUtcTimes.Add(utcTime);

				// This causal value is provisional; it is replaced by the zero-phase value once
				// the scan finishes.
				var filtered = plugin.AccelFilter.GetNextValue(rawAccel);
				record.AddOrModifyChannelValue(session, new MelmevoChannel("IIHS_FilteredLngAccel", filtered), plugin);

				// Keeps index i of AccelRecords paired with index i of RawAccelValues; stays a
				// no-op for in-memory sessions where the list was never created.
				plugin.AccelRecords?.Add(record);

				// Speed is sampled only on acceleration-group records, and keeps its own time list
				// because records without speed are skipped.
				var speed = record.GetChannelValue(VBoxChannel.Speed);
				if (speed.HasValue)
				{
					plugin.SpeedValues.Add(speed.Value);
					plugin.SpeedRecordUtcTimes.Add(utcTime);
				}
			}

			if (setting.YawRateChannel != null &&
				!string.IsNullOrEmpty(setting.YawRateChannel.Name) &&
				record.IsInSameGroupAsChannel(setting.YawRateChannel, plugin, session))
			{
				var rawYr = record.GetChannelValue(setting.YawRateChannel.Name, plugin);
				// Records without a yaw-rate value are skipped entirely, so the yaw lists only
				// count records that carry a value; the session-based overwrite applies the same
				// HasValue test to stay aligned.
				if (rawYr.HasValue)
				{
					plugin.RawYawRateValues.Add(rawYr.Value);
					plugin.YawRateRecordUtcTimes.Add(record.GetUtcTimeIncludingDay());
					var filteredYr = plugin.YawRateFilter.GetNextValue(rawYr.Value);
					record.AddOrModifyChannelValue(session, new MelmevoChannel("IIHS_FilteredYawRate", filteredYr), plugin);

					plugin.YawRateRecords?.Add(record);
				}
			}

			// Lateral deviation is read from every record regardless of channel group.
			var latDev = record.GetChannelValue("LatRtg-st1", plugin);
			if (latDev.HasValue)
			{
				plugin.LatDevValues.Add(latDev.Value);
				plugin.LatDevRecordUtcTimes.Add(record.GetUtcTimeIncludingDay());
			}
		}

		protected override void OnAllSessionScansFinished(IIHSFCPTestViewModel plugin, bool channelSmoothingReload)
		{
			base.OnAllSessionScansFinished(plugin, channelSmoothingReload);

			var setting = (IIHSFCPSettings)plugin.MySetting;
			// Existing thresholds are cleared first so a rescan does not add a second copy of each
			// band.
			ClearThresholds(plugin);
			var session = plugin.SessionInfoList?.FirstOrDefault()?.Session;

			var latDevSessionChannel = session?.GetSessionChannelInfo("LatRtg-st1", plugin);
			if (latDevSessionChannel != null)
			{
				var latDevChannel = latDevSessionChannel.ToChannelInfo();
				// 0.2 in the channel's default unit is converted to the user's unit, giving a
				// yellow band of ±tolerance around zero.
				var tolerance = CommonFunctions.Instance.ConvertToUserUnit(0.2, latDevChannel, false);

				AddThresholdInformation(plugin, latDevChannel,
					yellowMinimum: -tolerance, yellowMaximum: tolerance);
			}

			var phaselessYawRateChannel = new ChannelInfo(
				new MelmevoChannel("IIHS_FilteredYawRate", 0.0, "deg/s"));

			// The yaw-rate band is ±YawRateThreshold on the filtered channel, applied in every
			// test mode.
			AddThresholdInformation(plugin, phaselessYawRateChannel,
				yellowMinimum: -setting.YawRateThreshold, yellowMaximum: setting.YawRateThreshold);

			if (setting.TestMode != "AEB")
			{
				return;
			}

			// AEB mode: add ≤ −0.5 g LngAccel threshold
			var accelThresholdSi = AccelerationConstants.ConvertToDefaultAccelerationUnit(
				-0.5, AccelerationUnit.G);
			// The −0.5 g limit goes to the default acceleration unit first and then to the user's
			// unit; only a lower bound is set.
			var accelThresholdUser = CommonFunctions.Instance.ConvertToUserUnit(
				accelThresholdSi, ParameterUnitType.Acceleration, false);
			var phaselessAccelChannel = new ChannelInfo(
				new MelmevoChannel("IIHS_FilteredLngAccel", 0.0, "g"));

			AddThresholdInformation(plugin, phaselessAccelChannel, yellowMinimum: accelThresholdUser);
		}

		protected override void OnSessionScanFinished(IIHSFCPTestViewModel plugin, SessionBase session)
		{
			base.OnSessionScanFinished(plugin, session);
			// Each finished session scan triggers the zero-phase pass for that session alone.
			ApplyPhaselessFilterAndRecalculate(plugin, session);
		}

		private void ApplyPhaselessFilterAndRecalculate(IIHSFCPTestViewModel plugin, SessionBase session)
		{
			// An empty or null buffer means nothing to refilter; this also makes a second call a
			// no-op once the buffers have been released below.
			if (plugin.RawAccelValues == null || plugin.RawAccelValues.Count == 0)
			{
				return;
			}

			var setting = (IIHSFCPSettings)plugin.MySetting;

			// Separate fresh filters are used for the whole-signal zero-phase pass, leaving the
			// causal filters of the scan untouched.
			var zeroPhaseAccelFilter = new ButterworthFilter(plugin.SessionLogRate, 6.0, 12);
			var phaselessAccel = zeroPhaseAccelFilter.FilterZeroPhase(plugin.RawAccelValues);

			var zeroPhaseYawRateFilter = new ButterworthFilter(plugin.SessionLogRate, 6.0, 12);
			// RawYawRateValues can be empty when no yaw-rate channel is set, in which case no yaw
			// values are overwritten.
			var phaselessYr = zeroPhaseYawRateFilter.FilterZeroPhase(plugin.RawYawRateValues);

			OverwriteFilteredChannelValues(plugin, session, phaselessAccel, phaselessYr);

			// Only results belonging to this session are recalculated; if ResultGrids is null the
			// method returns here and the buffers are kept.
			var allResults = plugin.ResultGrids?
				.SelectMany(g => g.ResultItems)
				.OfType<IIHSFCPTestResult>()
				.Where(r => r.SessionKey == session.SessionKey)
				.ToList();

			if (allResults == null)
			{
				return;
			}

			foreach (var result in allResults)
			{
				result.RecalculateWithPhaselessData(
					phaselessAccel, plugin.AccelRecordUtcTimes,
					phaselessYr, plugin.YawRateRecordUtcTimes,
					plugin.SpeedValues, plugin.SpeedRecordUtcTimes,
					plugin.LatDevValues, plugin.LatDevRecordUtcTimes,
					setting);

				// Markers are placed after recalculation because they read the phaseless AEB/AES
				// times it sets.
				PlacePhaselessEventMarkers(plugin, result, setting);
			}

			// Releasing the buffers stops further preprocessing until the next scan start
			// allocates them again.
			plugin.RawAccelValues = null;
			plugin.AccelRecordUtcTimes = null;
			plugin.RawYawRateValues = null;
			plugin.YawRateRecordUtcTimes = null;

			plugin.AccelRecords = null;
			plugin.YawRateRecords = null;
			plugin.SpeedValues = null;
			plugin.SpeedRecordUtcTimes = null;
			plugin.LatDevValues = null;
			plugin.LatDevRecordUtcTimes = null;
		}

		private void OverwriteFilteredChannelValues(
			IIHSFCPTestViewModel plugin,
			SessionBase session,
			List<double> phaselessAccel,
			List<double> phaselessYawRate)
		{
			// Cached records exist only for sessions that are not in-memory; otherwise the records
			// are fetched again from the session.
			if (plugin.AccelRecords != null)
			{
				OverwriteFilteredChannelValuesFromCachedRecords(plugin, session, phaselessAccel, phaselessYawRate);
			}
			else
			{
				OverwriteFilteredChannelValuesFromSession(plugin, session, phaselessAccel, phaselessYawRate);
			}
		}

		private void OverwriteFilteredChannelValuesFromCachedRecords(
			IIHSFCPTestViewModel plugin,
			SessionBase session,
			List<double> phaselessAccel,
			List<double> phaselessYawRate)
		{
			// Index i of the cached records matches index i of the buffered raw values; the loop
			// stops at the shorter of the two lists.
			for (int i = 0; i < plugin.AccelRecords.Count && i < phaselessAccel.Count; i++)
			{
				plugin.AccelRecords[i].AddOrModifyChannelValue(
					session, new MelmevoChannel("IIHS_FilteredLngAccel", phaselessAccel[i]), plugin);
			}

			for (int i = 0; i < plugin.YawRateRecords.Count && i < phaselessYawRate.Count; i++)
			{
				plugin.YawRateRecords[i].AddOrModifyChannelValue(
					session, new MelmevoChannel("IIHS_FilteredYawRate", phaselessYawRate[i]), plugin);
			}
		}

		private void OverwriteFilteredChannelValuesFromSession(
			IIHSFCPTestViewModel plugin,
			SessionBase session,
			List<double> phaselessAccel,
			List<double> phaselessYawRate)
		{
			var setting = (IIHSFCPSettings)plugin.MySetting;
			var signalChannels = new List<MelmevoChannel>();
			if (setting.XAccelChannel != null)
			{
				signalChannels.Add(setting.XAccelChannel);
			}
			if (setting.YawRateChannel != null)
			{
				signalChannels.Add(setting.YawRateChannel);
			}

			// Without either source channel there are no groups to match, so nothing is
			// overwritten.
			if (signalChannels.Count == 0)
			{
				return;
			}

			// The time range spans both the acceleration and yaw-rate timestamps. If both lists
			// are empty, indexing the yaw-rate list throws.
			var startTime = plugin.AccelRecordUtcTimes.Count > 0 && (plugin.YawRateRecordUtcTimes.Count == 0 || plugin.AccelRecordUtcTimes[0] <= plugin.YawRateRecordUtcTimes[0])
				? plugin.AccelRecordUtcTimes[0]
				: plugin.YawRateRecordUtcTimes[0];
			// The end time is the later of the two last timestamps, mirroring the start-time
			// choice.
			var endTime = plugin.AccelRecordUtcTimes.Count > 0 && (plugin.YawRateRecordUtcTimes.Count == 0 || plugin.AccelRecordUtcTimes[plugin.AccelRecordUtcTimes.Count - 1] >= plugin.YawRateRecordUtcTimes[plugin.YawRateRecordUtcTimes.Count - 1])
				? plugin.AccelRecordUtcTimes[plugin.AccelRecordUtcTimes.Count - 1]
				: plugin.YawRateRecordUtcTimes[plugin.YawRateRecordUtcTimes.Count - 1];

			var records = session.GetRecordsInRange(startTime, endTime, signalChannels, true);

			// Two counters walk the phaseless lists in record order, assuming the session returns
			// the same records in the same order as during the scan.
			int accelIndex = 0;
			int yawRateIndex = 0;
			foreach (var record in records)
			{
				if (setting.XAccelChannel != null && record.IsInSameGroupAsChannel(setting.XAccelChannel, plugin, session))
				{
					if (accelIndex < phaselessAccel.Count)
					{
						record.AddOrModifyChannelValue(
							session, new MelmevoChannel("IIHS_FilteredLngAccel", phaselessAccel[accelIndex]), plugin);
						accelIndex++;
					}
				}

				// The HasValue test mirrors the preprocessing skip, so yawRateIndex counts the
				// same records that produced RawYawRateValues.
				if (setting.YawRateChannel != null && record.IsInSameGroupAsChannel(setting.YawRateChannel, plugin, session) &&
					record.GetChannelValue(setting.YawRateChannel.Name, plugin).HasValue)
				{
					if (yawRateIndex < phaselessYawRate.Count)
					{
						record.AddOrModifyChannelValue(
							session, new MelmevoChannel("IIHS_FilteredYawRate", phaselessYawRate[yawRateIndex]), plugin);
						yawRateIndex++;
					}
				}
			}
		}

		private void PlacePhaselessEventMarkers(IIHSFCPTestViewModel plugin, IIHSFCPTestResult result, IIHSFCPSettings setting)
		{
			// Event markers for phaseless AEB/AES times are added only in AEB mode.
			if (setting.TestMode != "AEB")
			{
				return;
			}

			if (result.PhaselessAebUtcTime != null)
			{
				// Each marker gets a new random key, so calling this again adds further markers
				// instead of reusing a key.
				AddXAxisEventMarks(plugin, Guid.NewGuid().ToString(), result.PhaselessAebUtcTime.Value, result.SessionKey, result.Id, Properties.Resources.EventMarkerAEB, true, false);
			}

			if (result.PhaselessAesUtcTime != null)
			{
				AddXAxisEventMarks(plugin, Guid.NewGuid().ToString(), result.PhaselessAesUtcTime.Value, result.SessionKey, result.Id, Properties.Resources.EventMarkerAES, true, false);
			}
		}

		protected override void LineResultReceived(IIHSFCPTestViewModel plugin, IIHSFCPTestResult parentTest, IIHSFCPLineResult lineResult, string LineConditionSourceDescription)
		{
			var setting = (IIHSFCPSettings)plugin.MySetting;

			// The FCW channel name is matched case-insensitively inside the condition description,
			// and the marker is added only when the result accepts the FCW signal.
			if (setting.FCWChannel != null && !setting.FCWChannel.IsEmpty &&
				LineConditionSourceDescription != null && LineConditionSourceDescription.ToLower(CultureInfo.InvariantCulture).Contains(setting.FCWChannel.ChannelName.ToLower(CultureInfo.InvariantCulture)) &&
				parentTest.ReceivedFCWSignal(lineResult))
			{
				AddXAxisEventMarks(plugin, lineResult.Id.ToString(), parentTest, lineResult, Properties.Resources.EventMarkerFCW, true, false);
			}

			// Descriptions mentioning LngRtg-st1 (any case) mark the impact point when the result
			// accepts it as a collision point.
			if (LineConditionSourceDescription != null && LineConditionSourceDescription.ToLower(CultureInfo.InvariantCulture).Contains("LngRtg-st1".ToLower(CultureInfo.InvariantCulture)) &&
				parentTest.ReceivedCollisionPoint(lineResult))
			{
				AddXAxisEventMarks(plugin, lineResult.Id.ToString(), parentTest, lineResult, Properties.Resources.EventMarkerImpact, true, false);
			}

			// These checks are case-sensitive and not exclusive: a description containing
			// "IIHSAesLatDev" also contains "IIHSAes", so it reaches both ReceivedAESEvent and
			// ReceivedAESLateralDeviationConfirmation.
			if (LineConditionSourceDescription != null && LineConditionSourceDescription.Contains("IIHSAeb"))
			{
				parentTest.ReceivedAEBEvent(lineResult);
			}

			if (LineConditionSourceDescription != null && LineConditionSourceDescription.Contains("IIHSAes"))
			{
				parentTest.ReceivedAESEvent(lineResult, setting.EnableLateralDeviationConfirmation);
			}

			if (LineConditionSourceDescription != null && LineConditionSourceDescription.Contains("IIHSAesLatDev"))
			{
				parentTest.ReceivedAESLateralDeviationConfirmation(lineResult);
			}

			// The base handler runs after the test-specific events have been recorded.
			base.LineResultReceived(plugin, parentTest, lineResult, LineConditionSourceDescription);
		}

		protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, IIHSFCPTestViewModel plugin)
		{
			// LatRtg-st1 is requested only when the session has it, so the lateral-deviation
			// values can be buffered.
			var latDevChannel = session.GetSessionChannelInfo("LatRtg-st1", plugin);
			if (latDevChannel != null)
			{
				yield return latDevChannel;
			}
		}

		protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, IIHSFCPTestViewModel plugin, PluginDefinedChannel pluginChannel)
		{
			// Each filtered channel depends on its raw source: longitudinal acceleration, or the
			// first IMU channel when the session has an IMU.
			switch (pluginChannel.Channel.Name)
			{
				case "IIHS_FilteredLngAccel":
					var lngAccel = session.GetSessionChannelInfo("Longitudinal acceleration", plugin);
					if (lngAccel != null)
					{
						yield return lngAccel;
					}

					break;

				case "IIHS_FilteredYawRate":
					if (session.HasImu)
					{
						var yawRate = session.GetSessionChannelInfo(session.ImuChannels.Item1, plugin);
						if (yawRate != null)
						{
							yield return yawRate;
						}
					}

					break;
			}
		}

		protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedGauge(SessionBase session, IIHSFCPTestViewModel plugin, string pluginDefinedGaugeKey)
		{
			// The TTC gauge needs the T2Csv-st1 channel, looked up by channel and content ID.
			if (pluginDefinedGaugeKey == "IIHS_TTC")
			{
				var ttcChannel = session.GetSessionChannelInfo(new MelmevoChannel("T2Csv-st1", 0.0, "s"), plugin.ContentID);
				if (ttcChannel != null)
				{
					yield return ttcChannel;
				}
			}
		}

		protected override void TestRunCompleted(IIHSFCPTestViewModel plugin, string testSetupId, IIHSFCPTestResult testRun)
		{
			base.TestRunCompleted(plugin, testSetupId, testRun);
			// Read by the online status gauge to show "Complete" until the vehicle is neither
			// stopped nor yaw-stable.
			plugin.TestJustCompleted = true;

			// Only in-memory sessions are recalculated here; other sessions are handled when their
			// scan finishes.
			bool isOfflineTestRun = testRun.Session is InMemorySessionBase;
			if (isOfflineTestRun)
			{
				ApplyPhaselessRecalculationToResult(plugin, testRun);
			}
		}

		/// <summary>
		/// Same zero-phase refiltering as after a scan, but for one result only, without
		/// overwriting channel values or placing markers.
		/// </summary>
		private void ApplyPhaselessRecalculationToResult(IIHSFCPTestViewModel plugin, IIHSFCPTestResult result)
		{
			// Returns without effect once the buffers have been released by an earlier phaseless
			// pass or a restart.
			if (plugin.RawAccelValues == null || plugin.RawAccelValues.Count == 0)
			{
				return;
			}

			var setting = (IIHSFCPSettings)plugin.MySetting;

			var zeroPhaseAccelFilter = new ButterworthFilter(plugin.SessionLogRate, 6.0, 12);
			var phaselessAccel = zeroPhaseAccelFilter.FilterZeroPhase(plugin.RawAccelValues);

			var zeroPhaseYawRateFilter = new ButterworthFilter(plugin.SessionLogRate, 6.0, 12);
			var phaselessYr = zeroPhaseYawRateFilter.FilterZeroPhase(plugin.RawYawRateValues);

			result.RecalculateWithPhaselessData(
				phaselessAccel, plugin.AccelRecordUtcTimes,
				phaselessYr, plugin.YawRateRecordUtcTimes,
				plugin.SpeedValues, plugin.SpeedRecordUtcTimes,
				plugin.LatDevValues, plugin.LatDevRecordUtcTimes,
				setting);
		}

		protected override object GetCustomGaugeValue(
			IIHSFCPTestViewModel plugin,
			string key,
			ChannelsRecord record,
			SessionBase session,
			TimeSeconds currentTime,
			SpeedKilometresPerHour currentSpeed,
			bool isOffline,
			out DashBoardDataEventArgs.ValueCategory valueCategory)
		{
			var setting = (IIHSFCPSettings)plugin.MySetting;

			// Keys handled here are the test status, FCW warning and TTC gauges; any other key
			// goes to the base.
			if (key == "IIHS_TestStatus")
			{
				return GetTestStatusGaugeValue(plugin, record, session, currentSpeed, out valueCategory);
			}

			if (key == "IIHS_FCWWarning")
			{
				return GetFCWWarningGaugeValue(plugin, record, session, setting, out valueCategory);
			}

			if (key == "IIHS_TTC")
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.None;
				var ttc = record?.GetChannelValue("T2Csv-st1", plugin);
				// TTC is rounded to two decimals, e.g. 1.2345 becomes 1.23; no value gives null.
				return ttc == null ? null : Math.Round(ttc.Value, 2);
			}

			return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
		}

		private object GetTestStatusGaugeValue(IIHSFCPTestViewModel plugin, ChannelsRecord record, SessionBase session, SpeedKilometresPerHour currentSpeed, out DashBoardDataEventArgs.ValueCategory valueCategory)
		{
			if (plugin.IsInOnlineMode)
			{
				return GetTestStatusOnline(plugin, record, session, currentSpeed, out valueCategory);
			}

			return GetTestStatusOffline(plugin, record, session, out valueCategory);
		}

		private object GetTestStatusOnline(IIHSFCPTestViewModel plugin, ChannelsRecord record, SessionBase session, SpeedKilometresPerHour currentSpeed, out DashBoardDataEventArgs.ValueCategory valueCategory)
		{
			// A run in progress overrides every other status.
			if (plugin.IsTestRunInProgress)
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
				return Properties.Resources.TestStatusRunning;
			}

			var currentTtc = record?.GetChannelValue("T2Csv-st1", plugin);
			var yawDif = record?.GetChannelValue("Yawdif-st1", plugin);

			bool isStopped = currentSpeed < SpeedConstants.MinimumSpeedKilometresPerHour;
			// Yaw is stable when |Yawdif-st1| is at most 10; a missing value counts as unstable.
			bool isYawStable = yawDif.HasValue && Math.Abs(yawDif.Value) <= 10;
			bool isTtcApproaching = false;
			if (!isStopped && currentTtc.HasValue)
			{
				if (plugin.PreviousTtcValue.HasValue)
				{
					// Approaching means the TTC magnitude is shrinking: previous 3.0, current 2.5
					// gives true.
					isTtcApproaching = Math.Abs(currentTtc.Value) < Math.Abs(plugin.PreviousTtcValue.Value);
				}
			}
			if (!isStopped && currentTtc.HasValue)
			{
				// The previous TTC is updated only while moving with a TTC value, so a stop keeps
				// the last moving value for comparison.
				plugin.PreviousTtcValue = currentTtc;
			}

			if (plugin.TestJustCompleted)
			{
				// "Complete" persists while stopped or yaw-stable; the first record that is
				// neither clears the flag and falls through to the other checks.
				if (isStopped || isYawStable)
				{
					valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
					return Properties.Resources.TestStatusComplete;
				}
				plugin.TestJustCompleted = false;
			}

			if (isYawStable && IsNearTestSpeed(currentSpeed) && isTtcApproaching)
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
				return Properties.Resources.TestStatusApproach;
			}

			valueCategory = DashBoardDataEventArgs.ValueCategory.None;
			return Properties.Resources.TestStatusWaiting;
		}

		private object GetTestStatusOffline(IIHSFCPTestViewModel plugin, ChannelsRecord record, SessionBase session, out DashBoardDataEventArgs.ValueCategory valueCategory)
		{
			var utcTime = record.GetUtcTimeIncludingDay();

			var selectedGridArea = plugin.SelectedGridArea;
			// The time is inside a run when any item in the selected grid area spans it and that
			// item is an IIHSFCPTestResult.
			var isInsideTestRun = selectedGridArea?.ResultItems?.Find(r => r.StartTime <= utcTime && utcTime <= r.EndTime) is IIHSFCPTestResult;
			if (isInsideTestRun)
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
				return Properties.Resources.TestStatusRunning;
			}

			var currentTtc = record?.GetChannelValue("T2Csv-st1", plugin);
			var currentSpeed = record?.GetChannelValue(VBoxChannel.Speed, plugin);
			var currentYawDif = record?.GetChannelValue("Yawdif-st1", plugin);

			// A missing speed counts as stopped.
			bool isStopped = currentSpeed == null || currentSpeed.Value < SpeedConstants.MinimumSpeedKilometresPerHour;
			bool isYawDifStable = currentYawDif.HasValue && Math.Abs(currentYawDif.Value) <= 10;

			bool hasTestJustCompleted = false;
			if (currentTtc != null)
			{
				// Compares TTC with the record one second earlier; a TTC magnitude smaller than
				// then sets hasTestJustCompleted, and times of one second or less skip the check.
				var previousTimeSeconds = utcTime - 1;
				if (previousTimeSeconds > 0)
				{
					var previousRecord = session.GetRecordAt(previousTimeSeconds);
					var previousTtc = previousRecord?.GetChannelValue("T2Csv-st1", plugin);
					if (previousTtc != null)
					{
						hasTestJustCompleted = Math.Abs(currentTtc.Value) < Math.Abs(previousTtc.Value);
					}
				}
			}

			// Picks the latest run that ended within 30 s before this time: end 100 and time 120
			// gives 20, which qualifies; time 131 does not.
			var testJustEnded = selectedGridArea?.ResultItems?
				.OfType<IIHSFCPTestResult>()
				.Where(r => r.EndTime <= utcTime && utcTime - r.EndTime <= CompletePhaseMaxDurationSeconds)
				.OrderByDescending(r => r.EndTime)
				.FirstOrDefault();

			if (testJustEnded != null && (isStopped || isYawDifStable))
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
				return Properties.Resources.TestStatusComplete;
			}

			// Offline, the approach status needs stable yaw, a speed near a test speed, and a
			// shrinking TTC magnitude.
			bool isNearTestSpeed = currentSpeed != null && IsNearTestSpeed(currentSpeed.Value);
			if (isYawDifStable && isNearTestSpeed && hasTestJustCompleted)
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
				return Properties.Resources.TestStatusApproach;
			}

			valueCategory = DashBoardDataEventArgs.ValueCategory.None;
			return Properties.Resources.TestStatusWaiting;
		}

		private object GetFCWWarningGaugeValue(IIHSFCPTestViewModel plugin, ChannelsRecord record, SessionBase session, IIHSFCPSettings setting, out DashBoardDataEventArgs.ValueCategory valueCategory)
		{
			// Without a configured FCW channel, the gauge shows "--".
			if (setting.FCWChannel == null || setting.FCWChannel.IsEmpty)
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.None;
				return "--";
			}

			var fcwValue = record?.GetChannelValue(setting.FCWChannel.ChannelName, plugin);
			// Any value above zero counts as an active warning; a missing value shows ready.
			if (fcwValue.HasValue && fcwValue.Value > 0)
			{
				valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
				return Properties.Resources.FCWWarningActive;
			}

			valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
			return Properties.Resources.FCWWarningReady;
		}

		private static bool IsNearTestSpeed(double speedKmh)
		{
			// Accepts ±1 km/h around 50, 60 and 70 km/h; for example 58.5 is false and 60.8 is
			// true.
			return (speedKmh >= 49 && speedKmh <= 51) ||
				   (speedKmh >= 59 && speedKmh <= 61) ||
				   (speedKmh >= 69 && speedKmh <= 71);
		}

		protected override void OnRestart(IIHSFCPTestViewModel plugin)
		{
			// The raw acceleration and yaw-rate buffers are released here. They are set again at
			// the next scan start.
			plugin.RawAccelValues = null;
			plugin.AccelRecordUtcTimes = null;
			plugin.RawYawRateValues = null;
			plugin.YawRateRecordUtcTimes = null;
			// HasImu is set again from the session at the next scan start.
			plugin.HasImu = null;
			plugin.TestJustCompleted = false;
			plugin.PreviousTtcValue = null;
			plugin.AccelRecords = null;
			plugin.YawRateRecords = null;
			plugin.SpeedValues = null;
			plugin.SpeedRecordUtcTimes = null;
			plugin.LatDevValues = null;
			plugin.LatDevRecordUtcTimes = null;
			// The base restart runs after the plugin state has been reset.
			base.OnRestart(plugin);
		}
	}
}
