using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The service of a multiple-runs test plug-in. The hooks of PluginServiceBase come here
    /// typed by the plug-in's view model, run and line result classes (a plug-in overrides the
    /// typed forms). The satellite-positioning records of a session are buffered and passed to the
    /// session's result grid area, whose test setups find the runs between their start and end
    /// conditions; the test setups are, unless the plug-in gives its own, made from the
    /// plug-in's test condition classes (TestConditionBase with the plug-in's settings).
    /// </summary>
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType> : PluginServiceBase, ITestService
        where PluginType : MultipleRunsTestViewModel<TestResultType, LineResultType>
        where TestResultType : TestRunResultBase
        where LineResultType : TestRunLineResultBase
    {
        /// <summary>Records of a session waiting to be processed: five are kept before the one processed.</summary>
        private readonly Dictionary<SessionBase, List<GNSSGroupChannelsRecord>> bufferedRecords = new Dictionary<SessionBase, List<GNSSGroupChannelsRecord>>();

        private const int RecordsKeptBeforeProcessed = 5;

        protected internal override void ExportToKml(PluginViewModelBase plugin, string filename, PluginLevelSessionInfo session, List<GateSettings> gates, bool includeBrakeTrigger = false)
        {
            ExportToKml((PluginType)plugin, filename, session, gates, includeBrakeTrigger);
        }

        protected virtual void ExportToKml(PluginType plugin, string filename, PluginLevelSessionInfo session, List<GateSettings> gates, bool includeBrakeTrigger = false)
        {
            base.ExportToKml(plugin, filename, session, gates, includeBrakeTrigger);
        }

        protected override IEnumerable<ChannelsRecord> OnRecordsReceivedForSecondIteration(PluginViewModelBase plugin, SessionBase session, IEnumerable<ChannelsRecord> recordsProcessed)
        {
            return OnRecordsReceivedForSecondIteration((PluginType)plugin, session, recordsProcessed);
        }

        protected virtual IEnumerable<ChannelsRecord> OnRecordsReceivedForSecondIteration(PluginType plugin, SessionBase session, IEnumerable<ChannelsRecord> recordsProcessed)
        {
            return base.OnRecordsReceivedForSecondIteration(plugin, session, recordsProcessed);
        }

        protected internal override SessionChannelInfo? GetMainDependantChannelOfPluginDefinedChannel(SessionBase session, PluginViewModelBase plugin, PluginDefinedChannel pluginChannel)
        {
            return GetMainDependantChannelOfPluginDefinedChannel(session, (PluginType)plugin, pluginChannel);
        }

        protected virtual SessionChannelInfo? GetMainDependantChannelOfPluginDefinedChannel(SessionBase session, PluginType plugin, PluginDefinedChannel pluginChannel)
        {
            return base.GetMainDependantChannelOfPluginDefinedChannel(session, plugin, pluginChannel);
        }

        protected internal override IEnumerable<SessionChannelInfo>? GetDependantChannelsForPluginDefinedGauge(SessionBase session, PluginViewModelBase plugin, string pluginDefinedGaugeKey)
        {
            return GetDependantChannelsForPluginDefinedGauge(session, (PluginType)plugin, pluginDefinedGaugeKey);
        }

        protected virtual IEnumerable<SessionChannelInfo>? GetDependantChannelsForPluginDefinedGauge(SessionBase session, PluginType plugin, string pluginDefinedGaugeKey)
        {
            return base.GetDependantChannelsForPluginDefinedGauge(session, plugin, pluginDefinedGaugeKey);
        }

        protected override IEnumerable<SessionChannelInfo>? GetDependantChannelsForPluginDefinedChannel(SessionBase session, PluginViewModelBase plugin, PluginDefinedChannel pluginChannel)
        {
            return GetDependantChannelsForPluginDefinedChannel(session, (PluginType)plugin, pluginChannel);
        }

        protected virtual IEnumerable<SessionChannelInfo>? GetDependantChannelsForPluginDefinedChannel(SessionBase session, PluginType plugin, PluginDefinedChannel pluginChannel)
        {
            return base.GetDependantChannelsForPluginDefinedChannel(session, plugin, pluginChannel);
        }

        protected override void OnPluginInitialise(PluginViewModelBase plugin)
        {
            OnPluginInitialise((PluginType)plugin);
        }

        protected virtual void OnPluginInitialise(PluginType plugin)
        {
            base.OnPluginInitialise(plugin);
        }

        protected internal override void OnlineOfflineModeChanged(PluginViewModelBase plugin, bool isonline)
        {
            OnlineOfflineModeChanged((PluginType)plugin, isonline);
        }

        protected virtual void OnlineOfflineModeChanged(PluginType plugin, bool isonline)
        {
            base.OnlineOfflineModeChanged(plugin, isonline);
        }

        protected override void OnDeserialized(PluginViewModelBase plugin, System.Runtime.Serialization.StreamingContext context)
        {
            OnDeserialized((PluginType)plugin, context);
        }

        protected virtual void OnDeserialized(PluginType plugin, System.Runtime.Serialization.StreamingContext context)
        {
            base.OnDeserialized(plugin, context);
        }

        protected override void OnConfigurationChanged(PluginViewModelBase plugin)
        {
            OnConfigurationChanged((PluginType)plugin);
        }

        protected virtual void OnConfigurationChanged(PluginType plugin)
        {
            base.OnConfigurationChanged(plugin);
        }

        protected internal override void OnRestart(PluginViewModelBase plugin)
        {
            OnRestart((PluginType)plugin);
        }

        protected virtual void OnRestart(PluginType plugin)
        {
            base.OnRestart(plugin);
        }

        protected override void OnRecordReceivedPreProcess(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record)
        {
            OnRecordReceivedPreProcess((PluginType)plugin, session, record);
        }

        protected virtual void OnRecordReceivedPreProcess(PluginType plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
        }

        protected override void OnRecordReceived(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record, bool passToTest)
        {
            OnRecordReceived((PluginType)plugin, session, record, passToTest);
        }

        protected virtual void OnRecordReceived(PluginType plugin, SessionBase session, ChannelsRecord record, bool passToTest)
        {
            base.OnRecordReceived(plugin, session, record, passToTest);
            if (passToTest && record is GNSSGroupChannelsRecord gnssRecord)
            {
                ProcessTestRecord(plugin, session, gnssRecord, false);
            }
            OnRecordReceivedAfterTestProcess(plugin, session, record);
        }

        protected override void OnSessionBeforeRemove(PluginViewModelBase plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            OnSessionBeforeRemove((PluginType)plugin, session, removedForRescanning, resetMode);
        }

        protected virtual void OnSessionBeforeRemove(PluginType plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionBeforeRemove(plugin, session, removedForRescanning, resetMode);
        }

        protected override void OnCalibrationInitiatedOnSession(PluginViewModelBase plugin, SessionBase session)
        {
            OnCalibrationInitiatedOnSession((PluginType)plugin, session);
        }

        protected virtual void OnCalibrationInitiatedOnSession(PluginType plugin, SessionBase session)
        {
            base.OnCalibrationInitiatedOnSession(plugin, session);
        }


        protected override void OnSessionScanAborted(PluginViewModelBase plugin, SessionBase session)
        {
            OnSessionScanAborted((PluginType)plugin, session);
        }

        protected virtual void OnSessionScanAborted(PluginType plugin, SessionBase session)
        {
            base.OnSessionScanAborted(plugin, session);
        }

        protected override void OnSessionSelectionChange(PluginViewModelBase plugin, PluginLevelSessionInfo? session)
        {
            OnSessionSelectionChange((PluginType)plugin, session);
        }

        protected virtual void OnSessionSelectionChange(PluginType plugin, PluginLevelSessionInfo? session)
        {
            base.OnSessionSelectionChange(plugin, session);
        }

        protected override void OnSessionScanFinished(PluginViewModelBase plugin, SessionBase session)
        {
            OnSessionScanFinished((PluginType)plugin, session);
        }

        protected virtual void OnSessionScanFinished(PluginType plugin, SessionBase session)
        {
            FlushTestRecords(plugin, session);
            base.OnSessionScanFinished(plugin, session);
        }

        protected override void OnSessionScanInitiated(PluginViewModelBase plugin, SessionBase session)
        {
            OnSessionScanInitiated((PluginType)plugin, session);
        }

        /// <summary>The session's scan starts: plug-ins of this generation override the form that takes the plug-in's information on the session.</summary>
        protected virtual void OnSessionScanInitiated(PluginType plugin, SessionBase session)
        {
            var sessionInfo = plugin.SessionsList.FirstOrDefault(c => c.Session == session);
            if (sessionInfo != null)
            {
                OnSessionScanInitiated(plugin, sessionInfo);
            }
            else
            {
                base.OnSessionScanInitiated(plugin, session);
            }
        }

        protected virtual void OnSessionScanInitiated(PluginType plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo.Session);
        }

        protected override void OnAllSessionScansFinished(PluginViewModelBase plugin, bool channelSmoothingReload)
        {
            OnAllSessionScansFinished((PluginType)plugin, channelSmoothingReload);
        }

        protected virtual void OnAllSessionScansFinished(PluginType plugin, bool channelSmoothingReload)
        {
            base.OnAllSessionScansFinished(plugin, channelSmoothingReload);
        }

        protected override void OnGraphSelected(PluginViewModelBase plugin)
        {
            OnGraphSelected((PluginType)plugin);
        }

        protected virtual void OnGraphSelected(PluginType plugin)
        {
            base.OnGraphSelected(plugin);
        }

        protected override void PluginLoaded(PluginViewModelBase plugin)
        {
            PluginLoaded((PluginType)plugin);
        }

        protected virtual void PluginLoaded(PluginType plugin)
        {
            base.PluginLoaded(plugin);
        }

        protected override void OnPluginClosing(PluginViewModelBase plugin)
        {
            OnPluginClosing((PluginType)plugin);
        }

        protected virtual void OnPluginClosing(PluginType plugin)
        {
            base.OnPluginClosing(plugin);
        }

        protected override void OnSessionDataChanged(PluginViewModelBase plugin, bool goingtoRescanData)
        {
            OnSessionDataChanged((PluginType)plugin, goingtoRescanData);
        }

        protected virtual void OnSessionDataChanged(PluginType plugin, bool goingtoRescanData)
        {
            base.OnSessionDataChanged(plugin, goingtoRescanData);
        }

        protected override void OnOnlineConnection(OnlineEmptySession info, PluginViewModelBase plugin)
        {
            OnOnlineConnection(info, (PluginType)plugin);
        }

        protected virtual void OnOnlineConnection(OnlineEmptySession info, PluginType plugin)
        {
            base.OnOnlineConnection(info, plugin);
        }

        protected override void OnlineEmptySessionDataChanged(PluginViewModelBase plugin, OnlineEmptySession session)
        {
            OnlineEmptySessionDataChanged((PluginType)plugin, session);
        }

        protected virtual void OnlineEmptySessionDataChanged(PluginType plugin, OnlineEmptySession session)
        {
            base.OnlineEmptySessionDataChanged(plugin, session);
        }

        protected internal override void Activated(PluginViewModelBase plugin)
        {
            Activated((PluginType)plugin);
        }

        protected virtual void Activated(PluginType plugin)
        {
            base.Activated(plugin);
        }

        protected internal override void DeActivated(PluginViewModelBase plugin)
        {
            DeActivated((PluginType)plugin);
        }

        protected virtual void DeActivated(PluginType plugin)
        {
            base.DeActivated(plugin);
        }

        protected internal override object? GetCustomGaugeValue(PluginViewModelBase plugin, string key, ChannelsRecord? record, SessionBase? session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            return GetCustomGaugeValue((PluginType)plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        protected virtual object? GetCustomGaugeValue(PluginType plugin, string key, ChannelsRecord? record, SessionBase? session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        protected internal override ReportHeaderBase? FetchReportHeader(PluginViewModelBase plugin)
        {
            return FetchReportHeader((PluginType)plugin);
        }

        protected virtual ReportHeaderBase? FetchReportHeader(PluginType plugin)
        {
            return base.FetchReportHeader(plugin);
        }

        protected internal override Size? GetReportAutoExportPdfSizeInInches(PluginViewModelBase plugin)
        {
            return GetReportAutoExportPdfSizeInInches((PluginType)plugin);
        }

        protected virtual Size? GetReportAutoExportPdfSizeInInches(PluginType plugin)
        {
            return base.GetReportAutoExportPdfSizeInInches(plugin);
        }

        protected internal override string? ReportValidationErrorMessage(PluginViewModelBase plugin)
        {
            return ReportValidationErrorMessage((PluginType)plugin);
        }

        protected virtual string? ReportValidationErrorMessage(PluginType plugin)
        {
            return base.ReportValidationErrorMessage(plugin);
        }

        protected internal override string? ReportValidationWarningMessage(PluginViewModelBase plugin)
        {
            return ReportValidationWarningMessage((PluginType)plugin);
        }

        protected virtual string? ReportValidationWarningMessage(PluginType plugin)
        {
            return base.ReportValidationWarningMessage(plugin);
        }

        protected internal override IEnumerable<ReportDataBase> GetReportDataSet(PluginViewModelBase plugin, Type ReportDatabaseType, ReportHeaderBase? header)
        {
            return GetReportDataSet((PluginType)plugin, ReportDatabaseType, header);
        }

        protected virtual IEnumerable<ReportDataBase> GetReportDataSet(PluginType plugin, Type ReportDatabaseType, ReportHeaderBase? header)
        {
            return base.GetReportDataSet(plugin, ReportDatabaseType, header);
        }

        protected internal override string? CsvExportContent(PluginViewModelBase plugin)
        {
            return CsvExportContent((PluginType)plugin);
        }

        protected virtual string? CsvExportContent(PluginType plugin)
        {
            return base.CsvExportContent(plugin);
        }

        protected internal override string? TxtExportContent(PluginViewModelBase plugin)
        {
            return TxtExportContent((PluginType)plugin);
        }

        protected virtual string? TxtExportContent(PluginType plugin)
        {
            return base.TxtExportContent(plugin);
        }

        public override string? CalibrationTitle(PluginViewModelBase plugin, Type? calibrationType)
        {
            return CalibrationTitle((PluginType)plugin, calibrationType);
        }

        public virtual string? CalibrationTitle(PluginType plugin, Type? calibrationType)
        {
            return base.CalibrationTitle(plugin, calibrationType);
        }

        public override bool SkipCalibration(PluginViewModelBase plugin, Type? calibrationType)
        {
            return SkipCalibration((PluginType)plugin, calibrationType);
        }

        public virtual bool SkipCalibration(PluginType plugin, Type? calibrationType)
        {
            return base.SkipCalibration(plugin, calibrationType);
        }

        public override string FileNotCalibratedMessage(PluginViewModelBase plugin, Type CalibrationType)
        {
            return FileNotCalibratedMessage((PluginType)plugin, CalibrationType);
        }

        public virtual string FileNotCalibratedMessage(PluginType plugin, Type CalibrationType)
        {
            return base.FileNotCalibratedMessage(plugin, CalibrationType);
        }

        public override IEnumerable<MelmevoChannel>? ChannelsToCalibrate(PluginViewModelBase plugin, Type calibrationType)
        {
            return ChannelsToCalibrate((PluginType)plugin, calibrationType);
        }

        public virtual IEnumerable<MelmevoChannel>? ChannelsToCalibrate(PluginType plugin, Type calibrationType)
        {
            return base.ChannelsToCalibrate(plugin, calibrationType);
        }

        public override int CalibrationOrder(PluginViewModelBase plugin, Type? calibrationType)
        {
            return CalibrationOrder((PluginType)plugin, calibrationType);
        }

        public virtual int CalibrationOrder(PluginType plugin, Type? calibrationType)
        {
            return base.CalibrationOrder(plugin, calibrationType);
        }

        protected internal override void CalibrationSettingChangeDefault(PluginViewModelBase plugin, Type calibrationType)
        {
            CalibrationSettingChangeDefault((PluginType)plugin, calibrationType);
        }

        protected virtual void CalibrationSettingChangeDefault(PluginType plugin, Type calibrationType)
        {
            base.CalibrationSettingChangeDefault(plugin, calibrationType);
        }

        protected internal override void ClearXAxisEventMarks(PluginViewModelBase plugin)
        {
            ClearXAxisEventMarks((PluginType)plugin);
        }

        protected virtual void ClearXAxisEventMarks(PluginType plugin)
        {
            base.ClearXAxisEventMarks(plugin);
        }

        /// <summary>The grid area of a session, made when its first record arrives.</summary>
        protected ResultGridAreaViewModel<TestResultType, LineResultType> GetGridArea(PluginType plugin, SessionBase session)
        {
            var grid = plugin.ResultGridAreas.FirstOrDefault(c => c.Session?.Session == session);
            if (grid == null)
            {
                var sessionInfo = plugin.SessionsList.FirstOrDefault(c => c.Session == session);
                if (sessionInfo == null)
                {
                    return null;
                }
                grid = plugin.AddGridArea(sessionInfo);
            }
            return grid;
        }

        /// <summary>
        /// Buffers the record and passes the buffer to the session's grid area, which processes
        /// the record five places before the newest (so that up to five earlier and the five later
        /// records are at hand); the records before those five earlier ones are dropped.
        /// </summary>
        private void ProcessTestRecord(PluginType plugin, SessionBase session, GNSSGroupChannelsRecord record, bool lastSampleInSession)
        {
            var grid = GetGridArea(plugin, session);
            if (grid == null)
            {
                return;
            }
            if (!bufferedRecords.TryGetValue(session, out var buffer))
            {
                buffer = new List<GNSSGroupChannelsRecord>();
                bufferedRecords[session] = buffer;
            }
            buffer.Add(record);
            int index = buffer.Count - 1 - RecordsKeptBeforeProcessed;
            if (index < 0)
            {
                return;
            }
            grid.Process(buffer, session, out var processed, out _, index, lastSampleInSession);
            plugin.lastSampleProcessed = processed;
            if (buffer.Count > RecordsKeptBeforeProcessed * 2)
            {
                buffer.RemoveAt(0);
            }
        }

        /// <summary>At the end of a session, the buffered records not yet processed (the last five, or all of a shorter session) are processed in turn; the last is the end of the session.</summary>
        private void FlushTestRecords(PluginType plugin, SessionBase session)
        {
            if (!bufferedRecords.TryGetValue(session, out var buffer))
            {
                return;
            }
            bufferedRecords.Remove(session);
            var grid = GetGridArea(plugin, session);
            if (grid == null || buffer.Count == 0)
            {
                return;
            }
            for (int index = Math.Max(0, buffer.Count - RecordsKeptBeforeProcessed); index < buffer.Count; index++)
            {
                grid.Process(buffer, session, out var processed, out _, index, index == buffer.Count - 1);
                plugin.lastSampleProcessed = processed;
            }
        }

        protected override void OnSessionRemoved(PluginViewModelBase plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            bufferedRecords.Remove(session);
            OnSessionRemoved((PluginType)plugin, session, removedForRescanning, resetMode);
        }

        protected virtual void OnSessionRemoved(PluginType plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
        }

        /// <summary>Called for each record after the test has processed it.</summary>
        protected virtual void OnRecordReceivedAfterTestProcess(PluginType plugin, SessionBase session, ChannelsRecord record)
        {
        }

        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, PluginViewModelBase plugin)
        {
            return GetRequiredChannelsForData(session, (PluginType)plugin);
        }

        protected virtual IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, PluginType plugin)
        {
            return base.GetRequiredChannelsForData(session, plugin);
        }

        #region ITestService

        void ITestService.ResetGridAreas(PluginViewModelBase plugin, bool CurrentSessionOnly)
        {
            ResetGridAreas((PluginType)plugin, CurrentSessionOnly);
        }

        /// <summary>Clears the runs of every grid area, or of the selected one only, so that the sessions are tested again.</summary>
        protected virtual void ResetGridAreas(PluginType plugin, bool currentSessionOnly)
        {
            foreach (var grid in plugin.ResultGridAreas.Where(c => !currentSessionOnly || c == plugin.SelectedGridArea))
            {
                grid.Clear();
            }
        }

        void ITestService.TestRunInitiated(MultipleRunsTestViewModel plugin, string testSetupID, TestRunResultBase testRun, LineResult? startLine)
        {
            TestRunInitiated((PluginType)plugin, testSetupID, (TestResultType)testRun, startLine);
        }

        protected virtual void TestRunInitiated(PluginType plugin, string testSetupID, TestResultType testRun, LineResult? startLine)
        {
        }

        void ITestService.TestRunWasReset(MultipleRunsTestViewModel plugin, TestRunResultBase testRun)
        {
            TestRunWasReset((PluginType)plugin, (TestResultType)testRun);
        }

        protected virtual void TestRunWasReset(PluginType plugin, TestResultType testRun)
        {
        }

        void ITestService.TestRunCompleted(MultipleRunsTestViewModel plugin, string testSetupId, TestRunResultBase testRun)
        {
            TestRunCompleted((PluginType)plugin, testSetupId, (TestResultType)testRun);
        }

        protected virtual void TestRunCompleted(PluginType plugin, string testSetupId, TestResultType testRun)
        {
        }

        void ITestService.TestRunValidated(MultipleRunsTestViewModel plugin, string testSetupId, TestRunResultBase testRun)
        {
            TestRunValidated((PluginType)plugin, testSetupId, (TestResultType)testRun);
        }

        protected virtual void TestRunValidated(PluginType plugin, string testSetupId, TestResultType testRun)
        {
        }

        string ITestService.OverallTestSummary(MultipleRunsTestViewModel plugin, string sessionKey, SessionDataBase sessionData, List<TestRunResultBase> allCompletedTests)
        {
            return OverallTestSummary((PluginType)plugin, sessionKey, sessionData, allCompletedTests.Cast<TestResultType>().ToList());
        }

        /// <summary>The summary of a session's completed runs shown above its grid; none unless the plug-in gives one.</summary>
        protected virtual string OverallTestSummary(PluginType plugin, string sessionKey, SessionDataBase sessionData, List<TestResultType> allCompletedTests)
        {
            return string.Empty;
        }

        void ITestService.LineResultReceived(MultipleRunsTestViewModel plugin, TestRunResultBase parentTest, TestRunLineResultBase lineResult, string LineConditionSourceDescription)
        {
            LineResultReceived((PluginType)plugin, (TestResultType)parentTest, (LineResultType)lineResult, LineConditionSourceDescription);
        }

        protected virtual void LineResultReceived(PluginType plugin, TestResultType parentTest, LineResultType lineResult, string LineConditionSourceDescription)
        {
        }

        string ITestService.GetAccuracyRowCaption()
        {
            return GetAccuracyRowCaption();
        }

        protected virtual string GetAccuracyRowCaption()
        {
            return null;
        }

        double? ITestService.GetAccuracyValue(MultipleRunsTestViewModel plugin, GridColumnInfo col, IEnumerable<TestRunResultBase> results, string resultCategory)
        {
            return GetAccuracyValue((PluginType)plugin, col, results.Cast<TestResultType>(), resultCategory);
        }

        /// <summary>The value of a column in the accuracy row; none unless the plug-in computes one.</summary>
        protected virtual double? GetAccuracyValue(PluginType plugin, GridColumnInfo col, IEnumerable<TestResultType> results, string resultCategory)
        {
            return null;
        }

        IMelmevoData ITestService.GetAccuracy(MultipleRunsTestViewModel plugin, GridColumnInfo col, IEnumerable<TestRunResultBase> results, string resultCategory)
        {
            return GetAccuracy((PluginType)plugin, col, results.Cast<TestResultType>(), resultCategory);
        }

        protected virtual IMelmevoData GetAccuracy(PluginType plugin, GridColumnInfo col, IEnumerable<TestResultType> results, string resultCategory)
        {
            return null;
        }

        int? ITestService.GetMaxRowsSelectable(MultipleRunsTestViewModel plugin, string resultCategory)
        {
            return GetMaxRowsSelectable((PluginType)plugin, resultCategory);
        }

        /// <summary>The most runs the user may select in a category; no limit unless the plug-in sets one.</summary>
        protected virtual int? GetMaxRowsSelectable(PluginType plugin, string resultCategory)
        {
            return null;
        }

        void ITestService.TestResultCategoryChanged(MultipleRunsTestViewModel plugin, string oldCategory)
        {
            TestResultCategoryChanged((PluginType)plugin, oldCategory);
        }

        protected virtual void TestResultCategoryChanged(PluginType plugin, string oldCategory)
        {
        }

        void ITestService.AdditionalConditionTestResultReceived(MultipleRunsTestViewModel plugin, string ConditionID, TestRunResultBase testResult)
        {
            AdditionalConditionTestResultReceived((PluginType)plugin, ConditionID, (TestResultType)testResult);
        }

        protected virtual void AdditionalConditionTestResultReceived(PluginType plugin, string ConditionID, TestResultType testResult)
        {
        }

        void ITestService.AdditionalConditionTestResultStarted(MultipleRunsTestViewModel plugin, Guid ConditionID, TestRunResultBase testResult)
        {
            AdditionalConditionTestResultStarted((PluginType)plugin, ConditionID, (TestResultType)testResult);
        }

        protected virtual void AdditionalConditionTestResultStarted(PluginType plugin, Guid ConditionID, TestResultType testResult)
        {
        }

        void ITestService.AdditionalConditionTestResultReset(MultipleRunsTestViewModel plugin, string ConditionID, TestRunResultBase testResult)
        {
            AdditionalConditionTestResultReset((PluginType)plugin, ConditionID, (TestResultType)testResult);
        }

        protected virtual void AdditionalConditionTestResultReset(PluginType plugin, string ConditionID, TestResultType testResult)
        {
        }

        void ITestService.AdditionalConditionLineResultReceived(MultipleRunsTestViewModel plugin, string ConditionID, TestRunResultBase parentTest, TestRunLineResultBase lineResult)
        {
            AdditionalConditionLineResultReceived((PluginType)plugin, ConditionID, (TestResultType)parentTest, (LineResultType)lineResult);
        }

        protected virtual void AdditionalConditionLineResultReceived(PluginType plugin, string ConditionID, TestResultType parentTest, LineResultType lineResult)
        {
        }

        List<ITestSetup> ITestService.AllTestSetups(MultipleRunsTestViewModel plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            var setups = AllTestSetups((PluginType)plugin, session, sessionData, conditionsUsed);
            plugin.TestSetups[session?.SessionKey ?? string.Empty] = setups;
            return setups;
        }

        /// <summary>
        /// The test setups of a session: one per test condition of the plug-in. The conditions are
        /// the classes of the plug-in's assembly that derive from TestConditionBase and are made
        /// from the plug-in's settings and the session's data; each gives the start, end, reset,
        /// soft reset, line and end sample validation conditions of a TestSetup, as
        /// PrepareBasicTestSetup takes them. The conditions used are added to conditionsUsed, in
        /// the order of the setups.
        /// </summary>
        protected virtual List<ITestSetup> AllTestSetups(PluginType plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            var setups = new List<ITestSetup>();
            foreach (TestConditionBase condition in CreateTestConditions(plugin, sessionData))
            {
                if (!condition.IsActive || condition.StartCondition == null || condition.EndCondition == null)
                {
                    continue;
                }
                var setup = new TestSetup(condition.StartCondition, condition.EndCondition, condition.ResetCondition, condition.LineCondition,
                    condition.PreStartCondition, condition.PreEndCondition, condition.TestRegionValidationConditionForSetup,
                    condition.AllowRestartOnSampleSampleAsEnding, plugin.RequiredChannelsForTestSetup, condition.MFDD,
                    (ICorrectedDistanceSettings)CorrectedDistanceSettings.Instance, (ICentrelineDeviationSettings)CentrelineDeviationSettings.Instance, true, false)
                {
                    Id = condition.Id,
                    SoftResetCondition = condition.SoftResetCondition,
                    TestEndValidationCondition = condition.TestEndSampleValidationCondition,
                    SupplementaryTest = condition.SupplementaryTestCondition,
                    ValidationRegion = condition.ValidationRegion,
                    DistanceFromStartConditionToStartOfTest = condition.DistanceFromStartConditionToStartOfTest,
                };
                setups.Add(setup);
                conditionsUsed?.Add(condition);
            }
            return setups;
        }

        /// <summary>
        /// Makes each test condition class of the plug-in's assembly whose constructor takes the
        /// plug-in's settings (or a base of them) and the session's data (of the plug-in's session
        /// data class, or any when the session has none).
        /// </summary>
        protected IEnumerable<TestConditionBase> CreateTestConditions(PluginType plugin, SessionDataBase sessionData)
        {
            var settings = plugin.MySetting;
            if (settings == null)
            {
                yield break;
            }
            foreach (Type type in plugin.GetType().Assembly.GetTypes().Where(t => typeof(TestConditionBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                ConstructorInfo constructor = type.GetConstructors().FirstOrDefault(c =>
                {
                    var parameters = c.GetParameters();
                    return parameters.Length == 2 && parameters[0].ParameterType.IsInstanceOfType(settings) && (sessionData == null ? parameters[1].ParameterType.IsAssignableFrom(typeof(SessionDataBase)) : parameters[1].ParameterType.IsInstanceOfType(sessionData));
                });
                if (constructor != null)
                {
                    yield return (TestConditionBase)constructor.Invoke(new object[] { settings, sessionData });
                }
            }
        }

        bool ITestService.IsTestSetupActive(MultipleRunsTestViewModel plugin, string testsetupID)
        {
            return IsTestSetupActive((PluginType)plugin, testsetupID);
        }

        protected virtual bool IsTestSetupActive(PluginType plugin, string testsetupID)
        {
            return true;
        }

        bool ITestService.IsTestRunResultFitToBeIncluded(MultipleRunsTestViewModel plugin, ITestSetup setup, ITestResult result)
        {
            return IsTestRunResultFitToBeIncluded((PluginType)plugin, setup, result);
        }

        protected virtual bool IsTestRunResultFitToBeIncluded(PluginType plugin, ITestSetup setup, ITestResult result)
        {
            return true;
        }

        ResultCategoryMode ITestService.GetResultCategoryMode(MultipleRunsTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            return GetResultCategoryMode((PluginType)plugin, categoryId, sessionGrid);
        }

        protected virtual ResultCategoryMode GetResultCategoryMode(PluginType plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            return default(ResultCategoryMode);
        }

        (Brush col, string key, string title) ITestService.GetResultCategoryConnectorInfo(MultipleRunsTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            return GetResultCategoryConnectorInfo((PluginType)plugin, categoryId, sessionGrid);
        }

        protected virtual (Brush col, string key, string title) GetResultCategoryConnectorInfo(PluginType plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            return (null, null, null);
        }

        ResultGridAreaViewModel ITestService.CreateGridVMSession(MultipleRunsTestViewModel plugin, PluginLevelSessionInfo session)
        {
            return ((PluginType)plugin).AddGridArea(session);
        }

        List<MelmevoChannel> ITestService.GetRequiredChannelsForTest(MultipleRunsTestViewModel plugin, SessionBase session)
        {
            return GetRequiredChannelsForTest((PluginType)plugin, session);
        }

        /// <summary>
        /// The channels the test conditions read (speed, distance and time) and the channels the
        /// plug-in's settings name (its microphones, RPM, temperatures, ...), which its results look
        /// for among the run's channels.
        /// </summary>
        protected virtual List<MelmevoChannel> GetRequiredChannelsForTest(PluginType plugin, SessionBase session)
        {
            var channels = new List<MelmevoChannel>
            {
                new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance),
                new MelmevoChannel(string.Empty, 0, VBoxChannel.Time),
            };
            var setting = plugin.MySetting;
            var named = setting?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(ChannelInfo) && p.GetIndexParameters().Length == 0)
                .Select(p => p.GetValue(setting) as ChannelInfo)
                .Where(c => c?.Channel != null && !c.IsEmpty).Select(c => c.Channel);
            channels.AddRange((named ?? Enumerable.Empty<MelmevoChannel>()).Where(c => !channels.Any(d => d.Equals(c))).ToList());
            return channels;
        }

        #endregion
    }
}
