/*
 * Derives the extra channels and results for a tyre friction test and feeds them into the shared
 * test plugin pipeline. As each record arrives, wheel speeds give per-wheel slip percentages and
 * an overall WheelSlip channel, throttle position gives a rate of change, and longitudinal
 * acceleration times vehicle mass gives a force channel. When a run completes, these channels give
 * the peak force, the slip at that peak, the maximum speed and the throttle-rate statistics.
 * Report generation then takes force figures from the average graph, limited to the configured
 * slip window when one is set. Configuration and deserialization both refresh the wheel channel
 * lists and the graph slip marks.
 */
namespace Melmevo.VBOXTestSuite.FrictionTest
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Controls;
    using Melmevo.Core.Filters;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.SessionManager;
    using Melmevo.TestConditions;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
    using Melmevo.VBOXTestSuite.PluginBase.Graph;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    
    /// <summary>
    /// Test service that ties friction settings (FrictionTestSettings, read through MySetting) to
    /// the base multiple-run pipeline; every method casts MySetting to that type, so the plugin
    /// must carry friction settings.
    /// </summary>
    public class FrictionTestService : TestServiceBase<FrictionTestViewModel, FrictionTestResult, FrictionLineResult>
    {
        protected override void OnConfigurationChanged(FrictionTestViewModel plugin)
        {
            // The channel lists are rebuilt before the base call so that base handling sees the
            // current wheel choice; MarkSlips runs last and first clears the old marks, so
            // repeated configuration changes do not stack marks.
            plugin.WheelSpeedChannelsForCalibration = this.ChannelsToCalibrate(plugin, typeof(SteadySpeedCalibration)).ToList();
            plugin.CalibratedWheelSpeedChannels = this.CalibratedChannels(plugin, typeof(SteadySpeedCalibration)).ToList();
            base.OnConfigurationChanged(plugin);
            this.MarkSlips(plugin);
        }

        protected override void OnDeserialized(FrictionTestViewModel plugin, StreamingContext context)
        {
            base.OnDeserialized(plugin, context);
            // The lists are refreshed only after the base deserialization has run, then the slip
            // marks are redrawn from the loaded slip window.
            if (this.ChannelsToCalibrate(plugin, typeof(SteadySpeedCalibration)) != null)
            {
                plugin.WheelSpeedChannelsForCalibration = this.ChannelsToCalibrate(plugin, typeof(SteadySpeedCalibration)).ToList();
                plugin.CalibratedWheelSpeedChannels = this.CalibratedChannels(plugin, typeof(SteadySpeedCalibration)).ToList();
            }

            this.MarkSlips(plugin);
        }

        protected override void OnRestart(FrictionTestViewModel plugin)
        {
            // Null means IMU presence is unknown until the next session scan sets it again; the
            // heading property is then re-raised so its display follows.
            plugin.HasIMU = null;
            plugin.RaisePropertyChangeFromOutside(nameof(FrictionTestViewModel.HeadingWithParametersToDisplay));
            base.OnRestart(plugin);
        }

        /// <summary>
        /// Declares which source channels each plugin-made channel is computed from: slip channels
        /// need the set wheel channels plus Speed, the throttle rate needs the throttle position,
        /// and force needs either the IMU X channel or GNSS longitudinal acceleration. Any other
        /// channel yields no dependencies.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, FrictionTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            var setting = (FrictionTestSettings)plugin.MySetting;
            // Covers both the per-wheel "<wheel>_Slip" channels and the combined WheelSlip
            // channel, because both are built from the same wheel speeds and vehicle speed.
            if (pluginChannel.Channel.Name.EndsWith("_Slip") || pluginChannel.Channel.Name == "WheelSlip")
            {
                if (setting.FLWheelChannel != null && !setting.FLWheelChannel.IsEmpty)
                {
                    yield return session.GetSessionChannelInfo(setting.FLWheelChannel.Channel, plugin);
                }
                
                if (setting.FRWheelChannel != null && !setting.FRWheelChannel.IsEmpty)
                {
                    yield return session.GetSessionChannelInfo(setting.FRWheelChannel.Channel, plugin);
                }
                
                if (setting.RLWheelChannel != null && !setting.RLWheelChannel.IsEmpty)
                {
                    yield return session.GetSessionChannelInfo(setting.RLWheelChannel.Channel, plugin);
                }
                
                if (setting.RRWheelChannel != null && !setting.RRWheelChannel.IsEmpty)
                {
                    yield return session.GetSessionChannelInfo(setting.RRWheelChannel.Channel, plugin);
                }

                yield return session.GetSessionChannelInfo(VBoxChannel.Speed, plugin);
            }
            else if (setting.ThrottlePositionRateChannel != null && pluginChannel.Channel.Name == setting.ThrottlePositionRateChannel.Name)
            {
                if (setting.ThrottlePositionChannel != null && !setting.ThrottlePositionChannel.IsEmpty)
                {
                    yield return session.GetSessionChannelInfo(setting.ThrottlePositionChannel.Channel, plugin);
                }
            }
            else if (pluginChannel.Channel.Name == Sample.ForceChannel.Name)
            {
                // Matches the source chosen in OnRecordReceivedPreProcess: the IMU second channel
                // when present, otherwise longitudinal acceleration.
                if (session.HasImu)
                {
                    yield return session.GetSessionChannelInfo(session.ImuChannels.Item2, plugin);
                }
                else
                {
                    yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
                }
            }
        }

        protected override void OnSessionScanInitiated(FrictionTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            // Stores IMU presence for the session; the X acceleration channel is taken from the
            // second IMU channel and is later read for the force calculation.
            plugin.HasIMU = sessionInfo.Session.HasImu;
            if (plugin.HasIMU == true)
            {
                plugin.XAccelChannel = sessionInfo.Session.ImuChannels.Item2;
            }

            plugin.RaisePropertyChangeFromOutside(nameof(FrictionTestViewModel.HeadingWithParametersToDisplay));
        }

        /// <summary>
        /// Runs three independent stages on each record: slip channels for records in the WheelSlip
        /// group, throttle rate for records in the rate channel's group, and the force channel from
        /// acceleration.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(FrictionTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            if (record != null && record.IsInSameGroupAsPluginDefinedChannel("WheelSlip", plugin, session))
            {
                // With calibration in use, slips come from calibrated speeds only after the steady
                // speed calibration is done; before that WheelSlip is written as 0 and no
                // per-wheel slips are added. If no calibrated channels exist, nothing is written.
                if (!((FrictionTestSettings)plugin.MySetting).OmitCalibration)
                {
                    if (plugin.CalibratedWheelSpeedChannels != null && plugin.CalibratedWheelSpeedChannels.Count > 0)
                    {
                        if (CalibrationManager.Instance(plugin.HostId).IsCalibrated(typeof(SteadySpeedCalibration)))
                        {
                            // Populate calibrated speeds from calibrated record
                            record.PopulateChannelValuesFromRecord(plugin.CalibratedWheelSpeedChannels);
                            this.AddWheelSlipPercentageChannels(session, plugin, record, plugin.CalibratedWheelSpeedChannels, SpeedUnit.KilometresPerHour, "_Slip");
                            this.AddSlipChannel(record, true, session, plugin);
                        }
                        else
                        {
                            this.AddSlipChannel(record, false, session, plugin);
                        }
                    }
                }
                else
                {
                    // With calibration omitted, the raw wheel speed channels chosen for
                    // calibration are used directly, so slips appear without any calibration step.
                    if (plugin.WheelSpeedChannelsForCalibration != null && plugin.WheelSpeedChannelsForCalibration.Count > 0)
                    {
                        record.PopulateChannelValuesFromRecord(plugin.WheelSpeedChannelsForCalibration);
                        this.AddWheelSlipPercentageChannels(session, plugin, record, plugin.WheelSpeedChannelsForCalibration, SpeedUnit.KilometresPerHour, "_Slip");
                        this.AddSlipChannel(record, false, session, plugin);
                    }
                }
            }

            // The rate stage runs only when a throttle position channel is set; the rate channel
            // name is read from the matching rate setting.
            if (((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel != null)
            {
                var throttleRateChannel = ((FrictionTestSettings)plugin.MySetting).ThrottlePositionRateChannel.Name;
                if (record != null && record.IsInSameGroupAsPluginDefinedChannel(throttleRateChannel, plugin, session))
                {
                    // The first record in the group has no predecessor, so no rate is written for
                    // it; it only becomes OldRecord.
                    if (plugin.OldRecord != null)
                    {
                        var currentValue = record.GetChannelValue(((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel.ChannelName, plugin);
                        var oldValue = plugin.OldRecord.GetChannelValue(((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel.ChannelName, plugin);
                        if (currentValue.HasValue && oldValue.HasValue)
                        {
                            double output;
                            var timeGap = record.GetUtcTimeIncludingDay() - plugin.OldRecord.GetUtcTimeIncludingDay();
                            if (timeGap > 0)
                            {
                                // The difference is divided by the measured gap between the two
                                // record times. Example: throttle going from 20 to 25 over 0.01 s
                                // gives 5 / 0.01 = 500.
                                output = (currentValue.Value - oldValue.Value) / timeGap;
                            }
                            else
                            {
                                // A zero or negative time gap would divide badly, so the previous
                                // record's rate is carried forward, or 0 if it has none.
                                output = plugin.OldRecord.GetChannelValue(throttleRateChannel, plugin) ?? 0;
                            }

                            record.AddOrModifyChannelValue(session, new MelmevoChannel(throttleRateChannel, output), plugin);
                        }
                    }
                    
                    // OldRecord is replaced on every record of the rate group, so each rate is
                    // taken against the record just before it.
                    plugin.OldRecord = record;
                }
            }

            double? xAccel = null;
            // IMU X acceleration is used as read, with no smoothing, and only from records in that
            // channel's group.
            if (plugin.HasIMU == true && plugin.XAccelChannel != null)
            {
                if (record.IsInSameGroupAsChannel(plugin.XAccelChannel, plugin, session))
                {
                    xAccel = record.GetChannelValue(plugin.XAccelChannel, plugin);
                }
            }
            else if (record is GNSSGroupChannelsRecord)
            {
                var accel = record.GetChannelValue(ChannelNames.LongitudinalAcceleration, plugin);
                if (plugin.AccelFilter == null)
                {
                    plugin.AccelFilter = new WindowsmoothFilter(4);
                }

                double? ret = plugin.AccelFilter.GetNextValue(accel.Value);
                // The filter returns no value until its window has enough samples, so the same
                // reading is fed again until a smoothed value comes out; the window is then primed
                // with repeats of that reading.
                while (!ret.HasValue)
                {
                    ret = plugin.AccelFilter.GetNextValue(accel.Value);
                }

                xAccel = ret.Value;
            }

            if (xAccel.HasValue)
            {
                // Acceleration is in Gs - convert in kg m/s^2 or N
                var forceValue = GpsUnitsConverter.MassUserUnitsToKilogram(((FrictionTestSettings)plugin.MySetting).VehicleMass, UnitsCache.MassUnits)
                                 * GpsUnitsConverter.AccelerationGToUserUnits(xAccel.Value, AccelerationUnit.MetresPerSecondSquared);
                // Example: a vehicle mass of 1500 kg at 0.5 g (about 4.90 m/s²) gives a force of
                // about 7355 N.
                record.AddOrModifyChannelValue(session, new MelmevoChannel(Sample.ForceChannel.Name, forceValue), plugin);
            }
        }

        /// <summary>
        /// Fills the run result after the base handling: the throttle-rate limits from settings,
        /// peak force and slip at that peak, peak speed, and the throttle-rate max, average and
        /// standard deviation.
        /// </summary>
        protected override void TestRunCompleted(FrictionTestViewModel plugin, string testSetupId, FrictionTestResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);
            if (((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel != null)
            {
                testRun.ThrottleRateStdDevMax = ((FrictionTestSettings)plugin.MySetting).ThrottleRateStdDevHigh;
                testRun.ThrottleRateStdDevMin = ((FrictionTestSettings)plugin.MySetting).ThrottleRateStdDevLow;
                testRun.ThrottleRateAvgMax = ((FrictionTestSettings)plugin.MySetting).ThrottleRateAverageHigh;
                testRun.ThrottleRateAvgMin = ((FrictionTestSettings)plugin.MySetting).ThrottleRateAverageLow;
            }

            (double, double)? peakData = testRun.GetMaxValueFromStartOfTest(Sample.ForceChannel.Name);
            // The tuple holds the peak value first and the time it occurred second.
            if (peakData != null)
            {
                testRun.ForceMax = peakData.Value.Item1;

                // A zero peak skips the slip lookup, leaving SlipAtForceMax unchanged.
                if (testRun.ForceMax != 0)
                {
                    double peakValueTime = peakData.Value.Item2;
                    // Fetches the session record at the peak-force time, asking only for
                    // WheelSlip, and copies its value when present.
                    var record = testRun.Session.GetRecordAt(peakValueTime, VBoxChannel.None, new List<string> { "WheelSlip" });
                    var wheelSlipPercentage = record?.GetChannelValue("WheelSlip", plugin);
                    if (wheelSlipPercentage != null)
                    {
                        testRun.SlipAtForceMax = wheelSlipPercentage.Value;
                    }
                }
            }

            peakData = testRun.GetMaxValueFromStartOfTest(VBoxChannel.Speed);
            if (peakData != null)
            {
                testRun.SpeedMax = peakData.Value.Item1;
            }

            if (((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel != null)
            {
                // The rate statistics are read from a channel named after the throttle channel
                // with "_Rate" appended.
                var throttleRate = testRun.GetMaxValueFromStartOfTest(((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel.ChannelName + "_Rate");
                var throttleRateAverage = testRun.GetAvgValueFromStartOfTest(((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel.ChannelName + "_Rate");
                if (throttleRate != null)
                {
                    testRun.ThrottleRateMax = throttleRate.Value.Item1;
                    testRun.ThrottleRateAvg = throttleRateAverage.Value;
                    // A missing standard deviation is stored as 0.
                    testRun.ThrottleRateStdDev = testRun.GetStdDevFromStartOfTest(((FrictionTestSettings)plugin.MySetting).ThrottlePositionChannel.ChannelName + "_Rate") ?? 0;
                }
            }
        }

        /// <summary>
        /// Builds the report header from the test settings, with one graph area that shows only the
        /// averaged curve.
        /// </summary>
        protected override ReportHeaderBase FetchReportHeader(FrictionTestViewModel plugin)
        {
            var graphData = new GraphAreaViewModel(plugin)
            {
                ShowAverageGraphOnly = true
            };

            // The subtitle is passed as a delegate, so the slip window is formatted from settings
            // at the time the text is requested, not when the header is built.
            return new FrictionTestReportHeader(
                    () => string.Format(
                        Properties.Resources.ReportSubTitle,
                        ((FrictionTestSettings)plugin.MySetting).SlipPercentageLow,
                        ((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh))
                {
                    RequestNo = ((FrictionTestSettings)plugin.MySetting).TestRequestNo,
                    Date = ((FrictionTestSettings)plugin.MySetting).Date.ToString("dd/MM/yyyy"),
                    Track = ((FrictionTestSettings)plugin.MySetting).Track,
                    Driver = ((FrictionTestSettings)plugin.MySetting).Driver,
                    Car = ((FrictionTestSettings)plugin.MySetting).Vehicle,
                    ReportGraphData = new List<GraphAreaViewModel>
                    {
                        graphData
                    }
                };
        }

        /// <summary>
        /// Yields one report row per result grid area that has a selected individual region, using
        /// the first such region; other report data types yield nothing.
        /// </summary>
        protected override IEnumerable<ReportDataBase> GetReportDataSet(FrictionTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            // All figures are read from the header's single graph, which plots the first default Y
            // channel against the default X axis.
            GraphAreaViewModel grm = header.ReportGraphData[0];
            if (ReportDatabaseType == typeof(FrictionTestReportData))
            {
                foreach (ResultGridAreaViewModel<FrictionTestResult, FrictionLineResult> graphregion in plugin.ResultGridAreas)
                {
                    Region region = graphregion.Session.Regions.FirstOrDefault(c => c.AggregateMode == RegionAggregate.Individual && c.IsSelected);
                    if (region != null)
                    {
                        double forceMax, areaUnderCurve, averageForce;
                        // A nonzero slip low or high limits max, area and average to the X range
                        // between the two slip values; with both at 0 the whole curve is used. The
                        // average is keyed by session, while max and area are keyed by region.
                        if (((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh != 0 || ((FrictionTestSettings)plugin.MySetting).SlipPercentageLow != 0)
                        {
                            forceMax = grm.GetMaxYAxisValue(region.Id, plugin.GraphDefaultXAxis, plugin.GraphDefaultYAxis.First().Channel, ((FrictionTestSettings)plugin.MySetting).SlipPercentageLow, ((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh);
                            areaUnderCurve = grm.GetAreaUnderCurve(region.Id, plugin.GraphDefaultXAxis, plugin.GraphDefaultYAxis.First().Channel, ((FrictionTestSettings)plugin.MySetting).SlipPercentageLow, ((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh);
                            averageForce = grm.GetAverageValue(graphregion.Session.SessionKey, plugin.GraphDefaultXAxis, plugin.GraphDefaultYAxis.First().Channel, ((FrictionTestSettings)plugin.MySetting).SlipPercentageLow, ((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh);
                        }
                        else
                        {
                            forceMax = grm.GetMaxYAxisValue(region.Id, plugin.GraphDefaultXAxis, plugin.GraphDefaultYAxis.First().Channel);
                            areaUnderCurve = grm.GetAreaUnderCurve(region.Id, plugin.GraphDefaultXAxis, plugin.GraphDefaultYAxis.First().Channel);
                            averageForce = grm.GetAverageValue(graphregion.Session.SessionKey, plugin.GraphDefaultXAxis, plugin.GraphDefaultYAxis.First().Channel);
                        }

                        // The session label uses the key as is for online sessions; for other
                        // sessions the key is treated as a file path and reduced to the name
                        // without extension.
                        FrictionSessionData frictionSession = (FrictionSessionData)graphregion.SessionData;
                        FrictionTestReportData report = new FrictionTestReportData(header)
                        {
                            Session = graphregion.Session.Session is OnlineSession ? graphregion.Session.SessionKey : Path.GetFileNameWithoutExtension(graphregion.Session.SessionKey),
                            TyreSize = frictionSession.TyreSize,
                            Pattern = frictionSession.PatternName,
                            RimSize = frictionSession.RimSize,
                            Pressure = frictionSession.InflatedPressure,
                            Purpose = frictionSession.Purpose,
                            Comments = frictionSession.SessionComments,
                            ForceMax = ((DataWithoutUnit)forceMax).ToString(),
                            AreaUnderCurve = ((DataWithoutUnit)areaUnderCurve).ToString(),
                            AverageForce = ((DataWithoutUnit)averageForce).ToString()
                        };

                        yield return report;
                    }
                }
            }
        }

        public override string CalibrationTitle(FrictionTestViewModel plugin, Type calibrationType)
        {
            // The same title is returned for every calibration type.
            return Properties.Resources.WheelSpeed;
        }

        /// <summary>
        /// Only the steady speed calibration has channels: front wheels when the front is driven,
        /// rear wheels when the rear is driven, in the order FL, FR, RL, RR. Null settings are
        /// skipped, but empty channels are not.
        /// </summary>
        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(FrictionTestViewModel plugin, Type calibrationType)
        {
            if (calibrationType == typeof(SteadySpeedCalibration))
            {
                if (((FrictionTestSettings)plugin.MySetting).FWheelDriven)
                {
                    if (((FrictionTestSettings)plugin.MySetting).FLWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)plugin.MySetting).FLWheelChannel.Channel;
                    }

                    if (((FrictionTestSettings)plugin.MySetting).FRWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)plugin.MySetting).FRWheelChannel.Channel;
                    }
                }

                if (((FrictionTestSettings)plugin.MySetting).RWheelDriven)
                {
                    if (((FrictionTestSettings)plugin.MySetting).RLWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)plugin.MySetting).RLWheelChannel.Channel;
                    }

                    if (((FrictionTestSettings)plugin.MySetting).RRWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)plugin.MySetting).RRWheelChannel.Channel;
                    }
                }
            }
        }

        /// <summary>
        /// Writes WheelSlip as the largest per-wheel slip found on the record, in percent. Example:
        /// wheel slips of 3 and 7.5 give 7.5. It is 0 when calibration is required but not done, or
        /// when no wheel slip value is present.
        /// </summary>
        private void AddSlipChannel(ChannelsRecord record, bool calibrated, SessionBase session, FrictionTestViewModel plugin)
        {
            double maxWheelSlip;
            if (!((FrictionTestSettings)plugin.MySetting).OmitCalibration)
            {
                if (calibrated)
                {
                    List<double> slips = new List<double>();
                    // Reads the "_Slip" channels that AddWheelSlipPercentageChannels has just
                    // added for the same wheel list.
                    foreach (var wheel in plugin.CalibratedWheelSpeedChannels)
                    {
                        var slip = record.GetChannelValue(wheel.Name + "_Slip", plugin);
                        if (slip != null)
                        {
                            slips.Add(slip.Value);
                        }
                    }
                    
                    maxWheelSlip = slips.Count != 0 ? slips.Max() : 0;
                }
                else
                {
                    maxWheelSlip = 0;
                }
            }
            else
            {
                List<double> slips = new List<double>();
                foreach (var wheel in plugin.WheelSpeedChannelsForCalibration)
                {
                    var slip = record.GetChannelValue(wheel.Name + "_Slip", plugin);
                    if (slip != null)
                    {
                        slips.Add(slip.Value);
                    }
                }

                maxWheelSlip = slips.Count != 0 ? slips.Max() : 0;
            }

            record.AddOrModifyChannelValue(session, new MelmevoChannel("WheelSlip", maxWheelSlip, "%"), plugin);
        }

        /// <summary>
        /// Redraws the graph's vertical marks on the WheelSlip axis at the low and high slip
        /// limits; with both limits at 0 the marks are only cleared.
        /// </summary>
        private void MarkSlips(FrictionTestViewModel plugin)
        {
            this.ClearXAxisEventMarks(plugin);
            if (((FrictionTestSettings)plugin.MySetting).SlipPercentageLow != 0 || ((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh != 0)
            {
                this.AddXAxisEventMarks(plugin, string.Empty, null, new MelmevoChannel("WheelSlip", 0, "%"), ((FrictionTestSettings)plugin.MySetting).SlipPercentageLow, null, true);
                this.AddXAxisEventMarks(plugin, string.Empty, null, new MelmevoChannel("WheelSlip", 0, "%"), ((FrictionTestSettings)plugin.MySetting).SlipPercentageHigh, null, true);
            }
        }

        /// <summary>
        /// Add slip percentages for the channels.
        /// </summary>
        /// <param name="session">Session.</param>
        /// <param name="plugin">Plugin.</param>
        /// <param name="record">Record.</param>
        /// <param name="wheelSpeeds">Wheelspeeds.</param>
        /// <param name="wheelSpeedUnits">Speed Units.</param>
        /// <param name="channelPostFix">Channel Post Fix.</param>
        private void AddWheelSlipPercentageChannels(SessionBase session, FrictionTestViewModel plugin, ChannelsRecord record, List<MelmevoChannel> wheelSpeeds, SpeedUnit wheelSpeedUnits, string channelPostFix)
        {
            // Every wheel gets a slip channel on every call, either computed or 0, so each "_Slip"
            // channel always has a value on these records.
            foreach (var wheelSpeedChannel in wheelSpeeds)
            {
                // Slip is computed only when the wheel or vehicle speed exceeds the minimum speed
                // and the vehicle speed is above 0.0001, which avoids dividing by near zero.
                if (wheelSpeedChannel.Value > SpeedConstants.MinimumSpeedKilometresPerHour || plugin.CurrentSpeed > SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    if (plugin.CurrentSpeed > 0.0001)
                    {
                        // Slip percent is wheel speed, converted to km/h, minus vehicle speed,
                        // divided by vehicle speed. Example: wheel 55 km/h and vehicle 50 km/h
                        // give (55 - 50) / 50 * 100 = 10%.
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSpeedChannel.Name + channelPostFix, (GpsUnitsConverter.SpeedUserUnitsToKmh(wheelSpeedChannel.Value, wheelSpeedUnits) - plugin.CurrentSpeed) / plugin.CurrentSpeed * 100), plugin);
                        continue;
                    }
                }

                record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSpeedChannel.Name + channelPostFix, 0), plugin);
            }
        }
    }
}
