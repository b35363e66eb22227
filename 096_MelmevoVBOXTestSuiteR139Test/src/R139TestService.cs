/*
 * Derives a deceleration channel and, from five selected reference runs, the aABS, aBAS and fABS
 * assessment values shown in the summary and gauges. Decel comes from the IMU X acceleration when
 * the session has one, otherwise from GPS longitudinal acceleration, and each matching record gets
 * the negated reading as Decel. OverallTestSummary recomputes the assessment through
 * ComputeAssessmentResults before formatting it. That step writes the results into the session
 * data and stores the averaged and per-run curves on the view model, while the gauge lookups read
 * values from the selected grid area's session data.
 */
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using System.Xml.Serialization;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test
{
	/// <summary>
	/// <para>This plugin works on the Service side to deal with all the calculations required to perform the Test
	/// and save the complete Test Series as a session for later inspection and comparison</para>
	/// </summary>
	public abstract class R139TestService<R139VM, TestResult, LineResult> : TestServiceBase<R139VM, TestResult, LineResult>
		where R139VM : R139TestViewModel<TestResult,LineResult>
		where TestResult : R139TestResult
		where LineResult : R139LineResult
	{

		/// <summary>
		/// GetPlugin Dependent Channel
		/// </summary>
		/// <returns>Channel required by the plugin based on the Input Selection for the  plugin</returns>
		protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, R139VM plugin, PluginDefinedChannel pluginChannel)
		{
			// Only the plugin-defined Decel channel has dependencies; any other channel name
			// yields nothing. The source choice mirrors the one made in OnSessionScanInitiated, so
			// the declared dependency is the channel actually read.
			if (pluginChannel.Channel.Name == "Decel")
			{
				if (session.HasImu && session.ImuChannels.accelX != null)
				{
					yield return session.GetSessionChannelInfo(session.ImuChannels.accelX, plugin);
				}
				else
				{
					yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
				}
			}
		}

		/// <summary>
		/// Defines any complex mapping required for the channels as a saved session report is processed.
		/// Refer to <see cref="R139TestViewModel{TestResult, LineResult}.XAccelChannel"/> to see how this is done in this example
		/// </summary>
		protected override void OnSessionScanInitiated(R139VM plugin, PluginLevelSessionInfo sessionInfo)
		{
			base.OnSessionScanInitiated(plugin, sessionInfo);
			if (sessionInfo.Session.HasImu && sessionInfo.Session.ImuChannels.accelX != null)
			{
				//We do have an IMU Session. Use the X Axis as the longitudinal axis to check for
				plugin.XAccelChannel = sessionInfo.Session.GetSessionChannelInfo(sessionInfo.Session.ImuChannels.accelX, plugin);
			}
			else
			{
				//No IMU - Use the GPS Longitudinal channel to check.
				plugin.XAccelChannel = sessionInfo.Session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
			}
			// Resolves the plugin's own Decel channel, the one OnRecordReceivedPreProcess writes
			// values into.
			plugin.XAccelChannelToUse = sessionInfo.Session.GetSessionChannelInfo("Decel", plugin);
		}

		protected override void OnRecordReceivedPreProcess(R139VM plugin, SessionBase session, ChannelsRecord record)
		{
			base.OnRecordReceivedPreProcess(plugin, session, record);
			// Records from other channel groups are skipped, so Decel is only added where the
			// source acceleration lives; nothing happens until a scan has set XAccelChannel.
			if (plugin.XAccelChannel != null && record.IsInSameGroupAsChannel(plugin.XAccelChannel))
			{
				// The reading is negated so that braking, a negative acceleration, appears as a
				// positive deceleration in Decel.
				var rawAccValue = record.GetChannelValue(plugin.XAccelChannel);

				//It is possible to use the AddOrModifyChannelValue method to add our channel to the relevant group
				record.AddOrModifyChannelValue(session, new MelmevoChannel("Decel", -rawAccValue.Value), plugin, false);

			}
		}

		protected override string OverallTestSummary(R139VM plugin, string sessionKey, SessionDataBase sessionData, List<TestResult> allCompletedTests)
		{
			R139SessionData data = sessionData as R139SessionData;
			if (data != null)
			{
				// This runs only when sessionData is an R139SessionData.
				ComputeAssessmentResults(plugin, data, allCompletedTests);
				var setting = plugin.MySetting as R139Settings;
				// Each non-null value is appended followed by a separator; unset values are
				// skipped entirely.
				string baeSummary = string.Empty;
				if (data.aABS != null)
				{
					baeSummary += $"a[sub]ABS[/sub]:{data.aABS} {CommonFunctions.Instance.GetUnitStringForUnitType(ParameterUnitType.Acceleration)}";
					baeSummary += ", ";
				}

				if (data.fABS != null)
				{
					baeSummary += $"f[sub]ABS[/sub]:{data.fABS} {setting?.StartOn?.Units}";
					baeSummary += ", ";
				}

				if (data.fABSUpper != null)
				{
					baeSummary += $"f[sub]ABS[/sub] {PluginBase.Properties.Resources.upper}:{data.fABSUpper} {setting?.StartOn?.Units}";
					baeSummary += ", ";
				}
				if (data.fABSLower != null)
				{
					baeSummary += $"f[sub]ABS[/sub] {PluginBase.Properties.Resources.lower}:{data.fABSLower} {setting?.StartOn?.Units}";
					baeSummary += ", ";
				}
				if (data.aBAS != null)
				{
					baeSummary += $"a[sub]BAS[/sub]:{data.aBAS} {CommonFunctions.Instance.GetUnitStringForUnitType(ParameterUnitType.Acceleration)}";
					baeSummary += ", ";
				}

				// Strips the trailing ", " left by the last appended value. When nothing was set,
				// including after a computation without five reference runs, the base summary is
				// returned instead.
				if (!string.IsNullOrEmpty(baeSummary))
				{
					baeSummary = baeSummary.Substring(0, baeSummary.Length - 2);
					return baeSummary;
				}

			}
			return base.OverallTestSummary(plugin, sessionKey, sessionData, allCompletedTests);
		}

		protected override object GetCustomGaugeValue(R139VM plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline,
			out Melmevo.WPF.Controls.DashBoardDataEventArgs.ValueCategory valueCategory)
		{
			valueCategory = Melmevo.WPF.Controls.DashBoardDataEventArgs.ValueCategory.Default;
			// Keys match case-sensitively as written. Each returns "--" when there is no selected
			// grid area, its data is not R139SessionData, or the value is still unset.
			switch (key)
			{
				case "aabs":
					return (object)(plugin.SelectedGridArea?.SessionData as R139SessionData)?.aABS ?? "--";
				case "fABS":
					return (object)(plugin.SelectedGridArea?.SessionData as R139SessionData)?.fABS ?? "--";
				case "fABSUpper":
					return (object)(plugin.SelectedGridArea?.SessionData as R139SessionData)?.fABSUpper ?? "--";
				case "fABSLower":
					return (object)(plugin.SelectedGridArea?.SessionData as R139SessionData)?.fABSLower ?? "--";
				case "aBAS":
					return (object)(plugin.SelectedGridArea?.SessionData as R139SessionData)?.aBAS ?? "--";
				default:
					return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
			}
		}

		protected override int? GetMaxRowsSelectable(R139VM plugin, string resultCategory)
		{
			// Caps reference-test selection at five, the exact count ComputeAssessmentResults
			// requires; other categories return null from this override.
			if (resultCategory == "ReferenceTest")
			{
				return 5;
			}
			return null;
		}

		/// <summary>
		/// Compute the Assessment results for the Test Result.
		/// </summary>
		/// <param name="plugin">ViewModel</param>
		/// <param name="sessiondata">The session data for the plugin</param>
		/// <param name="allCompletedTests">Tests which have been completed</param>
		private void ComputeAssessmentResults(R139VM plugin, R139SessionData sessiondata, List<TestResult> allCompletedTests)
		{
			var settings = plugin.MySetting as R139Settings;
			// All outputs are cleared first, so values from an earlier computation never survive a
			// call that cannot produce new ones.
			sessiondata.aMax = null;
			sessiondata.aABS = null;
			sessiondata.fABS = null;
			sessiondata.fABSLower = null;
			sessiondata.fABSUpper = null;
			sessiondata.aBAS = null;

			// Assessment only proceeds with exactly five selected, non-aggregate reference runs;
			// with four or six, every value stays null.
			if(allCompletedTests.Count(d=> !d.IsAggregateRow && d.Category == "ReferenceTest" && d.IsSelected) == 5)
			{
				List<(string, List<(double _speedAtStart,double _decel)>)> plots = new();
				allCompletedTests.ForEach(c =>
				{
					if(!c.IsAggregateRow && c.Category == "ReferenceTest" && c.IsSelected)
					{
						// Each curve is a list of (start value, deceleration) points, tagged with
						// its run number as text.
						var decelCurve = c.GetForceDecelCurve();
						plots.Add((c.Run.ToString(), decelCurve));
					}
				});

				// Builds the averaged curve by walking a grid from the lowest to the highest start
				// value across all curves. A grid point counts only when all five runs have a
				// point exactly equal to it. Its per-run decelerations are stored in
				// MafCurveOfIndividualRuns by run name, and their mean goes into the result.
				List<(double _speedAtStart, double _decel)> GetAactualFLine(string sessionKey, List<(string, List<(double _speedAtStart, double _decel)>)> plots)
				{
					var max = plots.Max(c => c.Item2.Max(d => d._speedAtStart));
					var min = plots.Min(c => c.Item2.Min(d => d._speedAtStart));

					List<(double _speedAtStart, double _decel)> averageAtEachMafByRun = new();
					// Per-run curves are rebuilt from scratch on each call, so they reflect only
					// the latest computation.
					if(plugin.MafCurveOfIndividualRuns == null)
						plugin.MafCurveOfIndividualRuns = new();
					else
						plugin.MafCurveOfIndividualRuns.Clear();
					double mafSpeedatStart = min;
					while (mafSpeedatStart <= max)
					{
						// Rounding to one decimal keeps repeated 0.1 additions on the grid: 0.1 +
						// 0.2 gives 0.30000000000000004, which would never equal a point stored as
						// 0.3 under the exact comparison below.
						mafSpeedatStart = Math.Round(mafSpeedatStart, 1);

						var allRunAndDecelValuesastMaf = plots.Where(plot => plot.Item2.Any(item => item._speedAtStart == mafSpeedatStart))
							.Select(plot => (plot.Item1, plot.Item2.First(item => item._speedAtStart == mafSpeedatStart)._decel));
						//only if we have 5.
						if (allRunAndDecelValuesastMaf.Count() == 5)
						{
							foreach (var runanddecel in allRunAndDecelValuesastMaf)
							{
								List<(double speedAtStart, double decel)> mafAndDecelarray;
								// Runs are looked up by run name alone; the session key stored
								// alongside is not part of the match.
								if (plugin.MafCurveOfIndividualRuns.Any(c => c.Item2 == runanddecel.Item1 ))
								{
									mafAndDecelarray = plugin.MafCurveOfIndividualRuns.First(c => c.Item2 == runanddecel.Item1 ).Item3;
								}
								else
								{
									mafAndDecelarray = new();
									plugin.MafCurveOfIndividualRuns.Add((sessionKey, runanddecel.Item1, mafAndDecelarray));
								}

								mafAndDecelarray.Add((mafSpeedatStart, runanddecel.Item2));
							}
							averageAtEachMafByRun.Add((mafSpeedatStart, allRunAndDecelValuesastMaf.Average(c => c.Item2)));
						}

						// The step is 0.1 when the start channel is in decimal units, otherwise 1.
						// With a step of 1 and a minimum of 20.5, only 20.5, 21.5 and so on are
						// tested.
						mafSpeedatStart = mafSpeedatStart + (settings.IsStartOnChannelIsInDecimalNewton ? 0.1 : 1);
					}

					return averageAtEachMafByRun;

				}

				var averagedAtEachSpeedAtStart = GetAactualFLine(sessiondata.SessionName, plots);
				if(plugin.AvgMafCurve == null)
				{
					plugin.AvgMafCurve = new();
				}
				List<(double, double)> avgatmafArray;
				// An existing entry for this session is cleared and refilled in place, keeping one
				// entry per session name.
				if (plugin.AvgMafCurve.Any(c => c.Item1 == sessiondata.SessionName ))
					{
					avgatmafArray = plugin.AvgMafCurve.Find(c => c.Item1 == sessiondata.SessionName ).Item2;
					avgatmafArray.Clear();
					}
				else
				{
					avgatmafArray = new();
					plugin.AvgMafCurve.Add((sessiondata.SessionName , avgatmafArray));
				}
				avgatmafArray.AddRange(averagedAtEachSpeedAtStart);
				// When no start value had all five runs, which happens when the selected curves
				// share no common grid points, the values stay unset.
				if (averagedAtEachSpeedAtStart.Count == 0)
				{
					return;
				}
				double aMax = averagedAtEachSpeedAtStart.Max(c=>c._decel);
				double nintyPercerntofdecel = aMax * 0.90;
				// aABS is the mean of averaged points strictly above 90% of the peak. Example:
				// averages 8, 9.5 and 10 give aMax 10 and a threshold of 9. That makes aABS (9.5 +
				// 10) / 2 = 9.75 and aBAS 0.85 * 9.75 = 8.2875.
				double sessionABS = averagedAtEachSpeedAtStart.Where(c=> c._decel > nintyPercerntofdecel).Average(d=>d._decel);
				sessiondata.aMax = (AccelerationG)aMax;
				sessiondata.aABS = (AccelerationG)(sessionABS);
				sessiondata.aBAS = (AccelerationG)(sessionABS * 0.85);
				// The fold carries (previous deceleration, previous start value, best crossing).
				// Where the previous deceleration is nonzero and at most aABS and the next one
				// reaches aABS, the start value at the crossing is linearly interpolated, and the
				// smallest crossing is kept. Example: (20, 9.5) then (21, 10) with aABS 9.75 gives
				// 20 + 1 * 0.25 / 0.5 = 20.5. The zero seed makes the first point serve only as a
				// previous point, and with no crossing fABS is 0.
				sessiondata.fABS = (DataWithoutUnit)averagedAtEachSpeedAtStart.Aggregate((0d, 0d, 0d),
					(result, next) =>
					{
						if (result.Item1 != 0 && result.Item1 <= sessionABS)
						{
							if (next._decel >= sessionABS)
							{
								var mix = result.Item2 + (((next._speedAtStart - result.Item2) * (sessionABS - result.Item1)) / (next._decel - result.Item1));
								return (next._decel, next._speedAtStart, result.Item3 == 0 || result.Item3 > mix ? mix : result.Item3);
							}
						} 

						return (next._decel, next._speedAtStart, result.Item3);
					}).Item3;
				// The bounds are fixed fractions of fABS; for 20.5 they are 14.35 and 10.25.
				sessiondata.fABSUpper = 0.7 * sessiondata.fABS;
				sessiondata.fABSLower = 0.5 * sessiondata.fABS;
			}
		}
	}
}
