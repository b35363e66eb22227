/*
 * Builds the Category B report header and the rows behind each report type from the plugin's
 * selected grid area. FetchReportHeader wraps the session data, the settings and a heading
 * callback. GetReportDataSet branches on the requested report data type and produces one of three
 * things: MAF curve points per run plus an average, time series for reference and assessment
 * tests, or one summary row per selected or aggregate result. Rows come out lazily through yield,
 * so casts and channel lookups run only when the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    public class R139CategoryBTestService : R139TestService<R139CategoryBTestViewModel, R139CategoryBTestResult, R139CategoryBLineResult>
    {
        /// <summary>
        /// The heading is passed as a delegate, so the header reads HeadingWithParametersToDisplay
        /// whenever it invokes it rather than at construction. MySetting is cast directly, so it
        /// must be an R139CategoryBSettings.
        /// </summary>
        protected override PluginBase.ReportHeaderBase FetchReportHeader(R139CategoryBTestViewModel plugin)
        {
            return new R139CategoryBReportHeader(GetSessionDataList<R139CategoryBSessionData>(plugin), (R139CategoryBSettings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay);
        }

        /// <summary>
        /// As an iterator, this does no work when called, and each enumeration reruns the lookups.
        /// ReportDatabaseType is compared by exact type, so a subclass of a handled report type
        /// falls through to the summary branch.
        /// </summary>
        protected override IEnumerable<ReportDataBase> GetReportDataSet(R139CategoryBTestViewModel plugin, Type ReportDatabaseType, PluginBase.ReportHeaderBase header)
        {
            // These lookups run before branching, for every report type. The channel named by
            // StartOn is the one later read and labelled as force.
            R139CategoryBSettings settings = plugin.MySetting as R139CategoryBSettings;
            SessionChannelInfo decelChannel = plugin.XAccelChannelToUse;
            SessionChannelInfo forceChannel = plugin.SelectedGridArea.Session.Session.GetSessionChannelInfo(settings.StartOn.Channel, plugin);
            if (typeof(MAFCurveReportData) == ReportDatabaseType)
            {
                // When the per-run curves are null, neither the per-run nor the averaged points
                // are emitted, even if AvgMafCurve holds points.
                if (plugin.MafCurveOfIndividualRuns != null)
                {
                    // Item1 is matched against the selected session key, Item2 names the series,
                    // and Item3 holds its points.
                    foreach (var mafcurvepoints in plugin.MafCurveOfIndividualRuns.Where(c => c.Item1 == plugin.SelectedGridArea.SessionKey))
                    {
                        foreach (var x in mafcurvepoints.Item3)
                        {
                            // Only the point's Item2 is converted to user acceleration units;
                            // Item1 passes through unchanged. The series name also goes through
                            // Convert.ToInt32 for the final argument, so it must convert to an
                            // integer.
                            yield return new MAFCurveReportData(header as R139CategoryBReportHeader, mafcurvepoints.Item2,
                  CommonFunctions.Instance.ConvertToUserUnit(x.Item2, ParameterUnitType.Acceleration,false), x.Item1,mafcurvepoints.Item2+" (1N "+ Resources.Step + ")", Convert.ToInt32( mafcurvepoints.Item2));
                        }
                    }
                    foreach (var mafcurvepoints in plugin.AvgMafCurve.Where(c => c.Item1 == plugin.SelectedGridArea.SessionKey))
                    {
                        foreach (var x in mafcurvepoints.Item2)
                        {
                            // The averaged series uses the fixed name AVG and 1000 as its final
                            // argument, where per-run rows use their integer name.
                            yield return new MAFCurveReportData(header as R139CategoryBReportHeader, "AVG",
                  CommonFunctions.Instance.ConvertToUserUnit(x.Item2, ParameterUnitType.Acceleration, false), x.Item1, PluginBase.Properties.Resources.Avg + " (1N " + Resources.Step + ")", 1000);
                        }
                    }
                }
            }
            else if (typeof(ReferenceTestReportData) == ReportDatabaseType)
            {
                // Rows are gathered here and yielded at the end, because yield return cannot
                // appear inside the ForEach lambdas below.
                List<ReferenceTestReportData> data = new List<ReferenceTestReportData>();
                //Reference Test Reports
                foreach (R139TestResult result in plugin.SelectedGridArea.ResultItems.Where(c => c.IsAggregateRow == false && c.IsSelected && c.Category == "ReferenceTest"))
                {
                    // Speed always comes from the session. Each optional channel below is null
                    // when its setting is null or empty, and a null channel produces no rows for
                    // its series.
                    SessionChannelInfo spdChannel = result.Session.GetSessionChannelInfo(VBoxChannel.Speed);
                    SessionChannelInfo brakePressureChannel1 = settings.BrakePressureChannel1 == null || settings.BrakePressureChannel1.IsEmpty ? null : result.Session.GetSessionChannelInfo(settings.BrakePressureChannel1.Channel, result.Plugin);
                    SessionChannelInfo brakePressureChannel2 = settings.BrakePressureChannel2 == null || settings.BrakePressureChannel2.IsEmpty ? null : result.Session.GetSessionChannelInfo(settings.BrakePressureChannel2.Channel, result.Plugin);
                    SessionChannelInfo pedalStrokeChannel = settings.PedalStrokeChannel == null || settings.PedalStrokeChannel.IsEmpty ? null : result.Session.GetSessionChannelInfo(settings.PedalStrokeChannel.Channel, result.Plugin);
                    // Records are limited to the result's test range and are requested with all
                    // six channels, null entries included.
                    var records = result.GetGNSSRecordsInTestRange(new List<SessionChannelInfo>() { spdChannel, decelChannel, forceChannel, brakePressureChannel1, brakePressureChannel2, pedalStrokeChannel });
                    // Entry and exit corridors use the same records and the result's
                    // ABS_decelAvgAbove90P converted to user units. Only the first and third
                    // arguments differ: -0.5 and 1.5 for entry, 0.5 and 2.5 for exit.
                    var averbloEntryCorridorRecords = result.GetCorridorPoints(-0.5, 0, 1.5, CommonFunctions.Instance.ConvertToUserUnit(result.ABS_decelAvgAbove90P.Value, ParameterUnitType.Acceleration, false), records).Select(c => new { X = c.X, Y = c.Y }).ToList();
                    var averboExitCorridorRecords = result.GetCorridorPoints(0.5, 0, 2.5, CommonFunctions.Instance.ConvertToUserUnit(result.ABS_decelAvgAbove90P.Value, ParameterUnitType.Acceleration, false), records).Select(c => new { X = c.X, Y = c.Y }).ToList();
                    // Time is each record's UTC time including day minus the result's StartTime,
                    // so every series is relative to the run start. An optional value is null
                    // whenever its channel is null.
                    var channelsRecord = records.Select(c => new { Time = c.GetUtcTimeIncludingDay() - result.StartTime, Accel = c.GetChannelValueFromAnyGroup(decelChannel), Spd = c.GetChannelValue(spdChannel),Force = forceChannel == null?(double?)null: c.GetChannelValueFromAnyGroup(forceChannel),PressureCh1 = brakePressureChannel1 == null ?(double?)null: c.GetChannelValueFromAnyGroup(brakePressureChannel1),PressureCh2 = brakePressureChannel2 == null ? (double?)null : c.GetChannelValueFromAnyGroup(brakePressureChannel2), PedalStrok = pedalStrokeChannel == null ? (double?)null : c.GetChannelValueFromAnyGroup(pedalStrokeChannel)}).ToList();
                    // Entry corridor points go in as series 2 and exit points as series 1, ahead
                    // of that result's channel rows.
                    averbloEntryCorridorRecords.ForEach(c =>
                    {
                        data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey, result.Run.ToString(), c.X, c.Y, 2));
                    });
                    averboExitCorridorRecords.ForEach(c =>
                    {
                        data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey, result.Run.ToString(), c.X, c.Y, 1));
                    });
                    channelsRecord.ForEach(c =>
                    {
                        // Each record adds up to six rows, one per non-null value, tagged 0
                        // acceleration, 3 speed, 4 force, 5 pressure 1, 6 pressure 2 and 7 pedal
                        // stroke. Acceleration and speed are converted to user units and labelled
                        // with their unit string; the others stay raw under their setting's
                        // caption.
                        if (c.Accel != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                                result.Run.ToString(), c.Time, CommonFunctions.Instance.ConvertToUserUnit(c.Accel.Value, 
                                ParameterUnitType.Acceleration,false), 0, decelChannel.ChannelName+" ("+ CommonFunctions.Instance.GetUnitStringForUnitType(ParameterUnitType.Acceleration)+ ")"));
                        if (c.Spd != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                                result.Run.ToString(), c.Time, CommonFunctions.Instance.ConvertToUserUnit(c.Spd.Value,
                                ParameterUnitType.Speed,false), 3, VBoxChannel.Speed.LocalisedString()+" ("+CommonFunctions.Instance.GetUnitStringForUnitType(ParameterUnitType.Speed)+")"));
                        if (c.Force != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                             result.Run.ToString(), c.Time, c.Force.Value
                             , 4, settings.StartOn.Caption));
                        if (c.PressureCh1 != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                            result.Run.ToString(), c.Time, c.PressureCh1.Value
                            , 5, settings.BrakePressureChannel1.Caption));
                        if (c.PressureCh2 != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                            result.Run.ToString(), c.Time, c.PressureCh2.Value
                            , 6, settings.BrakePressureChannel2.Caption));
                        if (c.PedalStrok != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                             result.Run.ToString(), c.Time, c.PedalStrok.Value
                             , 7, settings.PedalStrokeChannel.Caption));
                    });
                }
                //Assessment test reports
                foreach (R139TestResult result in plugin.SelectedGridArea.ResultItems.Where(c => c.IsAggregateRow == false && c.IsSelected && c.Category == "AssesmentTest"))
                {
                    var records = result.GetGNSSRecordsInTestRange(new List<SessionChannelInfo>() { forceChannel,decelChannel }).Select(c => new { Time = c.GetUtcTimeIncludingDay() - result.StartTime, Accel = c.GetChannelValue(decelChannel), Force = forceChannel == null?(double?)null:c.GetChannelValue(forceChannel) }).ToList();
                    records.ForEach(c =>
                    {
                        if(c.Force != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                            result.Run.ToString(), c.Time, c.Force.Value
                            , 11, settings.StartOn.Caption));
                        if (c.Accel != null)
                            data.Add(new ReferenceTestReportData(header as R139CategoryBReportHeader, plugin.SelectedGridArea.SessionKey,
                                result.Run.ToString(), c.Time, CommonFunctions.Instance.ConvertToUserUnit(c.Accel.Value,
                                ParameterUnitType.Acceleration,false), 12, decelChannel.ChannelName + " (" + CommonFunctions.Instance.GetUnitStringForUnitType(ParameterUnitType.Acceleration) + ")"));
                    });
                }
                // All reference rows come out first, then all assessment rows, each in the order
                // it was added.
                foreach (var item in data)
                    yield return item;
            }
            else
            {
                // Cast needs every result item, selected or not, to be an R139CategoryBTestResult.
                // Selected rows and aggregate rows are both reported, with null as the third
                // argument.
                List<R139CategoryBTestResult> categoryBTestResults = plugin.SelectedGridArea.ResultItems.Cast<R139CategoryBTestResult>().Where(c => c.IsSelected || c.IsAggregateRow).ToList();
                foreach (R139CategoryBTestResult result in categoryBTestResults)
                    yield return new R139CategoryBReportData(header as R139CategoryBReportHeader, result, null);
            }
        }
    }
}
