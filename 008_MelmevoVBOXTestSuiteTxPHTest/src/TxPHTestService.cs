/*
 * Detects load and dump cycles from configured areas, then makes a second pass over each session's
 * records. That pass adds a vehicle weight channel, the front and rear TxPH of each cycle, and
 * moving-average channels, and collects rows for a moving-average report. AllTestSetups builds the
 * TxPHGetCycles setup and stores it in plugin.TestSetupUsed, and the second pass checks that
 * property before adding weights. The view model holds the shared state: ReportMovingAvgList,
 * MovingAverageChannelName, ErrorMessage and StatusInfo. The report list is cleared on initialise,
 * on configuration change and at each session scan. GetReportDataSet returns that list, or builds
 * a TxPH frequency table from the selected grid area.
 */
using Newtonsoft.Json;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.LapTiming;
using Melmevo.SessionManager;
using Melmevo.TestConditions.Mining;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.TxPHTest.Properties;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AxleType = Melmevo.TestConditions.Mining.Axle;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// Service for the Tx/PH Test
    /// </summary>
    public class TxPHTestService : TestServiceBase<TxPHTestViewModel, TxPHTestResult, TxPHLineResult>
    {
        protected override void PluginLoaded(TxPHTestViewModel plugin)
        {
            base.PluginLoaded(plugin);
            ImportAreasFromOtherActivePlugins(plugin);
        }

        protected override void OnPluginInitialise(TxPHTestViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            TxPHTestSettings settings = (TxPHTestSettings)plugin.MySetting;
            plugin.ReportMovingAvgList = new List<TxPhMovingAverageReportData>();
            // The name must match FrontAxleChannelName given to MovingAverageTxPH, because the
            // second pass reads the front moving average back from each record under this name,
            // and under "Michelin" plus this name.
            plugin.MovingAverageChannelName = "MovingAvgFront";
        }

        /// <summary>
        /// Clears the status and error text and the moving-average report rows, so messages and
        /// rows from the previous configuration are not shown with the new one; the channel name is
        /// set to the same value as on initialise.
        /// </summary>
        protected override void OnConfigurationChanged(TxPHTestViewModel plugin)
        {
            plugin.StatusInfo = string.Empty;
            base.OnConfigurationChanged(plugin);
            plugin.ReportMovingAvgList = new List<TxPhMovingAverageReportData>();
            plugin.MovingAverageChannelName = "MovingAvgFront";
            plugin.ErrorMessage = null;
            plugin.StatusInfo = null;
        }

        protected override void OnSessionScanInitiated(TxPHTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            // Each session scan starts with an empty report list, which the second pass then
            // appends rows to.
            plugin.ReportMovingAvgList = new List<TxPhMovingAverageReportData>();
        }

        protected override void OnAllSessionScansFinished(TxPHTestViewModel plugin, bool channelSmoothingReload)
        {
            base.OnAllSessionScansFinished(plugin, channelSmoothingReload);
            // Errors from MovingAverageTxPH are copied into ErrorMessage during the second pass;
            // once all scans finish, any such message becomes the status text.
            if (!string.IsNullOrEmpty(plugin.ErrorMessage))
            {
                plugin.StatusInfo = plugin.ErrorMessage;
            }
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing happens until the caller enumerates it and each
        /// record is handled only as it is yielded. Each record gets the weight channel when a
        /// cycle setup exists, TxPhF and TxPhR from the cycle it falls in, and moving-average
        /// channels that MovingAverageTxPH writes through its callback; report rows are gathered
        /// along the way.
        /// </summary>
        protected override IEnumerable<ChannelsRecord> OnRecordsReceivedForSecondIteration(TxPHTestViewModel plugin, SessionBase session, IEnumerable<ChannelsRecord> recordsProcessed)
        {
            // The session must be in SessionInfoList with TxPHSessionData, otherwise the lookup or
            // the cast throws.
            TxPHSessionData sessionData = (TxPHSessionData)plugin.SessionInfoList.Find(c => c.Session == session).SessionData;
            TxPHTestSettings settings = (TxPHTestSettings)plugin.MySetting;

            // A selected tyre counts as Michelin when its caption matches the CustomLabel of an
            // available Michelin tyre; the flag enables the Michelin correction and the Michelin
            // moving-average channel below.
            bool hasMichelin = sessionData.TyreSelection.Any(c => c.Selected && sessionData.TyresAvailable.Any(d => d.CustomLabel == c.Caption && d.Brand == "Michelin"));
            double emptyVehicleWeightTonne = sessionData.EmptyVehicleWeightTonnage ?? 0;
            // Missing weights count as zero: with an empty weight of 30 and no payload, the loaded
            // weight is also 30.
            double loadedWeightTonnage = emptyVehicleWeightTonne + (sessionData.PayloadTonnage ?? 0);
            // Selected tyres are split by brand. brNams lists the Bridgestone labels first and
            // then the rest, the same order in which tyreValues is filled later, so names and
            // values line up by position.
            List<Tyre> bridgeStoneTyres = sessionData.TyresAvailable.Where(c => c.Brand == "Bridgestone" && sessionData.TyreSelection.Any(d => d.Selected && d.Caption == c.CustomLabel)).ToList();
            List<Tyre> nonBrdgTyres = sessionData.TyresAvailable.Where(c => c.Brand != "Bridgestone" && sessionData.TyreSelection.Any(d => d.Selected && d.Caption == c.CustomLabel)).ToList();
            List<string> brNams = [];
            foreach (Tyre itemBr in bridgeStoneTyres)
            {
                brNams.Add(itemBr.CustomLabel);
            }

            foreach (Tyre item in nonBrdgTyres)
            {
                brNams.Add(item.CustomLabel);
            }

            // An axle's distributions are used only when both its empty and loaded values are
            // given; otherwise the default axle applies. The rear axle follows the same rule.
            IAxle frontAxle = (sessionData.FrontEmptyVehicleDistribution != null && sessionData.FrontLoadedVehicleDistribution != null) ? new AxleType((double)sessionData.FrontEmptyVehicleDistribution, (double)sessionData.FrontLoadedVehicleDistribution, sessionData.FrontNumberOfWheels) : new DefaultFrontAxle();
            IAxle rearAxle = (sessionData.RearEmptyVehicleDistribution != null && sessionData.RearLoadedVehicleDistribution != null) ? new AxleType((double)sessionData.RearEmptyVehicleDistribution, (double)sessionData.RearLoadedVehicleDistribution, sessionData.RearNumberOfWheels) : new DefaultRearAxle();
            // Shift start times are shifted by the time-zone offset and wrapped into one day; if
            // any of the six shift values is missing, fixed constants are used instead.
            // AllTestSetups builds the same model.
            var ambientTemperature = settings.DayShiftStartTimeInSeconds != null && settings.DayShiftMaxTemp != null && sessionData.DayShiftAmbTemp != null && settings.NightShiftStartTimeInSeconds != null && settings.NightShiftMaxTemp != null && sessionData.NightShiftAmbTemp != null
                                     ? new AmbientTemperature(WrapToOneDay((double)settings.DayShiftStartTimeInSeconds - (sessionData.TimeZoneOffSetInSeconds ?? 0)), (double)settings.DayShiftMaxTemp, (double)sessionData.DayShiftAmbTemp, (double)sessionData.DayShiftAmbTemp, WrapToOneDay((double)settings.NightShiftStartTimeInSeconds - (sessionData.TimeZoneOffSetInSeconds ?? 0)), (double)settings.NightShiftMaxTemp, (double)sessionData.NightShiftAmbTemp, (double)sessionData.NightShiftAmbTemp)
                                     : new AmbientTemperature(25200, 38, 38, 38, 68400, 20, 20, 20);
            WeightDistribution axleWeights = new WeightDistribution(emptyVehicleWeightTonne, loadedWeightTonnage, frontAxle, rearAxle, []);
            string weightUnit = TxPHTestViewModel.HasImperialUnit ? MassUnit.UsTonne.LocalisedString() : MassUnit.Kilogram.LocalisedString();
            MelmevoChannel vehicleWeightChannel = null;

            // Cycle results come from the last result grid area, skipping items without a test
            // condition result; the per-record cycle lookup below searches the same area.
            IEnumerable<CycleResult> cycleResults = [.. ((ResultGridAreaViewModel)plugin.ResultGridAreas[plugin.ResultGridAreas.Count - 1]).ResultItems.Where(d => d.TestConditionResult != null).Select(c => (CycleResult)c.TestConditionResult)];

            // AddWeightChannel is lazy as well, so weights are added record by record as this loop
            // pulls them.
            IEnumerable<ChannelsRecord> recordsWithWeightChannel = plugin.TestSetupUsed != null ? AddWeightChannel(session, plugin, recordsProcessed, cycleResults.ToList(), axleWeights, "VehicleWeight", weightUnit) : recordsProcessed;
            if (plugin.TestSetupUsed != null)
            {
                // This channel is handed to MovingAverageTxPH; without a cycle setup it stays
                // null.
                vehicleWeightChannel = new MelmevoChannel("VehicleWeight", 0, weightUnit).GetContextBasedChannel(plugin, session);
            }
            // The callback writes each moving-average value into latestRecord. It must therefore
            // point at the current record before ProcessData runs, or values land on the previous
            // record or on null.
            ChannelsRecord latestRecord = null;
            MovingAverageTxPH movingAvgTestSetup = new MovingAverageTxPH(axleWeights, cycleResults.ToList(), settings.AverageOverInSeconds, (uint)settings.MovingAverageIntervalInSeconds, ambientTemperature, sessionData.TyresAvailable, vehicleWeightChannel, settings.LogCsv, (axleMovingAverage) =>
            {
                latestRecord.AddOrModifyChannelValue(session, new(axleMovingAverage.channelName, axleMovingAverage.value), plugin, false);
            });
            movingAvgTestSetup.FrontAxleChannelName = "MovingAvgFront";
            movingAvgTestSetup.RearAxleChannelName = "MovingAvgRear";
            TxPHTestResult result = null;
            foreach (ChannelsRecord record in recordsWithWeightChannel)
            {
                if (movingAvgTestSetup == null)
                {
                    record.AddOrModifyChannelValue(session, new("MovingAvgFront", 0.0), plugin, false);
                    record.AddOrModifyChannelValue(session, new("MovingAvgRear", 0.0), plugin, false);
                    record.AddOrModifyChannelValue(session, new("TxPhF", 9.0), plugin, false);
                    record.AddOrModifyChannelValue(session, new("TxPhR", 9.0), plugin, false);
                }
                else
                {
                    double tmIncludingDay = record.GetUtcTimeIncludingDay();
                    // The cached cycle result is reused while the record's time stays inside its
                    // start and end, and looked up again otherwise; the lookup gives null for
                    // records between cycles.
                    if (result == null || result.StartTime > tmIncludingDay || result.EndTime < tmIncludingDay)
                    {
                        result = ((TxPHTestResult)((ResultGridAreaViewModel)plugin.ResultGridAreas[plugin.ResultGridAreas.Count - 1]).ResultItems.Find(c => c.StartTime <= tmIncludingDay && c.EndTime >= tmIncludingDay));
                    }
                    // True when the record lies within two sample periods (2 / LogRate) of the
                    // cycle's start or end; this gates the Michelin correction and some report
                    // rows.
                    bool isMoreThanOneSample = result != null && ((tmIncludingDay - result.StartTime) < (2 / session.LogRate)
                        || (result.EndTime - tmIncludingDay) < (2 / session.LogRate));
                    double? cycleTxPHFront = null;
                    double? cycleTxPHRear = null;
                    double? machilinCycleTxPHCorrected = null;
                    List<double?> tyreValues = [];
                    double? michelinMovingAvg = null;
                    if (result != null)
                    {
                        // A cycle without a front or rear value writes NaN, so once a cycle is
                        // found cycleTxPHFront always has a value and HasValue below just means a
                        // cycle was found.
                        cycleTxPHFront = result.txPhFront.HasValue ? (result.txPhFront.Value) : double.NaN;
                        record.AddOrModifyChannelValue(session, new("TxPhF", (double)cycleTxPHFront), plugin, false);
                        cycleTxPHRear = result.txPhRear.HasValue ? (result.txPhRear.Value) : double.NaN;
                        record.AddOrModifyChannelValue(session, new("TxPhR", (double)cycleTxPHRear), plugin, false);
                    }
                    latestRecord = record;
                    // Each record is fed to the moving average as a one-sample batch; during this
                    // call the callback may add channels to the record.
                    movingAvgTestSetup.ProcessData(session.Type, (double)session.GpsLatency, [record.ToSample(session)], session.LogRate, 0);
                    if (!string.IsNullOrEmpty(movingAvgTestSetup.ErrorMessage))
                    {
                        plugin.ErrorMessage = movingAvgTestSetup.ErrorMessage;
                    }

                    if (hasMichelin && cycleTxPHFront.HasValue && isMoreThanOneSample)
                    {
                        // The correction uses the cycle's average speed, its loaded plus empty
                        // distance and the ambient temperature at cycle start.
                        machilinCycleTxPHCorrected = CorrectedTxPH.Michelin((double)cycleTxPHFront, (double)result.AverageCycleSpeedKmh, (double)result.DistanceTravelledLoaded + (double)result.DistanceTravelledEmpty, ((CycleResult)result.TestConditionResult).AmbientTemperatureAtCycleStartDegreesC, "Front", result.Run, ((CycleResult)result.TestConditionResult).StartTime, settings.LogCsv);
                    }

                    double? movingAveragevalue = null;
                    // Reads back the front moving average that the callback wrote during
                    // ProcessData; null or NaN means there is no average for this record.
                    double? michelinMovingAveragevalue = record.GetChannelValue((plugin.MovingAverageChannelName), plugin);
                    if (result != null && michelinMovingAveragevalue != null && !double.IsNaN((double)michelinMovingAveragevalue))
                    {
                        movingAveragevalue = michelinMovingAveragevalue;
                        if (hasMichelin)
                        {
                            var michelinMovingAveragevalueVal = record.GetChannelValue(("Michelin" + plugin.MovingAverageChannelName), plugin);
                            if (michelinMovingAveragevalueVal != null && !double.IsNaN((double)michelinMovingAveragevalueVal))
                            {
                                michelinMovingAvg = michelinMovingAveragevalueVal;
                            }
                        }

                        // Each Bridgestone tyre adds its own channel value, read under its label,
                        // or null when the value is missing or NaN, so the list keeps one entry
                        // per name.
                        foreach (Tyre item in bridgeStoneTyres)
                        {
                            var tyreVal = record.GetChannelValue(item.CustomLabel, plugin);
                            if (tyreVal != null)
                            {
                                if (!double.IsNaN((double)tyreVal))
                                {
                                    tyreValues.Add(tyreVal);
                                }
                                else
                                {
                                    tyreValues.Add(null);
                                }
                            }
                            else
                            {
                                tyreValues.Add(null);
                            }
                        }

                        // Other brands add their stored TxPH rather than a channel value.
                        foreach (Tyre item in nonBrdgTyres)
                        {
                            tyreValues.Add(item.TxPH);
                        }
                    }

                    // A row is added when there is a moving average, or when the record is near a
                    // boundary of a found cycle.
                    if (movingAveragevalue.HasValue || (isMoreThanOneSample && cycleTxPHFront.HasValue))
                    {
                        // The timestamp is the session's creation date at midnight plus the
                        // record's UTC time including day, shifted by the time-zone offset; for
                        // example, time 3600 with offset 7200 gives 03:00 on that date.
                        DateTime dt = session.GetCreationDateTime().Date;
                        dt = dt.AddSeconds(record.GetUtcTimeIncludingDay());
                        if (sessionData.TimeZoneOffSetInSeconds != null)
                        {
                            dt = dt.AddSeconds((double)sessionData.TimeZoneOffSetInSeconds);
                        }

                        plugin.ReportMovingAvgList.Add(new TxPhMovingAverageReportData(null) { Datetime = dt, MACycleTxPHFront = movingAveragevalue, MachilinMACycleTxPHFront = michelinMovingAvg, CycleTxPHFront = cycleTxPHFront, MachilinCycleTxPHFront = machilinCycleTxPHCorrected, BridgeStoneTyreNames = brNams, BridgeStoneTyreVals = tyreValues });
                    }
                }
                // Every record is yielded, whether or not it received values.
                yield return record;
            }
        }

        /// <summary>
        /// Builds the cycle detection setup from the configured areas and stores it in
        /// plugin.TestSetupUsed; returns an empty list when no setup can be built.
        /// </summary>
        protected override List<TestConditions.ITestSetup> AllTestSetups(TxPHTestViewModel plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            List<TestConditions.ITestSetup> testSetups = [];
            TxPHTestSettings settings = (TxPHTestSettings)plugin.MySetting;
            TxPHSessionData txPHSessionData = (TxPHSessionData)sessionData;
            double emptyVehicleWeightTonne = txPHSessionData.EmptyVehicleWeightTonnage ?? 0;
            double loadedWeightTonnage = emptyVehicleWeightTonne + (txPHSessionData.PayloadTonnage ?? 0);
            AxleType frontAxle = (txPHSessionData.FrontEmptyVehicleDistribution != null && txPHSessionData.FrontLoadedVehicleDistribution != null) ? new AxleType((double)txPHSessionData.FrontEmptyVehicleDistribution, (double)txPHSessionData.FrontLoadedVehicleDistribution, txPHSessionData.FrontNumberOfWheels) : new DefaultFrontAxle();
            AxleType rearAxle = (txPHSessionData.RearEmptyVehicleDistribution != null && txPHSessionData.RearLoadedVehicleDistribution != null) ? new AxleType((double)txPHSessionData.RearEmptyVehicleDistribution, (double)txPHSessionData.RearLoadedVehicleDistribution, txPHSessionData.RearNumberOfWheels) : new DefaultRearAxle();
            AmbientTemperature ambientTemperature;
            if (settings.DayShiftStartTimeInSeconds != null && settings.DayShiftMaxTemp != null && txPHSessionData.DayShiftAmbTemp != null && settings.NightShiftStartTimeInSeconds != null && settings.NightShiftMaxTemp != null && txPHSessionData.NightShiftAmbTemp != null)
            {
                // Same conversion as in the second pass: the configured start minus the time-zone
                // offset, wrapped into one day.
                double dayShiftStart = (double)settings.DayShiftStartTimeInSeconds - (txPHSessionData.TimeZoneOffSetInSeconds ?? 0);
                double nightShiftStart = (double)settings.NightShiftStartTimeInSeconds - (txPHSessionData.TimeZoneOffSetInSeconds ?? 0);
                dayShiftStart = WrapToOneDay(dayShiftStart);
                nightShiftStart = WrapToOneDay(nightShiftStart);

                ambientTemperature = new AmbientTemperature(dayShiftStart, (double)settings.DayShiftMaxTemp, (double)txPHSessionData.DayShiftAmbTemp, (double)txPHSessionData.DayShiftAmbTemp, nightShiftStart, (double)settings.NightShiftMaxTemp, (double)txPHSessionData.NightShiftAmbTemp, (double)txPHSessionData.NightShiftAmbTemp);
            }
            else
            {
                ambientTemperature = new AmbientTemperature(25200, 38, 38, 38, 68400, 20, 20, 20);
            }


            if (settings != null && settings.Areas != null)
            {
                List<Site> brakeSites = [];
                List<Site> dumpSites = [];
                List<Site> loadSites = [];
                // The first area's reference becomes the origin for the setup, and site polygons
                // are built from each area's east and north coordinates.
                Geodetic? reference = null;
                foreach (AreaSettings area in settings.Areas)
                {
                    if (reference == null)
                    {
                        reference = area.Reference;
                    }

                    Site site = new Site([.. area.CoOrds.Select(c => new Point(c.East, c.North))], area.Caption);
                    // Only these three category keys are used, and areas with any other key are
                    // ignored; brake sites use the key "Break".
                    if (area.CategoryKey == "Break")
                    {
                        brakeSites.Add(site);
                    }
                    else if (area.CategoryKey == "Dump")
                    {
                        dumpSites.Add(site);
                    }
                    else if (area.CategoryKey == "Load")
                    {
                        loadSites.Add(site);
                    }
                }

                if (reference != null)
                {
                    // The reference latitude and longitude are converted from radians into the
                    // default angle unit and multiplied by 60 before BasePoint.Calculate.
                    double latitude = AngleConstants.ConvertToDefaultAngleUnit(reference!.Value.Latitude, AngleUnit.Radian) * 60;
                    double longitude = AngleConstants.ConvertToDefaultAngleUnit(reference!.Value.Longitude, AngleUnit.Radian) * 60;
                    BasePoint.Calculate(latitude, longitude);
                }

                // A setup needs at least one dump site and one load site; brake sites are optional
                // and are passed as null when there are none.
                if (dumpSites.Count > 0 && loadSites.Count > 0)
                {
                    SiteList brakeList = brakeSites.Count == 0 ? null : new SiteList([.. brakeSites]);
                    SiteList dumpList = new SiteList([.. dumpSites]);
                    SiteList loadList = new SiteList([.. loadSites]);

                    if (reference != null)
                    {
                        // Minimum dump and load times are scaled by 1000 and truncated to uint, so
                        // 2.5 becomes 2500. Both minimum speeds on the next line must be set,
                        // because casting a null value throws.
                        var minimumTimerConfig = new TxPHDefaultTimerConfiguration((uint)(settings.MinimumDumpTime * 1000), (uint)(settings.MinimumLoadTime * 1000), 5);
                        var minimumSpdConfig = new TxPHDefaultMinimumSpeedConfiguration((double)settings.MinimumDumpSpeed, (double)settings.MinimumLoadSpeed, 5);
                        // The second pass checks this stored setup to decide whether to add the
                        // weight channel.
                        plugin.TestSetupUsed = new TxPHGetCycles((Melmevo.DataSource.Ecef)((Geodetic)reference).ToEcef(), loadList, dumpList, brakeList, new WeightDistribution(emptyVehicleWeightTonne, loadedWeightTonnage, frontAxle, rearAxle, []), ambientTemperature, minimumTimerConfig, minimumSpdConfig, null, settings.LogCsv);
                        testSetups.Add(plugin.TestSetupUsed);
                    }
                }
            }

            return testSetups;
        }

        protected override ReportHeaderBase FetchReportHeader(TxPHTestViewModel plugin)
        {
            // The title is passed as a delegate, so it is built from the selected session's title
            // only when invoked.
            return new TxPHReportHeader((TxPHSessionData)plugin.SelectedGridSession.SessionData, (TxPHTestSettings)plugin.MySetting, () => plugin.SelectedGridSession.Session.SessionTitle + " - " + string.Format(Resources.Header, TxPHTestViewModel.TxPhLetter));
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(TxPHTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            DefaultColourProvider defaultColourProvider = new DefaultColourProvider();
            // Each circuit gets one colour from the provider the first time it appears and keeps
            // it across all buckets, so one circuit has one colour throughout the report.
            Dictionary<string, string> circuitvsColor = new Dictionary<string, string>();

            if (ReportDatabaseType == typeof(TxPhMovingAverageReportData))
            {
                // Returns the list filled during the second pass as it stands.
                return plugin.ReportMovingAvgList;
            }

            if (ReportDatabaseType == typeof(TxPhFrequencyReportData))
            {
                List<TxPhFrequencyReportData> frequencyReportData = [];
                // The range covers front TxPH over non-aggregate rows, with a null value counted
                // as 0 and 0 used when there are no rows.
                double min = plugin.SelectedGridArea.Results.Where(d => !d.IsAggregateRow).Select(c => c.txPhFront != null ? (double)c.txPhFront : 0).DefaultIfEmpty(0).Min();
                double max = plugin.SelectedGridArea.Results.Where(d => !d.IsAggregateRow).Select(c => c.txPhFront != null ? (double)c.txPhFront : 0).DefaultIfEmpty(0).Max();
                var circuits = plugin.SelectedGridArea.Results.Where(d => !d.IsAggregateRow).Select(c => c.Info).Distinct();

                // Buckets are 100 wide, starting at the bucket that holds min. For example, min
                // 250 and max 430 give i = 250, 350 and 450, so the buckets are 200-300, 300-400
                // and 400-500.
                for (double i = min; i <= max + 100; i += 100)
                {
                    int lowVal = (int)(i / 100) * 100;
                    int highVal = lowVal + 100;
                    string txPhCategory = lowVal.ToString() + "-" + highVal.ToString();
                    foreach (string cirCuit in circuits)
                    {
                        // Counts this circuit's rows whose front TxPH, truncated to int, lies in
                        // [lowVal, highVal); rows without a value count in the bucket that starts
                        // at 0.
                        int occurrences = plugin.SelectedGridArea.Results.Count(c => c.Info == cirCuit && (((c.txPhFront == null) && (lowVal == 0)) || ((c.txPhFront != null) && ((int)c.txPhFront >= lowVal) && ((int)c.txPhFront < highVal))));
                        string color;
                        if (circuitvsColor.ContainsKey(cirCuit))
                        {
                            color = circuitvsColor[cirCuit];
                        }
                        else
                        {
                            color = defaultColourProvider.NextDefaultColor.ToString();
                            circuitvsColor.Add(cirCuit, color);
                        }

                        frequencyReportData.Add(new TxPhFrequencyReportData(header) { Circuit = cirCuit, TxPhCategory = txPhCategory, Occurrences = occurrences, MinTxPh = lowVal, Color = color });
                    }
                }

                return frequencyReportData;
            }

            // Any other report type is handled by the base class.
            return base.GetReportDataSet(plugin, ReportDatabaseType, header);
        }

        /// <summary>
        /// Wraps a shift start in seconds back into one day.
        /// </summary>
        private static double WrapToOneDay(double seconds)
        {
            if (seconds < 0)
            {
                seconds = 86400 + seconds;
            }

            if (seconds > 86400)
            {
                seconds -= 86400;
            }

            return seconds;
        }

        /// <summary>
        /// Adds the weight channel to the records.
        /// </summary>
        /// <param name="session">The specified session.</param>
        /// <param name="plugin">The plugin</param>
        /// <param name="records">The records which is to be added.</param>
        /// <param name="results">The results</param>
        /// <param name="weightDistribution">The weight distribution.</param>
        /// <param name="channelName">The channel name.</param>
        /// <param name="weightUnit">The unit.</param>
        /// <param name="isLoaded">Whether it is loaded.</param>
        /// <returns>The records with weight channel</returns>
        private IEnumerable<ChannelsRecord> AddWeightChannel(SessionBase session, TxPHTestViewModel plugin, IEnumerable<ChannelsRecord> records, IList<CycleResult> results, IWeightDistribution weightDistribution, string channelName = "Weight", string weightUnit = "Ton", bool isLoaded = false)
        {
            int loadIndex = 0;
            int dumpIndex = 0;
            // loadIndex and dumpIndex point at the next load and dump times still to be reached;
            // dayCount first unwraps the cycle times and is then reset to count midnights in the
            // records.
            int dayCount = 0;
            double oldUtcTime = double.NaN;
            double[] loadTimes = [];
            double[] dumpTimes = [];
            foreach (ChannelsRecord record in records)
            {
                // Runs only on the first record; afterwards the arrays hold at least the sentinel
                // slot, so this block is skipped.
                if (loadTimes.Length == 0)
                {
                    if (results != null && results.Count > 0)
                    {
                        // One extra slot holds a double.MaxValue sentinel, so after the last cycle
                        // the comparisons never pass and the indexes never run past the end.
                        loadTimes = new double[results.Count + 1];
                        dumpTimes = new double[results.Count + 1];
                    }
                    else
                    {
                        loadTimes = new double[1];
                        dumpTimes = new double[1];
                    }

                    if (results != null && results.Count > 0)
                    {
                        int orgCycleIndex = 0;
                        for (int index = 0; index < results.Count; index++)
                        {
                            // A cycle start earlier than the previous load time means midnight was
                            // crossed, so a day of 86400 seconds is added from here on; starts of
                            // 86000 then 200 give load times 86000 and 86600.
                            if (index > 0 && ((double)results[index].StartTime + (dayCount * 86400)) < loadTimes[index - 1])
                            {
                                dayCount += 1;
                            }

                            loadTimes[index] = (double)results[index].StartTime + (dayCount * 86400);

                            dumpTimes[index] = (double)results[index].DumpTime;
                            // Dump times roll over the same way, but only if this cycle's load
                            // time did not already add a day (orgCycleIndex still equals
                            // dayCount), so each midnight is counted once.
                            if (index > 0 && ((double)results[index].DumpTime + (dayCount * 86400)) < dumpTimes[index - 1] && orgCycleIndex == dayCount)
                            {
                                dayCount += 1;
                            }

                            dumpTimes[index] = (double)results[index].DumpTime + (dayCount * 86400);
                            orgCycleIndex = dayCount;
                        }
                    }

                    loadTimes[loadTimes.Length - 1] = double.MaxValue;
                    dumpTimes[dumpTimes.Length - 1] = double.MaxValue;
                    oldUtcTime = record.GetUtcTime();
                    // The cycle times are now continuous, and dayCount restarts at zero to count
                    // midnights in the record stream.
                    dayCount = 0;
                }

                // A time that goes backwards from above 82800 seconds is taken as a new day;
                // smaller backward steps are not counted.
                if (record.GetUtcTime() < oldUtcTime && oldUtcTime > (82800))
                {
                    dayCount += 1;
                }

                // For example, with a cycle starting at 100 and dumping at 400, records at 50 get
                // the empty weight, from 100 the loaded weight, and from 400 the empty weight
                // again.
                if (isLoaded)
                {
                    if ((record.GetUtcTime() + (dayCount * 86400)) >= dumpTimes[dumpIndex])
                    {
                        isLoaded = false;
                        dumpIndex++;
                    }
                }
                else
                {
                    if ((record.GetUtcTime() + (dayCount * 86400)) >= loadTimes[loadIndex])
                    {
                        isLoaded = true;
                        loadIndex++;
                    }
                }

                // The written value is the loaded or empty tonnage from the weight distribution,
                // chosen by the current state.
                record.AddOrModifyChannelValue(session, new(
                    channelName,
                    isLoaded ? weightDistribution.LoadedWeightTonne : weightDistribution.EmptyWeightTonne), plugin, false);
                oldUtcTime = record.GetUtcTime();

                yield return record;
            }
        }
    }
}
