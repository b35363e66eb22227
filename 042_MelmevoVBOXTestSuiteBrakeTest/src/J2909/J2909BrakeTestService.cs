/*
 * Adds SAE J2909 brake-test behaviour on top of the shared brake-test service: it derives a
 * rate-of-change channel from the start-on channel, collects completed validation runs, and builds
 * report rows, including a hyperbolic-tangent best fit of corrected stopping distance against run
 * number. Each incoming record passes through the pre-process hook, which keeps the previous
 * (timestamp, value) pair in plugin.OldData so that the next record can produce a "_rate" value.
 * The validation result list and OldData are cleared when the configuration changes or a new
 * session scan starts, so no state carries across sessions. The TanH report branch fills in rows
 * of plugin.MainReportData, which only the J2909BrakeTestReportData branch creates, so that report
 * type has to be requested first.
 */
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    public class J2909BrakeTestService : BrakeTestServiceBase<J2909BrakeTestViewModel, J2909TestResult, J2909LineResult>
    {
        protected override void OnPluginInitialise(J2909BrakeTestViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            // Created here because later hooks call Clear and Add on this list without checking it
            // for null.
            plugin.ValidationStageResults = new List<J2909TestResult>();
        }

        protected override void OnConfigurationChanged(J2909BrakeTestViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            // A configuration change invalidates any runs gathered under the old settings.
            plugin.ValidationStageResults.Clear();
        }

        protected override void OnRecordReceivedPreProcess(J2909BrakeTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // The rate channel is derived only when braking is not triggered by a channel, a
            // start-on channel is set, and the record carries that channel's group.
            J2909BrakeTestSettings testSettings = plugin.MySetting as J2909BrakeTestSettings;
            if (testSettings != null && !testSettings.IsBrakeTriggerChannel && testSettings.StartOnChannelToUse != null && !testSettings.StartOnChannelToUse.IsEmpty && record.IsInSameGroupAsChannel(testSettings.StartOnChannelToUse, plugin, session))
            {
                double? currentChannelValue = record.GetChannelValue(testSettings.StartOnChannelToUse, plugin);
                if (currentChannelValue.HasValue)
                {
                    // The time includes the day, so a sample taken after midnight still gives a
                    // positive time difference from one taken before it.
                    double timeStamp = record.GetUtcTimeIncludingDay();
                    if (plugin.OldData.HasValue)
                    {
                        // Finite-difference rate against the previous sample. For example, a
                        // previous sample (10.0, 200) and a current one (10.1, 210) give (210 −
                        // 200) / (10.1 − 10.0) = 100 per time unit.
                        double rate = (currentChannelValue.Value - plugin.OldData.Value.Item2) / (timeStamp - plugin.OldData.Value.Item1);
                        // The derived value is written back under the source channel name with
                        // "_rate" appended. GetDependantChannelsForPluginDefinedChannel maps that
                        // name back to its source channel.
                        record.AddOrModifyChannelValue(session, new MelmevoChannel($"{testSettings.StartOnChannelToUse.ChannelName}_rate", rate), plugin);
                    }
                    // Saved after the rate is computed, so the first sample of a scan only seeds
                    // OldData and produces no rate.
                    plugin.OldData = new ValueTuple<double, double>(timeStamp, currentChannelValue.Value);
                }
            }
        }

        protected override void LineResultReceived(J2909BrakeTestViewModel plugin, J2909TestResult parentTest, J2909LineResult lineResult, string LineConditionSourceDescription)
        {
            base.LineResultReceived(plugin, parentTest, lineResult, LineConditionSourceDescription);

            // Only line results whose condition description mentions "LineAtPointTwo" supply a
            // brake-force reading, and only when a start-on channel is configured.
            if (LineConditionSourceDescription != null && LineConditionSourceDescription.Contains("LineAtPointTwo") && ((J2909BrakeTestSettings)plugin.MySetting).StartOnChannelToUse != null && !((J2909BrakeTestSettings)plugin.MySetting).StartOnChannelToUse.IsEmpty)
            {
                double? result = lineResult.GetChannelValue(((J2909BrakeTestSettings)plugin.MySetting).StartOnChannelToUse);
                if (result.HasValue)
                {
                    // A missing channel value leaves the parent test's earlier brakeForceAt value
                    // in place.
                    parentTest.brakeForceAt = (DataWithoutUnit)result.Value;
                }
            }
        }

        protected override void AdditionalConditionTestResultReceived(J2909BrakeTestViewModel plugin, string ConditionID, J2909TestResult testResult)
        {
            base.AdditionalConditionTestResultReceived(plugin, ConditionID, testResult);

            // Runs that did not complete are left out of the validation-stage list.
            if (testResult.RunComplete)
            {
                plugin.ValidationStageResults.Add(testResult);
            }
        }

        public override string CalibrationTitle(J2909BrakeTestViewModel plugin, Type calibrationType)
        {
            // Only this calibration type has a title. Any other type gets null.
            if (calibrationType == typeof(ContinuousAccelOffsetAverageValueCalibration))
            {
                return Resources.BrakeForce;
            }

            return null;
        }

        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(J2909BrakeTestViewModel plugin, Type calibrationType)
        {
            // The calibration targets the StartOn channel. Nothing is yielded when settings or
            // that channel are missing or empty, or when the type differs.
            if (calibrationType == typeof(ContinuousAccelOffsetAverageValueCalibration) && plugin.MySetting != null && ((J2909BrakeTestSettings)plugin.MySetting).StartOn != null && !((J2909BrakeTestSettings)plugin.MySetting).StartOn.IsEmpty)
                yield return ((J2909BrakeTestSettings)plugin.MySetting).StartOn.Channel;
        }

        public override string FileNotCalibratedMessage(J2909BrakeTestViewModel plugin, Type CalibrationType)
        {
            if (CalibrationType == typeof(ContinuousAccelOffsetAverageValueCalibration))
            {
                return Resources.BrakeForceNotCalibrated;
            }

            // Other calibration types fall back to the base message.
            return base.FileNotCalibratedMessage(plugin, CalibrationType);
        }

        protected override ReportHeaderBase FetchReportHeader(J2909BrakeTestViewModel plugin)
        {
            // The heading is passed as a delegate, so the header reads it when it needs it rather
            // than copying it now.
            return new J2909BrakeTestReportHeader(GetSessionDataList<J2909BrakeTestSessionData>(plugin), () => plugin.HeadingWithParametersToDisplay);
        }

        protected override string ReportValidationWarningMessage(J2909BrakeTestViewModel plugin)
        {
            // Each problem found adds one resource line ending in CRLF. The lines are then wrapped
            // by the ReportValidationTempRequired format string.
            string tempIssueText = string.Empty;
            if (plugin.ResultGridAreas != null)
            {
                // Flags any session whose start temperature, end temperature and PFCAct are all
                // exactly zero. Zero in all three is treated as data that was never entered.
                if (plugin.ResultGridAreas.Any(d => ((J2909BrakeTestSessionData)d.SessionData).StartTemperature == 0 && ((J2909BrakeTestSessionData)d.SessionData).EndTemperature == 0 && ((J2909BrakeTestSessionData)d.SessionData).PFCAct == 0))
                {
                    tempIssueText = tempIssueText + Resources.ReportValidationTempRequiredPart1 + "\r\n";
                }
            }

            if (plugin.ResultGridAreas != null)
            {
                // This is a separate check: any session whose PFCSpec is zero adds the second
                // line, whether or not the first line was added.
                if (plugin.ResultGridAreas.Any(d => ((J2909BrakeTestSessionData)d.SessionData).PFCSpec == 0))
                {
                    tempIssueText = tempIssueText + Resources.ReportValidationTempRequiredPart2 + "\r\n";
                }
            }

            if (!string.IsNullOrEmpty(tempIssueText))
            {
                return string.Format(Resources.ReportValidationTempRequired, tempIssueText);
            }

            // Null means there is nothing to warn about.
            return null;
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(J2909BrakeTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            // The converters are made once per call. The colour provider hands out the next colour
            // for each grid area, so every session gets its own curve colour.
            DistanceUnitConverter distanceConverter = new DistanceUnitConverter();
            DefaultColourProvider colourProvider = new DefaultColourProvider();
            if (ReportDatabaseType == typeof(TanHCurveReportData))
            {
                List<TanHCurveReportData> bestFitReportData = new List<TanHCurveReportData>();
                foreach (var grd in plugin.ResultGridAreas)
                {
                    // Points collected for one session: x is the run number and y is the converted
                    // corrected distance.
                    List<Point> points = new List<Point>();
                    string colour = colourProvider.NextDefaultColor.ToString();
                    foreach (J2909TestResult result in grd.Results)
                    {
                        // Only selected, non-aggregate runs that have a corrected distance feed
                        // the fit.
                        if (result.IsSelected && !result.IsAggregateRow)
                        {
                            if (result.CorrectedDistance.HasValue)
                            {
                                // The surface-corrected distance is preferred. If it is NaN, the
                                // plain corrected distance is used instead.
                                DistanceMetres experimentCorrected = (DistanceMetres)result.GetSurfaceCorrectedDistance();
                                var mainBestFitReportData = new TanHCurveReportData(colour, result.SessionName, result.Run, (double)distanceConverter.Convert(Convert.ToDouble((double)(double.IsNaN(experimentCorrected) ? result.CorrectedDistance.Value : experimentCorrected)), null, null, null), true);
                                bestFitReportData.Add(mainBestFitReportData);
                                points.Add(new Point(mainBestFitReportData.Run, mainBestFitReportData.ActualCorrectedDistance));
                            }
                        }
                    }
                    // Solve is called even when no points were collected. Its curve is only used
                    // inside the points.Count check below.
                    TanHBestFit bf = new TanHBestFit(points);
                    bf.Solve();
                    if (points.Count > 0)
                    {
                        // Plots from run 1 up to the larger of 13 and the highest selected run, in
                        // steps of 0.1. With 10 selected runs, x goes from 1 to 13.
                        int maxRuns = grd.Results.Where(c => c.IsSelected).Max(d => d.Run);
                        List<Point> plotPoints = bf.GetCurveOfBestFit(1, Math.Max(13, maxRuns), 0.1);
                        if (plugin.MainReportData != null)
                        {
                            // The fitted distance at run 13 is copied as text with two decimals to
                            // every aggregate row of this session.
                            double correctedDistAt13 = bf.GetY(13);
                            foreach (J2909BrakeTestReportData item in plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).IsAggregate && ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle))
                            {
                                item.CorrectedDistanceAt13thStop = correctedDistAt13.ToString("0.00");
                            }
                        }

                        foreach (Point pt in plotPoints)
                        {
                            // Picks the whole-number runs. Convert.ToInt32 rounds to the nearest
                            // integer, so 3.0000001 passes (both sides give 3), while 2.5 fails
                            // (the rounded value is 2.5 but Convert.ToInt32 gives 2 under banker's
                            // rounding).
                            if (Math.Round(pt.X, 4) == Convert.ToInt32(pt.X))
                            {
                                // This dereferences MainReportData without a null check, so it
                                // relies on an earlier J2909BrakeTestReportData request.
                                J2909BrakeTestReportData mainReportFitItem = (J2909BrakeTestReportData)plugin.MainReportData.FirstOrDefault(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && ((J2909BrakeTestReportData)c).Run == Convert.ToInt32(pt.X).ToString());
                                if (mainReportFitItem != null)
                                {
                                    mainReportFitItem.TanHBestFitCorrectedDistance = pt.Y;
                                    double correctedDist = (double.IsNaN(mainReportFitItem.SurfaceCorrectedDistance) ? mainReportFitItem.CorrectedDistance : mainReportFitItem.SurfaceCorrectedDistance);
                                    // Squared residual between the measured and fitted distance.
                                    // For example, 40.5 measured against 40.0 fitted gives 0.25.
                                    mainReportFitItem.TanHBestFitResidueSquare = Math.Pow(correctedDist - pt.Y, 2);
                                }

                                // At a measured run, the existing curve entry gets the fitted y,
                                // and continue skips adding a duplicate point.
                                TanHCurveReportData reportFitItem = bestFitReportData.FirstOrDefault(c => c.Run == Convert.ToInt32(pt.X) && c.Session == grd.Session.SessionTitle);
                                if (reportFitItem != null)
                                {
                                    reportFitItem.CorrectedDistance = pt.Y;
                                    continue;
                                }                                
                            }
                            // Curve points between runs, or at runs with no measurement, become
                            // extra entries flagged false.
                            TanHCurveReportData additionalBestFitAreReportData = new TanHCurveReportData(colour, grd.Session.SessionTitle, pt.X, pt.Y, false);
                            bestFitReportData.Add(additionalBestFitAreReportData);
                        }

                        // The average, max, min and standard-deviation footer rows summarise the
                        // fit values across this session's non-aggregate rows. Each footer is
                        // skipped when its row is absent.
                        J2909BrakeTestReportData bestFitAveragerReportdata = (J2909BrakeTestReportData)plugin.MainReportData.FirstOrDefault(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && ((J2909BrakeTestReportData)c).IsAverageFooterRow);

                        if (bestFitAveragerReportdata != null)
                        {
                            // This includes non-aggregate rows that never matched a whole-number
                            // curve point; those keep whatever fit values they already held.
                            bestFitAveragerReportdata.TanHBestFitCorrectedDistance = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Average(d => ((J2909BrakeTestReportData)d).TanHBestFitCorrectedDistance);
                            bestFitAveragerReportdata.TanHBestFitResidueSquare = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Average(d => ((J2909BrakeTestReportData)d).TanHBestFitResidueSquare);
                        }

                        J2909BrakeTestReportData bestFitMaxdata = (J2909BrakeTestReportData)plugin.MainReportData.FirstOrDefault(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && ((J2909BrakeTestReportData)c).IsMaxFooterRow);

                        if (bestFitMaxdata != null)
                        {
                            bestFitMaxdata.TanHBestFitCorrectedDistance = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Max(d => ((J2909BrakeTestReportData)d).TanHBestFitCorrectedDistance);
                            bestFitMaxdata.TanHBestFitResidueSquare = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Max(d => ((J2909BrakeTestReportData)d).TanHBestFitResidueSquare);
                        }

                        J2909BrakeTestReportData bestFitMindata = (J2909BrakeTestReportData)plugin.MainReportData.FirstOrDefault(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && ((J2909BrakeTestReportData)c).IsMinFooterRow);

                        if (bestFitMindata != null)
                        {
                            bestFitMindata.TanHBestFitCorrectedDistance = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Min(d => ((J2909BrakeTestReportData)d).TanHBestFitCorrectedDistance);
                            bestFitMindata.TanHBestFitResidueSquare = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Min(d => ((J2909BrakeTestReportData)d).TanHBestFitResidueSquare);
                        }

                        J2909BrakeTestReportData bestFitStdDevdata = (J2909BrakeTestReportData)plugin.MainReportData.FirstOrDefault(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && ((J2909BrakeTestReportData)c).IsStdDevFooterRow);

                        if (bestFitStdDevdata != null)
                        {
                            // StdDev is an extension from the shared maths utilities, applied to
                            // the listed fit values.
                            bestFitStdDevdata.TanHBestFitCorrectedDistance = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Select(d => ((J2909BrakeTestReportData)d).TanHBestFitCorrectedDistance).ToList().StdDev();
                            bestFitStdDevdata.TanHBestFitResidueSquare = plugin.MainReportData.Where(c => ((J2909BrakeTestReportData)c).SessionName == grd.Session.SessionTitle && !((J2909BrakeTestReportData)c).IsAggregate).Select(d => ((J2909BrakeTestReportData)d).TanHBestFitResidueSquare).ToList().StdDev();
                        }
                    }
                }

                // Holds measured entries (flagged true) and interpolated entries (flagged false)
                // for every session.
                return bestFitReportData;
            }
            else if (ReportDatabaseType == typeof(J2909BrakeTestReportData))
            {
                // Stored on the plugin so a later TanH request can write fit columns into these
                // same row objects.
                plugin.MainReportData = base.GetReportDataSet(plugin, ReportDatabaseType, header).ToList();
                return plugin.MainReportData;
            }

            // Null for any report type this service does not build.
            return null;
        }

        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, J2909BrakeTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // Maps a derived "_rate" channel back to the channel it was computed from. For
            // example, "Brake_rate" depends on "Brake". Replace removes every "_rate" in the name,
            // not just the final one.
            if (pluginChannel.Channel.Name.EndsWith("_rate"))
            {
                string actualChannelName = pluginChannel.Channel.Name.Replace("_rate", string.Empty);
                // The calibration postfix is also stripped, so the dependency is the raw,
                // uncalibrated channel.
                if (actualChannelName.EndsWith(ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix))
                {
                    actualChannelName = actualChannelName.Replace(ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix, string.Empty);
                }

                yield return session.GetSessionChannelInfo(actualChannelName);
            }

            // The base dependencies are always yielded as well, after the rate source when there
            // is one.
            IEnumerable<SessionChannelInfo> baseChannels = base.GetDependantChannelsForPluginDefinedChannel(session, plugin, pluginChannel);
            if (baseChannels != null)
            {
                foreach (var subchannel in baseChannels)
                {
                    yield return subchannel;
                }
            }
        }


        protected override void OnSessionScanInitiated(J2909BrakeTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            // Clearing OldData stops the first record of a new scan from computing a rate against
            // the last sample of the previous scan.
            plugin.OldData = null;
            plugin.ValidationStageResults.Clear();
        }

        protected override object GetCustomGaugeValue(J2909BrakeTestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            // The "TempCheck" gauge sorts the four brake temperatures into bands: below 80 is low,
            // above 120 is high.
            if (key == "TempCheck")
            {
                double? FLTempValue = null;
                double? FRTempValue = null;
                double? RLTempValue = null;
                double? RRTempValue = null;

                // Channels that are unset or empty, and readings that are null, are ignored. With
                // no readings at all, neither flag is set and the gauge shows OK.
                bool anyValuesLessThanMinRequirement = false;
                bool anyValuesGreaterThanMaxRequirement = false;

                ChannelInfo channel = ((J2909BrakeTestSettings)plugin.MySetting).FLBrakeTempChannel;
                if (channel != null && !channel.IsEmpty)
                {
                    FLTempValue = record.GetChannelValue(channel, plugin);
                }

                channel = ((J2909BrakeTestSettings)plugin.MySetting).FRBrakeTempChannel;
                if (channel != null && !channel.IsEmpty)
                {
                    FRTempValue = record.GetChannelValue(channel, plugin);
                }

                channel = ((J2909BrakeTestSettings)plugin.MySetting).RLBrakeTempChannel;
                if (channel != null && !channel.IsEmpty)
                {
                    RLTempValue = record.GetChannelValue(channel, plugin);
                }

                channel = ((J2909BrakeTestSettings)plugin.MySetting).RRBrakeTempChannel;
                if (channel != null && !channel.IsEmpty)
                {
                    RRTempValue = record.GetChannelValue(channel, plugin);
                }

                if ((FLTempValue.HasValue && FLTempValue.Value < 80) || (FRTempValue.HasValue && FRTempValue.Value < 80) || (RLTempValue.HasValue && RLTempValue.Value < 80) || (RRTempValue.HasValue && RRTempValue.Value < 80))
                {
                    anyValuesLessThanMinRequirement = true;
                }

                if ((FLTempValue.HasValue && FLTempValue.Value > 120) || (FRTempValue.HasValue && FRTempValue.Value > 120) || (RLTempValue.HasValue && RLTempValue.Value > 120) || (RRTempValue.HasValue && RRTempValue.Value > 120))
                {
                    anyValuesGreaterThanMaxRequirement = true;
                }

                // Low and high readings at the same time give NotOK. Low alone is also NotOK.
                if (anyValuesLessThanMinRequirement && anyValuesGreaterThanMaxRequirement)
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                    return Resources.NotOK;
                }
                else if (anyValuesLessThanMinRequirement)
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                    return Resources.Low;
                }
                else if (anyValuesGreaterThanMaxRequirement)
                {
                    // High alone is shown as "High" with the Complete category, unlike the NotOK
                    // category used for low readings.
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Complete;
                    return Resources.High;
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                    return Resources.OK;
                }
            }

            // Other keys are not handled here: they get the default category and null.
            valueCategory = default(DashBoardDataEventArgs.ValueCategory);
            return null;
        }
    }
}
