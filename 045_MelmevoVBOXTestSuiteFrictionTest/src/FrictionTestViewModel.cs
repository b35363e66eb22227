using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using CalibrationManager = Melmevo.VBOXTestSuite.PluginBase.DataCalibration.CalibrationManager;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAE")]
    public partial class FrictionTestViewModel : MultipleRunsTestViewModel<FrictionTestResult, FrictionLineResult>
    {
        #region Consts and Fields

        private const string SlipAnglePercentageChannelPrefix = "_Slip";
        internal const string ThrottleRateChannelPostFix = "_Rate";
        private const string WheelSlipChannelName = "WheelSlip";

        private MelmevoChannel[] calibratedWheelSpeedChannels;
        private MelmevoChannel[] wheelSpeedChannelsForCalibration;
        private Sample oldSample;
        private MelmevoChannel xAccelChannel;
        private bool? hasImu;
        private WindowsmoothFilter accelFilter;

        internal const string ThrottleRateMaxKey = "ThrottleRateMax";
        internal const string ThrottleRateAvgKey = "ThrottleRateAvg";
        internal const string ThrottleRateStdDevKey = "ThrottleRateStdDev";

        #endregion

        #region Constructor

        public FrictionTestViewModel()
        {
        }

        #endregion

        #region IPluginViewModel Members

        public override bool Beta => true;

        #endregion

        #region PluginViewModelBase Members

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                if (calibratedWheelSpeedChannels != null)
                {
                    foreach (MelmevoChannel speedChannel in calibratedWheelSpeedChannels)
                    {
                        yield return new PluginDefinedChannel(speedChannel);
                    }
                }

                foreach (MelmevoChannel slipAnglePrecentageChannel in IndividualWheelSlipAnglePercentageChannels)
                {
                    yield return new PluginDefinedChannel(slipAnglePrecentageChannel);
                }

                // The rate channel is declared whenever a throttle channel is set, even if it is
                // empty. The result columns below also require it to be non-empty.
                if (((FrictionTestSettings)MySetting).ThrottlePositionChannel != null)
                {
                    yield return new PluginDefinedChannel(((FrictionTestSettings)MySetting).ThrottlePositionRateChannel);
                }

                yield return new PluginDefinedChannel(new MelmevoChannel(Sample.ForceChannel.Name, 0, Sample.ForceChannel.Units));
                // WheelSlip is declared when any wheel channel is set, whether or not that wheel
                // is on a driven axle.
                if (((FrictionTestSettings)MySetting).FLWheelChannel != null || ((FrictionTestSettings)MySetting).FRWheelChannel != null || ((FrictionTestSettings)MySetting).RLWheelChannel != null || ((FrictionTestSettings)MySetting).RRWheelChannel != null)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(WheelSlipChannelName, 0, "%"));
                }
            }
        }

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void OnConfigurationChanged()
        {
            // The channel arrays are rebuilt before the base call and before MarkSlips.
            // ChannelsComputedByPlugin and the slip lookups read these arrays.
            wheelSpeedChannelsForCalibration = ChannelsToCalibrate(typeof(SteadySpeedCalibration)).ToArray();
            calibratedWheelSpeedChannels = CalibratedChannels(typeof(SteadySpeedCalibration)).ToArray();
            base.OnConfigurationChanged();
            MarkSlips();
        }

        /// <summary>
        /// Marks are drawn only when at least one slip bound is non-zero. Both bounds at 0 means no
        /// slip window is set.
        /// </summary>
        private void MarkSlips()
        {
            ClearXAxisEventMarks();
            if (((FrictionTestSettings)MySetting).SlipPercentageLow != 0 || ((FrictionTestSettings)MySetting).SlipPercentageHigh != 0)
            {
                this.AddXAxisEventMarks(string.Empty, null, new MelmevoChannel(WheelSlipChannelName, 0, "%"), ((FrictionTestSettings)MySetting).SlipPercentageLow, associatedOtherColouredChannel: true);
                this.AddXAxisEventMarks(string.Empty, null, new MelmevoChannel(WheelSlipChannelName, 0, "%"), ((FrictionTestSettings)MySetting).SlipPercentageHigh, associatedOtherColouredChannel: true);
            }
        }
#endif

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // After deserialization the calibration channels may not be available yet. In that
            // case the arrays keep their previous values.
            if (ChannelsToCalibrate(typeof(SteadySpeedCalibration)) != null)
            {
                wheelSpeedChannelsForCalibration = ChannelsToCalibrate(typeof(SteadySpeedCalibration)).ToArray();
                calibratedWheelSpeedChannels = CalibratedChannels(typeof(SteadySpeedCalibration)).ToArray();
            }
            MarkSlips();
        }
#endif

        public override MelmevoChannel GraphDefaultXAxis => new MelmevoChannel(WheelSlipChannelName, 0, "%");

        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                yield return new DefaultYAxisChannel(new MelmevoChannel(Sample.ForceChannel.Name, 0, Sample.ForceChannel.Units));
            }
        }

        public override string Description => Properties.Resources.Description;

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void OnRestart()
        {
            // Clearing hasImu makes the heading show no IMU state until the next session reports
            // one.
            hasImu = null;
            OnPropertyChanged(nameof(HeadingWithParametersToDisplay), false);
            base.OnRestart();
        }
#endif

        public override Category PluginCategory => Category.BrakeTest;

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                var setting = (FrictionTestSettings)MySetting;
                if (setting.ThrottlePositionChannel != null && !setting.ThrottlePositionChannel.IsEmpty)
                {
                    // The column order 6, 7, 8 places max, average and standard deviation of the
                    // throttle rate after the fixed result columns.
                    yield return new TestConfigBasedColumnInfo(ThrottleRateMaxKey, ParameterUnitType.Regular, new ResultColumnAttribute(6), new ResourceMapper(typeof(Properties.Resources), ThrottleRateMaxKey));
                    yield return new TestConfigBasedColumnInfo(ThrottleRateAvgKey, ParameterUnitType.Regular, new ResultColumnAttribute(7), new ResourceMapper(typeof(Properties.Resources), ThrottleRateAvgKey));
                    yield return new TestConfigBasedColumnInfo(ThrottleRateStdDevKey, ParameterUnitType.Regular, new ResultColumnAttribute(8), new ResourceMapper(typeof(Properties.Resources), ThrottleRateStdDevKey));
                }
            }
        }

        #endregion

        #region ITestSuitePlugin Members

        public override string Title => Properties.Resources.Title;

        #endregion

        #region IDataCalibration members

        public override IEnumerable<Type> CalibrationTypes
        {
            get
            {
                if (!((FrictionTestSettings)MySetting).OmitCalibration)
                {
                    yield return typeof(SteadySpeedCalibration);
                }
            }
        }

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        public override string CalibrationTitle(Type calibrationType)
        {
            return Properties.Resources.WheelSpeed;
        }

        /// <summary>
        /// Only the wheels on a driven axle are calibrated and give slip. With neither axle driven
        /// nothing is returned, and WheelSlip stays 0.
        /// </summary>
        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(Type calibrationType)
        {
            if (calibrationType == typeof(SteadySpeedCalibration))
            {
                if (((FrictionTestSettings)MySetting).FWheelDriven)
                {
                    if (((FrictionTestSettings)MySetting).FLWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)MySetting).FLWheelChannel.Channel;
                    }
                    if (((FrictionTestSettings)MySetting).FRWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)MySetting).FRWheelChannel.Channel;
                    }
                }
                if (((FrictionTestSettings)MySetting).RWheelDriven)
                {
                    if (((FrictionTestSettings)MySetting).RLWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)MySetting).RLWheelChannel.Channel;
                    }
                    if (((FrictionTestSettings)MySetting).RRWheelChannel != null)
                    {
                        yield return ((FrictionTestSettings)MySetting).RRWheelChannel.Channel;
                    }
                }
            }
        }
#endif
        #endregion
        #region Methods

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        /// <summary>
        /// WheelSlip is the largest per-wheel slip among the driven wheels. For example, wheels at
        /// 3.2 % and 5.1 % give 5.1 %. When no per-wheel slip channel is found the value is 0, not
        /// missing.
        /// </summary>
        private void AddSlipChannel(Sample sample, bool calibrated)
        {
            double maxSlip;
            if (!((FrictionTestSettings)MySetting).OmitCalibration)
            {
                if (calibrated)
                {
                    var slips = new List<double>();
                    // Only the calibrated channels are read here, because only they were given
                    // slip channels in SampleReceivedPreProcess.
                    foreach (MelmevoChannel chnl in calibratedWheelSpeedChannels)
                    {
                        MelmevoChannel slipChannel = sample.CanChannels.Channels.Find(c => c.Name == chnl.Name + SlipAnglePercentageChannelPrefix);
                        if (slipChannel != null)
                        {
                            slips.Add(slipChannel.Value);
                        }
                    }
                    if (slips.Count != 0)
                    {
                        maxSlip = slips.Max();
                    }
                    else
                    {
                        maxSlip = 0;
                    }
                }
                else
                {
                    maxSlip = 0;
                }
            }
            else
            {
                var slipPercentageList = new List<double>();
                foreach (MelmevoChannel chnl in wheelSpeedChannelsForCalibration)
                {
                    MelmevoChannel inchannel = sample.CanChannels.Channels.Find(c => c.Name == chnl.Name + SlipAnglePercentageChannelPrefix);
                    if (inchannel != null)
                    {
                        slipPercentageList.Add(inchannel.Value);
                    }
                }
                if (slipPercentageList.Count != 0)
                {
                    maxSlip = slipPercentageList.Max();
                }
                else
                {
                    maxSlip = 0;
                }
            }
            // The channel is updated in place when present, so a sample processed twice does not
            // get a duplicate WheelSlip entry.
            MelmevoChannel wheelSlip = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == WheelSlipChannelName && c.Units == "%");
            if (wheelSlip == null)
            {
                sample.CanChannels.Channels.Add(new MelmevoChannel(WheelSlipChannelName, maxSlip, "%"));
            }
            else
            {
                wheelSlip.Value = maxSlip;
            }
        }

        protected override void SessionInitiated(PluginLevelSessionInfo session)
        {
            base.SessionInitiated(session);
            hasImu = session.HasImuChannels;
            xAccelChannel = session.ImuXAccel;
            OnPropertyChanged("HeadingWithParametersToDisplay", false);
        }

        protected override void SampleReceivedPreProcess(Sample sample)
        {
            base.SampleReceivedPreProcess(sample);
            // Slip channels must be added before AddSlipChannel reads them back by name with the
            // "_Slip" suffix. Reordering these calls leaves WheelSlip at 0.
            if (!((FrictionTestSettings)MySetting).OmitCalibration)
            {
                if (calibratedWheelSpeedChannels != null && calibratedWheelSpeedChannels.Length > 0)
                {
                    // Until the steady speed calibration is done, WheelSlip is still written as 0
                    // so the graph X axis channel exists on every sample.
                    if (CalibrationManager.Instance.IsCalibrated(typeof(SteadySpeedCalibration)))
                    {
                        PopulateValueFromsample(calibratedWheelSpeedChannels, sample);
                        sample.AddWheelSlipPercentageChannels(calibratedWheelSpeedChannels, SpeedUnit.KilometresPerHour, SlipAnglePercentageChannelPrefix);
                        AddSlipChannel(sample, true);
                    }
                    else
                    {
                        AddSlipChannel(sample, false);
                    }
                }
            }
            else
            {
                if (wheelSpeedChannelsForCalibration != null && wheelSpeedChannelsForCalibration.Length > 0)
                {
                    PopulateValueFromsample(wheelSpeedChannelsForCalibration, sample);
                    sample.AddWheelSlipPercentageChannels(wheelSpeedChannelsForCalibration, SpeedUnit.KilometresPerHour, SlipAnglePercentageChannelPrefix);
                    AddSlipChannel(sample, false);
                }
            }
            // The rate needs both the previous and the current sample to carry the throttle
            // channel with matching name and units. Otherwise no rate channel is added for this
            // sample.
            if (((FrictionTestSettings)MySetting).ThrottlePositionChannel != null && oldSample != null)
            {
                MelmevoChannel currentSampleChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == ((FrictionTestSettings)MySetting).ThrottlePositionChannel.ChannelName && c.Units == ((FrictionTestSettings)MySetting).ThrottlePositionChannel.Units);
                MelmevoChannel oldSampleChannel = oldSample.CanChannels.Channels.FirstOrDefault(c => c.Name == ((FrictionTestSettings)MySetting).ThrottlePositionChannel.ChannelName && c.Units == ((FrictionTestSettings)MySetting).ThrottlePositionChannel.Units);
                if (currentSampleChannel != null && oldSampleChannel != null)
                {
                    // With no known log rate, 0 is passed as the rate.
                    sample.AddRateOfChangeChannel(currentSampleChannel, oldSampleChannel, LogRate ?? 0, ThrottleRateChannelPostFix, ParameterUnitType.Regular, "%/s");
                }
            }
            MelmevoChannel accel = null;
            double accelVal = 0;
            // The raw IMU X acceleration is used as it stands; hasImu is only true after
            // SessionInitiated has reported IMU channels for the session.
            if (hasImu == true && xAccelChannel != null)
            {
                accel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == xAccelChannel.Name);
                if (accel != null)
                {
                    accelVal = accel.Value;
                }
            }
            else
            {
                // Without an IMU the force comes from the computed longitudinal acceleration,
                // smoothed over a window of 4 samples to damp noise in the derived value.
                accel = sample.CalculatedChannels.Channels.FirstOrDefault(c => c.Name == "Longitudinal acceleration");
                if (accelFilter == null)
                {
                    accelFilter = new WindowsmoothFilter(4);
                }
                double? accelFilt = null;
                // The filter is fed the same value until it yields one, so the first samples of a
                // session get a smoothed value at once instead of none.
                while (!accelFilt.HasValue)
                {
                    accelFilt = accelFilter.GetNextValue(accel.Value);
                }
                accelVal = accelFilt.Value;
            }
            // The force uses acceleration in g and the configured vehicle mass in kg, so a wrong
            // mass scales every force value and every result derived from it.
            sample.AddForceChannel(accelVal, AccelerationUnit.G_Force, ((FrictionTestSettings)MySetting).VehicleMass, MassUnit.Kilogram);
            // The current sample is kept so the next call can take the throttle rate of change
            // from this one. The first sample of a session therefore has no rate channel.
            oldSample = sample;
        }

        protected override void SampleReceived(Sample sample)
        {
            base.SampleReceived(sample);
        }
#endif

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override IEnumerable<ReportDataBase> GetReportDataSet(Type ReportDatabaseType, ReportHeaderBase header)
        {
            GraphAreaViewModel grm = header.ReportGraphData[0];
            if (ReportDatabaseType == typeof(FrictionTestReportData))
            {
                foreach (var cView in ResultGridAreas)
                {
                    // Only a selected single-run region contributes a report row, which matches
                    // the condition in CanShowReport.
                    Region region = cView.Session.Regions.FirstOrDefault(c => c.AggregateMode == RegionAggregate.Individual && c.IsSelected);
                    if (region != null)
                    {
                        double maxY, areaUnderCurve, averageForce;
                        // A non-zero low or high bound limits peak, area and average to that slip
                        // range on the X axis. Otherwise the whole curve is used.
                        if (((FrictionTestSettings)MySetting).SlipPercentageHigh != 0 || ((FrictionTestSettings)MySetting).SlipPercentageLow != 0)
                        {
                            maxY = grm.GetMaxYAxisValue(region.Id, GraphDefaultXAxis, GraphDefaultYAxis.First().Channel, ((FrictionTestSettings)MySetting).SlipPercentageLow, ((FrictionTestSettings)MySetting).SlipPercentageHigh);
                            areaUnderCurve = grm.GetAreaUnderCurve(region.Id, GraphDefaultXAxis, GraphDefaultYAxis.First().Channel, ((FrictionTestSettings)MySetting).SlipPercentageLow, ((FrictionTestSettings)MySetting).SlipPercentageHigh);
                            // The average is keyed by session rather than by region, unlike the
                            // peak and the area.
                            averageForce = grm.GetAverageValue(cView.Session.SessionKey, GraphDefaultXAxis, GraphDefaultYAxis.First().Channel, ((FrictionTestSettings)MySetting).SlipPercentageLow, ((FrictionTestSettings)MySetting).SlipPercentageHigh);
                        }
                        else
                        {
                            maxY = grm.GetMaxYAxisValue(region.Id, GraphDefaultXAxis, GraphDefaultYAxis.First().Channel);
                            areaUnderCurve = grm.GetAreaUnderCurve(region.Id, GraphDefaultXAxis, GraphDefaultYAxis.First().Channel);
                            averageForce = grm.GetAverageValue(cView.Session.SessionKey, GraphDefaultXAxis, GraphDefaultYAxis.First().Channel);
                        }
                        var data = (FrictionSessionData)cView.SessionData;
                        string sessionName = cView.Session.SessionKey;
                        // File sessions are keyed by path, so only the bare file name is shown in
                        // the report.
                        if (cView.Session.SampleInfo.IsFile)
                        {
                            sessionName = Path.GetFileNameWithoutExtension(sessionName);
                        }
                        var frictionTestReportData = new FrictionTestReportData(header)
                        {
                            Session = sessionName,
                            TyreSize = data.TyreSize,
                            Pattern = data.PatternName,
                            RimSize = data.RimSize,
                            Pressure = data.InflatedPressure,
                            Purpose = data.Purpose,
                            Comments = data.SessionComments,
                            ForceMax = ((DataWithoutUnit)maxY).ToString(),
                            AreaUnderCurve = ((DataWithoutUnit)areaUnderCurve).ToString(),
                            AverageForce = ((DataWithoutUnit)averageForce).ToString()
                        };
                        yield return frictionTestReportData;
                    }
                }
            }
        }

        protected override ReportHeaderBase FetchReportHeader()
        {
            GraphAreaViewModel gam = new GraphAreaViewModel(this)
            {
                ShowAverageGraphOnly = true,
            };
            // The subtitle is a delegate, so it reads the slip bounds when it is shown rather than
            // when the header is built.
            return new FrictionTestReportHeader(() => string.Format(Properties.Resources.ReportSubTitle, ((FrictionTestSettings)MySetting).SlipPercentageLow, ((FrictionTestSettings)MySetting).SlipPercentageHigh))
            {
                RequestNo = ((FrictionTestSettings)MySetting).TestRequestNo,
                Date = ((FrictionTestSettings)MySetting).Date.ToString("dd/MM/yyyy"),
                Track = ((FrictionTestSettings)MySetting).Track,
                Driver = ((FrictionTestSettings)MySetting).Driver,
                Car = ((FrictionTestSettings)MySetting).Vehicle,
                ReportGraphData = new List<GraphAreaViewModel> { gam },
            };
        }
#endif

        public override bool CanShowReport => SessionsList.Count() != 0 && SessionsList.Any(d => d.Regions.Any(c => c.AggregateMode == RegionAggregate.Individual && c.IsSelected));

        // A hook of the earlier view-model generation: FrictionTestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunCompleted(string testSetupID, FrictionTestResult testRun)
        {
            base.TestRunCompleted(testSetupID, testRun);
            // The throttle-rate limits are copied onto each run so that run can be judged against
            // the settings in force when it completed.
            if (((FrictionTestSettings)MySetting).ThrottlePositionChannel != null)
            {
                testRun.ThrottleRateStdDevMax = ((FrictionTestSettings)MySetting).ThrottleRateStdDevHigh;
                testRun.ThrottleRateStdDevMin = ((FrictionTestSettings)MySetting).ThrottleRateStdDevLow;
                testRun.ThrottleRateAvgMax = ((FrictionTestSettings)MySetting).ThrottleRateAverageHigh;
                testRun.ThrottleRateAvgMin = ((FrictionTestSettings)MySetting).ThrottleRateAverageLow;
            }
            MelmevoChannelResult chnlRes =
                testRun.TestConditionResult.EndOfTest.RequiredChannels.FirstOrDefault(
                    c => c.Name == Sample.ForceChannel.Name && c.Units == Sample.ForceChannel.Units);
            Sample sample = null;
            // The sample at the peak force is looked up only when the peak is non-zero, so a run
            // with no force leaves SlipAtForceMax unset.
            if (chnlRes != null)
            {
                testRun.ForceMax = chnlRes.MaximumFromStartOfTest;
                if ((double)testRun.ForceMax != 0)
                {
                    var time = chnlRes.MaximumFromStartOfTestUtcTime;
                    sample = GetSampleAt(new PositionChangedEventArgs(LastInitiatedSessionKey, time), false);
                }
            }
            if (sample != null)
            {
                MelmevoChannel slip = sample.CanChannels.Channels.Find(c => c.Name == WheelSlipChannelName);
                if (slip != null)
                {
                    testRun.SlipAtForceMax = slip.Value;
                }
            }
            chnlRes = testRun.TestConditionResult.EndOfTest.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);
            if (chnlRes != null)
            {
                testRun.SpeedMax = chnlRes.MaximumFromStartOfTest;
            }

            if (((FrictionTestSettings)MySetting).ThrottlePositionChannel != null)
            {
                chnlRes = testRun.TestConditionResult.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == ((FrictionTestSettings)MySetting).ThrottlePositionChannel.ChannelName + ThrottleRateChannelPostFix && c.Units == "%/s");
                if (chnlRes != null)
                {
                    testRun.ThrottleRateMax = chnlRes.MaximumFromStartOfTest;
                    testRun.ThrottleRateAvg = chnlRes.AverageFromStartOfTest;
                    // Session samples are read under the online data lock, waiting up to 10000 ms.
                    // If the lock is not gained, ThrottleRateStdDev is left unset.
                    LockToken lockToken = OnlineDataLocker.GainLock(10000, false);
                    if (lockToken.Locked)
                    {
                        try
                        {
                            // The standard deviation is taken over the samples between the run's
                            // start and end times that carry the rate channel found above.
                            var list = SessionSamples[LastInitiatedSessionKey].GetSamplesInRange((double)testRun.StartTimeIncludingDay, (double)testRun.EndTimeIncludingDay).Select(d => d.CanChannels.Channels.FirstOrDefault(e => e.Name == chnlRes.Name)).Where(e => e != null).Select(e => e.Value).ToList();
                            chnlRes.GetStandardDeviation(list);
                            testRun.ThrottleRateStdDev = chnlRes.StandardDeviationFromStartOfTest;
                        }
                        finally
                        {
                            OnlineDataLocker.ReleaseLock(lockToken);
                        }
                    }
                }
            }
        }
#endif

        #endregion

        #region Public Properties

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), new Point(0.1, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.6, 0.3), DashboardDataMode.DisplayValue);
            }
        }
        #endregion
        internal bool? HasIMU { get => hasImu; set => hasImu = value; }
        /// <summary>
        /// Names follow the wheel speed channel name plus "_Slip" and must match what
        /// AddWheelSlipPercentageChannels creates, or AddSlipChannel finds nothing.
        /// </summary>
        internal IEnumerable<MelmevoChannel> IndividualWheelSlipAnglePercentageChannels
        {
            get
            {
                if (!((FrictionTestSettings)MySetting).OmitCalibration)
                {
                    if (calibratedWheelSpeedChannels != null)
                    {
                        foreach (MelmevoChannel speed in calibratedWheelSpeedChannels)
                        {
                            yield return new MelmevoChannel(speed.Name + SlipAnglePercentageChannelPrefix, 0, "%");
                        }
                    }
                }
                else
                {
                    if (wheelSpeedChannelsForCalibration != null)
                    {
                        foreach (MelmevoChannel speed in wheelSpeedChannelsForCalibration)
                        {
                            yield return new MelmevoChannel(speed.Name + SlipAnglePercentageChannelPrefix, 0, "%");
                        }
                    }
                }
            }
        }

    }
}
