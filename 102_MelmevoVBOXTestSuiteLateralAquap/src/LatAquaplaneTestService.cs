/*
 * Runs the lateral aquaplane plugin. It builds the smoothing filter from settings, and on each
 * record it derives the plugin channels "LatAcc_Smoothed" and "LatAcc_Absolute" from one chosen
 * lateral acceleration source. It keeps the latest additional-condition result on the view model,
 * where LatAquaplaneTestResult reads it when its own result arrives. For the entry-speed versus
 * lateral-acceleration report, it fits a curve per session to the selected results and records
 * each session's peak in SessionLatPeaks, a dictionary it shares with the report header. It then
 * emits both the sampled curve and the measured points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    public class LatAquaplaneTestService : TestServiceBase<LateralAquaplaneViewModel, LatAquaplaneTestResult, LatAquaplaneLineResult>
    {

        #region Protected Methods

        protected override void OnPluginInitialise(LateralAquaplaneViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            // SessionLatPeaks is created only here. GetReportDataSet later clears and refills it,
            // and the report header receives the same instance.
            plugin.SmoothFilter = new WindowsmoothFilter(((LatAquaplaneSettings)plugin.MySetting).SmoothLevel);
            plugin.SessionLatPeaks = new Dictionary<string, double>();
        }

        protected override void OnConfigurationChanged(LateralAquaplaneViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            // A new filter instance is created so that a changed SmoothLevel takes effect, and any
            // values fed to the old filter are dropped with it.
            plugin.SmoothFilter = new WindowsmoothFilter(((LatAquaplaneSettings)plugin.MySetting).SmoothLevel);
        }

        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session,
            LateralAquaplaneViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // Both plugin channels depend on the same single source. Any other channel name yields
            // no dependencies.
            switch (pluginChannel.Channel.Name)
            {
                case "LatAcc_Absolute":
                case "LatAcc_Smoothed":
                    var MySetting = plugin.MySetting as LatAquaplaneSettings;
                    // The source is chosen in this order: the configured channel when its
                    // ChannelName is non-empty; otherwise the general lateral acceleration channel
                    // when there is no IMU or the IMU's Item3 is null; otherwise IMU Item3.
                    // OnRecordReceivedPreProcess repeats this order, and the two must stay in
                    // step.
                    if (MySetting.LateralAccelerationSource != null && !string.IsNullOrEmpty(MySetting.LateralAccelerationSource.ChannelName))
                    {
                        yield return session.GetSessionChannelInfo(MySetting.LateralAccelerationSource.Channel, plugin);
                    }
                    else if (! session.HasImu || session.ImuChannels.Item3 == null)
                    {
                        yield return session.GetSessionChannelInfo(ChannelNames.LateralAcceleration, plugin);

                    }
                    else
                    {
                        yield return session.GetSessionChannelInfo(session.ImuChannels.Item3, plugin);
                    }
                    break;
            }
        }

        protected override void OnRecordReceivedPreProcess(LateralAquaplaneViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            // Only records in the same group as "LatAcc_Smoothed" are processed. If the settings
            // are not LatAquaplaneSettings, the record is left unchanged.
            if (record.IsInSameGroupAsPluginDefinedChannel("LatAcc_Smoothed", plugin, session))
            {
                var settings = plugin.MySetting as LatAquaplaneSettings;
                if (settings == null)
                {
                    return;
                }
                double? latAccelValue;
                if (settings.LateralAccelerationSource != null && !string.IsNullOrEmpty(settings.LateralAccelerationSource.ChannelName))
                {
                    latAccelValue = record.GetChannelValue(settings.LateralAccelerationSource.Channel, plugin);
                }
                else if (!session.HasImu || session.ImuChannels.Item3 == null)
                {
                    latAccelValue = record.GetChannelValue(ChannelNames.LateralAcceleration, plugin);
                }
                else
                {
                    latAccelValue = record.GetChannelValue(session.ImuChannels.Item3, plugin);
                }

                // A record with no source value still writes 0 to both channels rather than
                // skipping them.
                double value = 0;


                if (latAccelValue.HasValue)
                {
                    if (settings.SmoothAcceleration)
                    {
                        // The filter is fed only when smoothing is on and a value exists. If it
                        // returns null, 0 is written.
                        var filteredAcceleration = plugin.SmoothFilter.GetNextValue(latAccelValue.Value);
                        if (filteredAcceleration != null)
                        {
                            value = (double)filteredAcceleration;
                        }
                        else
                        {
                            value = 0.0;
                        }
                    }
                    else
                    {
                        value = (double)latAccelValue.Value;
                    }
                }


                record.AddOrModifyChannelValue(session, new MelmevoChannel("LatAcc_Smoothed", value), plugin);
                // The absolute channel mirrors the smoothed one, for example -0.42 becomes 0.42.
                // LatAquaplaneTestResult takes the minimum of this channel.
                var absValue = Math.Abs(value);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("LatAcc_Absolute", absValue), plugin);
            }
        }

        protected override void AdditionalConditionTestResultReceived(LateralAquaplaneViewModel plugin, string ConditionID, LatAquaplaneTestResult testResult)
        {
            base.AdditionalConditionTestResultReceived(plugin, ConditionID, testResult);

            // Each new result overwrites the previous one, so only the latest is visible to
            // LatAquaplaneTestResult.OnResultRecieved.
            plugin.LastReceivedValidationTestResult = testResult;
        }

        protected override ReportHeaderBase FetchReportHeader(LateralAquaplaneViewModel plugin)
        {
            var sessionData = GetSessionDataList<LatAquaplaneSessionData>(plugin);
            // The heading is passed as a delegate, so the header reads the view model's current
            // value whenever it invokes it.
            return new LatAquaplaneReportHeader(plugin, sessionData, plugin.SessionLatPeaks, () => plugin.HeadingWithParametersToDisplay);
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(LateralAquaplaneViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            Melmevo.DataSource.AccelerationUnitConverter accelerationUnitConverter = new Melmevo.DataSource.AccelerationUnitConverter();
            Melmevo.DataSource.SpeedUnitConverter speedUnitConverter = new Melmevo.DataSource.SpeedUnitConverter();

            if (ReportDatabaseType == typeof(EntrySpeedVsLatAccReportData))
            {
                // The peaks are cleared so that rebuilding the report can Add each session again.
                // Dictionary.Add still throws if two grid areas share a SessionKey.
                plugin.SessionLatPeaks.Clear();
                List<SessionPoint> inputTestPoints = new List<SessionPoint>();

                foreach (var grd in plugin.ResultGridAreas) 
                {
                    foreach (var result in grd.Results)
                    {
                        // Only selected, non-aggregate rows with both EntrySpeed and LatAccMin
                        // become points. X is the entry speed and Y is LatAccMin, each passed
                        // through its unit converter.
                        if (result.IsSelected && !result.IsAggregateRow)
                        {
                            if (result.EntrySpeed.HasValue)
                            {
                                if (result.LatAccMin.HasValue)
                                {
                                    inputTestPoints.Add(new SessionPoint() { SessionTitle = grd.Session.SessionTitle, Point = new Point((double)speedUnitConverter.Convert(System.Convert.ToDouble((double)result.EntrySpeed.Value), null, null, null), (double)accelerationUnitConverter.Convert(System.Convert.ToDouble((double)result.LatAccMin.Value), null, null, null)) });
                                }
                            }
                        }
                    }
                }

                List<EntrySpeedVsLatAccReportData> rawDataPoints = new List<EntrySpeedVsLatAccReportData>();
                foreach (var grd in plugin.ResultGridAreas)
                {
                    double latPeak, area;

                    // Points are grouped by SessionTitle, so sessions sharing a title pool their
                    // points into one curve, while each peak is stored under SessionKey.
                    List<Point> sessionData = inputTestPoints.Where(c => c.SessionTitle == grd.Session.SessionTitle).Select(d => d.Point).ToList();
                    if (sessionData.Count != 0)
                    {
                        BestFitPolynomialCurve sessionCurve = new BestFitPolynomialCurve(sessionData, 3);
                        double startX = sessionData.Min(c => c.X);
                        double endX = sessionData.Max(c => c.X);

                        double areaStartX = ((LatAquaplaneSettings)plugin.MySetting).AnalysisStartSpeed;
                        double areaEndX = ((LatAquaplaneSettings)plugin.MySetting).AnalysisEndSpeed;

                        // vPeak receives the X of the peak. vHalfPeak is the X where the curve
                        // reaches 50% of the peak before the peak.
                        latPeak = sessionCurve.GetPeakY(out var vPeak);
                        plugin.SessionLatPeaks.Add(grd.Session.SessionKey, latPeak);

                        double vHalfPeak = sessionCurve.CalculateXForPercentageofPeakYBeforeThePeak(50, true);



                        var lastResult = (LatAquaplaneTestResult)null;

                        double totalGaps = 0;
                        double gap = 0;
                        int gapCount = 0;
                        // The average gap uses every non-aggregate row with an entry speed,
                        // selected or not, sorted by its raw EntrySpeed. Speeds of 60, 70 and 85
                        // give gaps of 10 and 15, so the average is 12.5.
                        foreach (var r in grd.ResultItems.Cast<LatAquaplaneTestResult>().Where(d => d.EntrySpeed != null && !d.IsAggregateRow).OrderBy(c => c.EntrySpeed.Value))
                        {
                            if (lastResult != null)
                            {
                                gap = (double)r.EntrySpeed.Value - (double)lastResult.EntrySpeed.Value;
                                totalGaps += gap;
                                gapCount++;
                            }
                            lastResult = r;
                        }

                        double averageGap = 0;
                        if (gapCount != 0)
                            averageGap = totalGaps / gapCount;

                        // The area stays NaN unless the analysis range is ordered and lies within
                        // the data range, after that range is widened.
                        area = double.NaN;
                        if (areaStartX <= areaEndX)
                        {
                            var areaStartInSelectedUnits = (double)speedUnitConverter.Convert(System.Convert.ToDouble(areaStartX), null, null, null);
                            var areaEndInSelectedUnits = (double)speedUnitConverter.Convert(System.Convert.ToDouble(areaEndX), null, null, null);
                            // Each end of the data range is stretched to the analysis bound when
                            // the bound lies outside it by no more than one average gap. With data
                            // from 62 to 98, an analysis range of 60 to 100 and a gap of 12.5,
                            // both ends stretch and the area covers 60 to 100. With an analysis
                            // start of 40, the start is 22 away, so it does not stretch and the
                            // area stays NaN.
                            if (areaStartInSelectedUnits < startX && startX - areaStartInSelectedUnits <= averageGap)//closeness
                            {
                                startX = areaStartInSelectedUnits;
                            }
                            if (areaEndInSelectedUnits > endX && areaEndInSelectedUnits - endX <= averageGap)//closeness
                            {
                                endX = areaEndInSelectedUnits;
                            }
                            if (areaStartInSelectedUnits >= startX && areaEndInSelectedUnits <= endX)
                                area = sessionCurve.GetAreaUnderCurve(areaStartInSelectedUnits, areaEndInSelectedUnits);
                        }

                        // The curve is sampled at steps of 0.1 between the rounded ends. A widened
                        // range also widens the plotted curve.
                        var bestFitCurvePoints = sessionCurve.GetCurveOfBestFit(Math.Round(startX, 1), Math.Round(endX, 1), 0.1);
                        if (bestFitCurvePoints != null)
                        {
                            // Curve samples carry NaN as the measured value. Measured points carry
                            // both their fitted Y and their actual Y. Every row repeats the
                            // session's peak, area, vPeak, vHalfPeak and analysis bounds.
                            rawDataPoints.AddRange(bestFitCurvePoints.Select(c => new EntrySpeedVsLatAccReportData((LatAquaplaneReportHeader)header, grd.Session.SessionKey, grd.Session.SessionTitle, c.X, c.Y, double.NaN, latPeak, area, vPeak, vHalfPeak, areaStartX, areaEndX)).ToList());
                            rawDataPoints.AddRange(sessionData.Select(c => new EntrySpeedVsLatAccReportData((LatAquaplaneReportHeader)header, grd.Session.SessionKey, grd.Session.SessionTitle, c.X, sessionCurve.CalculateY(c.X), c.Y, latPeak, area, vPeak, vHalfPeak, areaStartX, areaEndX)).ToList());
                        }
                    }
                }

                // All sessions' rows are merged into one list ordered by entry speed.
                return rawDataPoints.OrderBy(c => c.EntrySpeed).ToList();
            }
            else
            {
                return base.GetReportDataSet(plugin, ReportDatabaseType, header);
            }

        }
        #endregion

    }
}
