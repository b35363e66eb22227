using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Utilities;
using Melmevo.Core;
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.R117Test.Serialization;
using System.IO;
using System.Threading;

namespace Melmevo.VBOXTestSuite.R117Test
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BXY")]
    public partial class R117TestViewModel : MultipleRunsTestViewModel<R117TestResult, R117LineResult>
    {
        #region Fields

        internal const string LineAtMicrophoneKey = "LineAtMicrophone";
        internal const string SpeedAtStartColumnKey = "Column_SpeedAtStart";
        internal const string SpeedAtMicrophoneColumnKey = "Column_SpeedAtMicrophone";
        internal const string SpeedAtEndColumnKey = "Column_SpeedAtEnd";
        internal const string Microphone1MaximumSoundPressureLevelColumnKey = "Column_Microphone1Maximum";
        internal const string Microphone2MaximumSoundPressureLevelColumnKey = "Column_Microphone2Maximum";
        internal const string PassOrFailColumnKey = "Column_PassOrFail";
        internal const string AirTemperatureColumnKey = "Column_AirTemperature";
        internal const string TestSurfaceTemperatureColumnKey = "Column_TestSurfaceTemperature";
        internal const string WindspeedColumnKey = "Column_Windspeed";
        public const string HeadingChangeChannelName = "HeadingChange";
        /// <summary>
        /// This constant gates the external RDL export at every call site in this class.
        /// </summary>
        private const bool SEND_REPORT_TO_EXTERNAL_RDL = false;

        private double? headingAtStartOfTest;
        private double? headingAtEndOfTest;
        private double resetTestFlag;
        private Sample previousSample;
        private List<R117ReportData> reportDataSet;
        #endregion

        #region Overridden Properties
        public override string Title => Properties.Resources.Plugin_Title;
        public override string Description => Properties.Resources.Plugin_Description;
        public override Category PluginCategory => Category.Tyre;
        public override bool Beta => true;
        protected override bool CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode => false;
        public override MelmevoChannel GraphDefaultXAxis => new MelmevoChannel("Distance", 0);
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // Only configured microphone channels are plotted by default.
                if (MySetting is R117Settings settings)
                {
                    if (settings.MicrophoneChannel1?.IsEmpty == false)
                    {
                        yield return new DefaultYAxisChannel(settings.MicrophoneChannel1.Channel);
                    }

                    if (settings.MicrophoneChannel2?.IsEmpty == false)
                    {
                        yield return new DefaultYAxisChannel(settings.MicrophoneChannel2.Channel);
                    }
                }
            }
        }

        /// <summary>
        /// Online runs keep being checked until the source exits, and offline sessions check all
        /// runs.
        /// </summary>
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.All;
        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode => OfflineTestRunsCheckingMode.All;
        #endregion

        #region Overridden Methods
        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SessionLoaded()
        {
            base.SessionLoaded();
            (MySetting as R117Settings)?.RefreshAvailableChannels();
        }
#endif

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SessionInitiated(PluginLevelSessionInfo pluginLevelSessionInfo)
        {
            base.SessionInitiated(pluginLevelSessionInfo);
            // A new session forgets the previous run heading, so the first run's flag is 0 again.
            headingAtStartOfTest = null;
            headingAtEndOfTest = null;
        }
#endif

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void OnSessionRemoved(
            string sessionName,
            bool removedToAddBackImmediately = false,
            bool resetMode = false)
        {
            base.OnSessionRemoved(sessionName, removedToAddBackImmediately, resetMode);

            (MySetting as R117Settings)?.RefreshAvailableChannels();
        }
#endif

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                yield return new PluginDefinedChannel(
                    new MelmevoChannel(HeadingChangeChannelName, 0, "degrees"));
            }
        }

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void OnConfigurationChanged()
        {
            base.OnConfigurationChanged();

            headingAtStartOfTest = null;
            headingAtEndOfTest = null;
            // The gate conditions and previous sample are cleared as well, so a new configuration
            // starts heading tracking from scratch.
            startOnGateTestCondition = null;
            secondStartOnGateTestCondition = null;
            previousSample = null;
        }
#endif

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.1, 0.3), Melmevo.WPF.Controls.DashboardDataMode.Analogue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), new Point(0.6, 0.3), Melmevo.WPF.Controls.DashboardDataMode.Digital);
            }
        }

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                yield return new TestConfigBasedColumnInfo(
                    SpeedAtStartColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(2),
                    new ResourceMapper(typeof(Properties.Resources), SpeedAtStartColumnKey));

                yield return new TestConfigBasedColumnInfo(
                    SpeedAtMicrophoneColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(3),
                    new ResourceMapper(typeof(Properties.Resources), SpeedAtMicrophoneColumnKey));

                yield return new TestConfigBasedColumnInfo(
                    SpeedAtEndColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(4),
                    new ResourceMapper(typeof(Properties.Resources), SpeedAtEndColumnKey));

                yield return new TestConfigBasedColumnInfo(
                    PassOrFailColumnKey,
                    ParameterUnitType.None,
                    new ResultColumnAttribute(5),
                    new ResourceMapper(typeof(Properties.Resources), PassOrFailColumnKey));

                // Optional columns appear only when their channel is configured. Their fixed
                // column positions leave gaps when a channel is absent.
                if (MySetting is R117Settings settings)
                {
                    if (settings.MicrophoneChannel1?.IsEmpty == false)
                    {
                        yield return new TestConfigBasedColumnInfo(
                            Microphone1MaximumSoundPressureLevelColumnKey,
                            ParameterUnitType.Pressure,
                            new ResultColumnAttribute(6),
                            new ResourceMapper(typeof(Properties.Resources), Microphone1MaximumSoundPressureLevelColumnKey));
                    }

                    if (settings.MicrophoneChannel2?.IsEmpty == false)
                    {
                        yield return new TestConfigBasedColumnInfo(
                            Microphone2MaximumSoundPressureLevelColumnKey,
                            ParameterUnitType.Pressure,
                            new ResultColumnAttribute(7),
                            new ResourceMapper(typeof(Properties.Resources), Microphone2MaximumSoundPressureLevelColumnKey));
                    }

                    if (settings.AirTemperature?.IsEmpty == false)
                    {
                        yield return new TestConfigBasedColumnInfo(
                            AirTemperatureColumnKey,
                            ParameterUnitType.Temperature,
                            new ResultColumnAttribute(8),
                            new ResourceMapper(typeof(Properties.Resources), AirTemperatureColumnKey));
                    }

                    if (settings.TestSurfaceTemperature?.IsEmpty == false)
                    {
                        yield return new TestConfigBasedColumnInfo(
                            TestSurfaceTemperatureColumnKey,
                            ParameterUnitType.Temperature,
                            new ResultColumnAttribute(9),
                            new ResourceMapper(typeof(Properties.Resources), TestSurfaceTemperatureColumnKey));
                    }

                    if (settings.WindSpeed?.IsEmpty == false)
                    {
                        yield return new TestConfigBasedColumnInfo(settings.WindSpeed, new ResultColumnAttribute(10), eAggregateMode.Average);
                    }
                }
            }
        }
        
        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SampleReceivedPreProcess(Sample sample)
        {
            base.SampleReceivedPreProcess(sample);
            // With no heading stored for either end, the change counts as 180 degrees, so the flag
            // is 0 until two runs have given headings. Once both exist, runs within 30 degrees of
            // each other set the flag to 1, and opposite-direction runs leave it at 0.
            var headingchange = headingAtEndOfTest == null || headingAtStartOfTest == null ? 180d : AngleDegrees.DifferenceBetween(headingAtEndOfTest.Value, headingAtStartOfTest.Value, true);
            // This channel carries the 0/1 flag, not the angle, even though it is registered in
            // degrees.
            resetTestFlag = headingchange < 30 ? 1 : 0;
            sample.SetCanChannel(HeadingChangeChannelName, resetTestFlag, "degrees");
            previousSample = sample;
        }
#endif

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunInitiated(string guid, R117TestResult testResult, LineResult? lineResult)
        {
            base.TestRunInitiated(guid, testResult, lineResult);
            // The heading comes from the sample seen just before the run started, so
            // SampleReceivedPreProcess must have run at least once before a run is initiated.
            headingAtStartOfTest = (double?)previousSample.GetGpsHeading();
            testResult.RunDirection = headingAtStartOfTest.ToCompassPoint();
        }
#endif

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunCompleted(string guid, R117TestResult testResult)
        {
            base.TestRunCompleted(guid, testResult);
            // The last run's start heading becomes the comparison heading for the next run, and
            // the start is cleared. A reset is handled the same way, so an aborted run still
            // counts as the last direction driven.
            headingAtEndOfTest = headingAtStartOfTest;
            headingAtStartOfTest = null;
        }
#endif

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunWasReset(R117TestResult testResult)
        {
            base.TestRunWasReset(testResult);
            headingAtEndOfTest = headingAtStartOfTest;
            headingAtStartOfTest = null;
        }
#endif
        #endregion
        #region Report

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override ReportHeaderBase FetchReportHeader()
        {
            return new R117ReportHeader(
                GetSessionDataList<R117SessionData>(),
                () => Properties.Resources.Report_Title,
                MySetting as R117Settings);
        }
#endif

        // A hook of the earlier view-model generation: R117TestService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override IEnumerable<ReportDataBase> GetReportDataSet(Type reportDataBaseType, ReportHeaderBase header)
        {
            // A null return means this plugin produces no rows for the requested report type, or
            // that no results are available.
            if (reportDataBaseType != typeof(R117ReportData)
                || SelectedGridArea == null
                || !SelectedGridArea.Results.Any()
                || !(MySetting is R117Settings settings)
                || !(SelectedGridArea.SessionData is R117SessionData sessionData))
            {
                return null;
            }

            // Aggregate rows are excluded so that only real runs enter the regression.
            var selectedResults = SelectedGridArea?.Results.Where(x => !x.IsAggregateRow && x.IsSelected).ToList();
            if (!selectedResults.Any())
            {
                return null;
            }

            // TyreClass is stored as text in the session data. Enum.Parse throws if the stored
            // name is not a TyreClass member.
            TyreClass tyreClass = (TyreClass)Enum.Parse(typeof(TyreClass), sessionData.TyreClass);

            double referenceSpeed = ReferenceTestSpeed(tyreClass);
            double referenceTemperature = settings.ReferenceAirTemperature;

            // Each run adds one entry per microphone that has a positive maximum. Runs are
            // therefore weighted by how many microphones recorded, and a run with no positive
            // reading is left out of the fit.
            List<(int Run, int MicrophoneNumber, double VehicleSpeed, double NoiseLevel, double? SurfaceTemperature)> items =
                            selectedResults
                                .Where(x => x.Microphone1MaximumSoundPressureLevel.HasValue && x.Microphone1MaximumSoundPressureLevel.Value > 0)
                                .Select(x => (x.Run, 1, Math.Round(x.SpeedAtMicrophone ?? 0, 1), Math.Round((double)(x.Microphone1MaximumSoundPressureLevel ?? 0), 1), x.TestSurfaceTemperature))
                                .ToList();
            items.AddRange(
                                selectedResults
                                .Where(x => x.Microphone2MaximumSoundPressureLevel.HasValue && x.Microphone2MaximumSoundPressureLevel.Value > 0)
                                .Select(x => (x.Run, 2, Math.Round(x.SpeedAtMicrophone ?? 0, 1), Math.Round((double)(x.Microphone2MaximumSoundPressureLevel ?? 0), 1), x.TestSurfaceTemperature))
                                .ToList());
            if (!items.Any())
            {
                return null;
            }

            // These lines fit L = lr + a * log10(v / vref) by least squares over every microphone
            // reading. Vbar is the mean of log10(v / vref), and a is the slope, the covariance
            // over the variance. The fit needs at least two distinct speeds; with one speed the
            // denominator is zero.
            double lbar = Math.Round(items.Average(x => x.NoiseLevel), 1);
            double vbar = items.Average(x => Math.Log10(x.VehicleSpeed / referenceSpeed));
            double a = items.Sum(x => (Math.Log10(x.VehicleSpeed / referenceSpeed) - vbar) * (x.NoiseLevel - lbar)) / items.Sum(x => Math.Pow(Math.Log10(x.VehicleSpeed / referenceSpeed) - vbar, 2));
            // Lr is the fitted level where log10(v / vref) = 0, that is, at the reference speed.
            // For example, with lbar 72.0, a 30 and vbar 0.01, lr is 72.0 - 0.3 = 71.7.
            double lr = lbar - a * vbar;

            // The report rows are created reflectively from the requested type, one per selected
            // result. The header and the result are passed as constructor arguments.
            reportDataSet = new List<R117ReportData>(selectedResults.Select(x => (R117ReportData)Activator.CreateInstance(reportDataBaseType, header, x, null)));

            // Runs without a surface temperature count as 0 here.
            double mintemp = reportDataSet.Min(x => x.TestSurfaceTemperature ?? 0);
            double maxtemp = reportDataSet.Max(x => x.TestSurfaceTemperature ?? 0);
            double correctionCoefficient = 0;
            double temperatureCorrectedValue = 0;

            // When surface temperatures across the selected runs spread more than 5 degrees, each
            // reading is corrected on its own and the speed fit is repeated on them. Otherwise one correction
            // from the mean temperature is applied to lr. A run with no surface temperature counts
            // as 0 in this spread test.
            if (maxtemp - mintemp > 5)
            {
                for (int index = 0; index < items.Count; index++)
                {
                    var item = items[index];
                    // A reading without a surface temperature gets a delta of zero.
                    double referenceDelta = referenceTemperature - (item.SurfaceTemperature ?? referenceTemperature);
                    item.NoiseLevel += tyreClass.TemperatureCorrectionCoefficient(referenceDelta) * referenceDelta;
                    // The tuple is a value type, so the modified copy has to be written back into
                    // the list.
                    items[index] = item;
                }
                // In this branch the correction coefficient stays 0 in the report, because each
                // reading used its own coefficient.
                double correctedLbar = items.Average(x => x.NoiseLevel);
                double correctedA = items.Sum(x => (Math.Log10(x.VehicleSpeed / referenceSpeed) - vbar) * (x.NoiseLevel - correctedLbar)) / items.Sum(x => Math.Pow(Math.Log10(x.VehicleSpeed / referenceSpeed) - vbar, 2));
                temperatureCorrectedValue = correctedLbar - correctedA * vbar;
            }
            else
            {
                // Readings without a surface temperature take the reference temperature, so they
                // add a zero delta to the mean.
                double datadelta = referenceTemperature - items.Average(x => x.SurfaceTemperature ?? referenceTemperature);
                correctionCoefficient = tyreClass.TemperatureCorrectionCoefficient(datadelta);
                temperatureCorrectedValue = correctionCoefficient * datadelta + lr;
            }

            // For example, a corrected value of 72.6 gives floor(71.6) = 71. One dB is subtracted
            // first, then the decimal part is dropped.
            double finalValue = Math.Floor(temperatureCorrectedValue - 1); // According to specifications, we strip off the decimal part

            reportDataSet.ForEach(x =>
            {
                x.Lbar = lbar;
                x.Vbar = Math.Round(vbar, 6);
                x.a = Math.Round(a, 6);
                x.Lr = Math.Round(lr, 1);
                // Run is compared as text because report rows hold it as a string while the tuples
                // hold an int.
                x.Microphone1Corrected = Math.Round(items.Find(i => i.Run.ToString() == x.Run && i.MicrophoneNumber == 1).NoiseLevel, 1);
                x.Microphone2Corrected = Math.Round(items.Find(i => i.Run.ToString() == x.Run && i.MicrophoneNumber == 2).NoiseLevel, 1);
                x.CorrectedValue = Math.Round(temperatureCorrectedValue, 1);
                x.CorrectionCoefficient = correctionCoefficient;
                x.FinalValue = finalValue;
            });

            SendToExternalReport(reportDataSet, performAction: SEND_REPORT_TO_EXTERNAL_RDL);
            return reportDataSet;
        }
#endif

        private void SendToExternalReport(IEnumerable<ReportDataBase> reportData, bool performAction, string sourceFilename = "", string destinationFilename = "", bool append = false)
        {
            if (!performAction)
            {
                return;
            }

            if (string.IsNullOrEmpty(sourceFilename))
            {
                sourceFilename = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "R117-master.rdl");
            }

            if (string.IsNullOrEmpty(destinationFilename))
            {
                destinationFilename = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "R117-Report.rdl");
            }

            // The RDL is written on a thread-pool thread, so any failure there does not reach the
            // report caller. Successive calls may also overlap on the same file.
            ThreadPool.QueueUserWorkItem(x =>
            {
                // The template is copied only when the destination does not yet exist, so an
                // existing report file is reused.
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(sourceFilename, destinationFilename);
                }

                // Unless append is set, earlier data sources in the file are replaced.
                ReportDataSerializer.Instance.ResetDataSources = !append;
                ReportDataSerializer.Instance.WriteToRdl(reportData, destinationFilename);
            });
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// C3 tyres are tested 10 km/h lower than other classes. The range is 60-80 for C3 and
        /// 70-90 for the others, and the reference speed sits at the midpoint.
        /// </summary>
        public static double MinimumTestSpeed(TyreClass tyreClass)
        {
            return tyreClass == TyreClass.C3 ? 60 : 70;
        }

        public static double MaximumTestSpeed(TyreClass tyreClass)
        {
            return tyreClass == TyreClass.C3 ? 80 : 90;
        }
        
        public static double ReferenceTestSpeed(TyreClass tyreClass)
        {
            return tyreClass == TyreClass.C3 ? 70 : 80;
        }
        #endregion
    }
}
