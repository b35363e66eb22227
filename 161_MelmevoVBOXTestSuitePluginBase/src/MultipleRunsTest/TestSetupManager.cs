/*
 * Sits between a test setup that evaluates logged samples and a results grid that shows one row
 * per run. ProcessData hands each record batch to the setup while the test service reports it
 * active, then TestPostProcess reads the setup's status, its growing Results list and its line
 * results. It turns what is new into run rows, line rows, completions and resets.
 * previousResultCount and previousLineCount record how far those lists have already been consumed,
 * so each call handles only the new tail. The constructor fixes whether rows go to the main grid
 * collections or to the additional-condition ones, and between-mode line conditions are paired
 * across calls through a dictionary of pending first parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.Core;
using System.Collections.ObjectModel;
using Melmevo.TestConditions;
using System.ComponentModel;
using Melmevo.Core.Win;
using Melmevo.Maths;
using Melmevo.TestConditions.Mining;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Keeps the progress state of one test setup against one grid area. The generic parameters are
    /// the concrete run-row and line-row types, which are created by reflection and filled from the
    /// setup's results.
    /// </summary>
    public class TestSetupManager<TestRunResultClass, TestRunLineResultClass>
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        #region Fields 

        private ITestSetup testSetup;
        /// <summary>
        /// Number of entries in the setup's Results list already turned into completed or reset
        /// rows; the next pass starts reading at this index.
        /// </summary>
        private int previousResultCount = 0;
        /// <summary>
        /// Number of line results of the currently open run already added; set back to zero
        /// whenever a finished run's results are consumed.
        /// </summary>
        protected int previousLineCount = 0;
        /// <summary>
        /// Points at either the grid's main Results or its AdditionalConditionResults, chosen once
        /// in the constructor; every row lookup and insertion uses this reference.
        /// </summary>
        protected ObservableCollection<TestRunResultClass> results;
        /// <summary>
        /// Companion to results: the collection that receives rows whose run ended in a reset, main
        /// or additional according to the same constructor choice.
        /// </summary>
        protected List<TestRunResultBase> resettedResults;
        private MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass> plugin;
        /// <summary>
        /// Last run that completed and passed the inclusion checks; ComputeParamsSinceLastRun
        /// measures time and distance from its end.
        /// </summary>
        private TestRunResultBase previousCompletedTestResult = null;
        /// <summary>
        /// Runs reset since the last good completion, oldest first; cleared each time a good result
        /// arrives so only resets after it are considered.
        /// </summary>
        private List<TestRunResultBase> previousResettedTestResults = new List<TestRunResultBase>();
        /// <summary>
        /// Backing field for StartConditionMet; false means no run row is currently open for this
        /// setup.
        /// </summary>
        private bool startConditionMet = false;
        private bool addingResultsToGrid;
		private bool representsValidationRegion;
		private Dictionary<Guid, double> runsAlreadyAdded = new Dictionary<Guid, double>();
        private ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass> gridVm;
        private TestConditionBase currentCondition;
        /// <summary>
        /// Pending first-part line results of between-mode conditions, keyed "run_conditionId" (run
        /// 2 and condition g give "2_g"); an entry waits here until the matching second-part line
        /// arrives.
        /// </summary>
        Dictionary<string, Melmevo.TestConditions.LineResult> betweenConditionResult1Stack = new Dictionary<string, Melmevo.TestConditions.LineResult>();
        Melmevo.SessionManager.SessionBase session;
        private bool sessionHasSmoothedSpeedChannel;
        /// <summary>
        /// Pairs of run id and condition id whose between condition has been paired at least once;
        /// only an unpaired condition may get an interpolated start-of-test first part.
        /// </summary>
        List<(Guid testId, Guid conditionId)> betweenLineConditionsServedAtleastOnce = new List<(Guid, Guid)>();
		#endregion

		#region Constructor 
		/// <summary>
		/// Setting addingResultsToGrid to false routes all rows into the additional-condition
		/// collections instead of the visible results grid. The brake-trigger adjustment runs here,
		/// once, before any data is processed.
		/// </summary>
		public TestSetupManager(MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass> vm, ITestSetup setup, TestConditionBase condition, ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass> gridVm, bool addingResultsToGrid, bool representsValidationRegion)
        {
			plugin = vm;
            testSetup = setup;
            this.currentCondition = condition;
            this.gridVm = gridVm;
            this.addingResultsToGrid = addingResultsToGrid;
            this.representsValidationRegion = representsValidationRegion;
            if (!addingResultsToGrid)
            {
                results = gridVm.AdditionalConditionResults;
                resettedResults = gridVm.AdditionalConditionResettedResults;
            }
            else
            {
                results = gridVm.Results;
                resettedResults = gridVm.ResettedResults;
            }
            AdjustBrakeTriggerResetConditionIfAny();
            session = gridVm.Session.Session;
            // Checked once per manager; ProcessData relies on this flag instead of querying the
            // session for every sample.
            this.sessionHasSmoothedSpeedChannel = this.session.HasSmoothedChannel(new MelmevoChannel(String.Empty, 0, VBoxChannel.Speed), vm);
        }

  #endregion 

        /// <summary>
        /// Changes the setup's reset condition, and only when the setup is a TestSetup whose start
        /// and reset conditions contain a brake trigger while its end condition does not. In that
        /// case each brake-trigger part of the reset condition is ANDed with a new time-channel
        /// condition. That condition uses ValueDecreasing and the plugin setting
        /// MinimumTimeBetweenStartAndResetConditionWhenBrakeTriggerInvolved. The condition is
        /// passed as a factory lambda, so a new object is built on each call rather than one
        /// instance being shared.
        /// </summary>
        void AdjustBrakeTriggerResetConditionIfAny()
        {
            if (this.testSetup is TestSetup ts)
            {
                var startCond = ts.StartCondition;
                var endCond = ts.EndCondition;
                var resetCond = ts.ResetCondition;
                if (startCond is not null && endCond is not null && resetCond is not null && startCond.HasBrakeTriggerCondition() && !endCond.HasBrakeTriggerCondition() && resetCond.HasBrakeTriggerCondition())
                {
                    resetCond.AndWithEachBrakeTriggerCondition(() => new TestCondition(new MelmevoChannel(string.Empty, default, VBoxChannel.Time), Melmevo.TestConditions.TriggerCondition.ValueDecreasing, plugin.MySetting.MinimumTimeBetweenStartAndResetConditionWhenBrakeTriggerInvolved(), true));
                }
            }
        }

        /// <summary>
        /// The setter forwards to the plugin only when the value actually changes, so repeated
        /// assignments of the same value do not re-notify the plugin.
        /// </summary>
        private bool StartConditionMet
		{
			get { return startConditionMet; }
			set
			{
				if (startConditionMet != value)
				{
					startConditionMet = value;
					plugin.StartConditionMet = value;
				}
			}
		}

		/// <summary>
		/// Entry point for each new sample position: data holds the session records and index is
		/// the record being processed now. Nothing happens unless the service reports this setup as
		/// active. Both session paths end in TestPostProcess, which turns the setup's new state
		/// into rows.
		/// </summary>
		public void ProcessData(List<GNSSGroupChannelsRecord> data, int index, bool lastSampleInSession)
		{
			if ((plugin.GetService() as ITestService).IsTestSetupActive(plugin, testSetup.Id))
			{
				// On the final sample the end condition is told that the session has ended before
				// processing, so the setup can close a run that would otherwise stay open.
				if(lastSampleInSession && testSetup is TestSetup ts)
				{
					ts.EndCondition?.SetEndOfSession();
				}
				if (session is VbbSession vbbTestSession)
				{
					// A VBB batch is passed to the setup only when every record carries
					// VbbTestProcessingData; otherwise the setup skips this sample, but
					// post-processing still runs.
					if (data.All(c => c.VbbTestProcessingData != null))
						testSetup.ProcessData(vbbTestSession.VbbFileAccess, vbbTestSession.Accesor, session, data, index, vbbTestSession.LogRate);
				}
				else
				{

                    if (sessionHasSmoothedSpeedChannel) //add the smoothed speed if the session actually has it since channels are added as logged
                    {
                        var sessionRecord = data[index];
                        var smoothedSpeedChannelValue = Extensions.GetChannelValue(sessionRecord, VBoxChannel.Speed, plugin, true);
                        if(smoothedSpeedChannelValue.HasValue)
                        {
                            var convertedSample = ChannelsRecordExtension.ToSample(sessionRecord, this.session);
                            convertedSample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value = smoothedSpeedChannelValue.Value;
                        }
                    }

                    // Every record in data is converted to a Sample on each call, so the setup
                    // receives the whole history together with the current index.
                    var asSample = data.Select(c => c.ToSample(this.session)).ToList();
					// A missing GPS latency is passed as zero. wasReconstructed reports that the
					// setup rebuilt values over earlier samples, which the next step copies back.
					testSetup.ProcessData(this.session.Type, this.session.GpsLatency ?? 0, new System.Collections.ObjectModel.Collection<Sample>(asSample), session.LogRate, index, out bool wasReconstructed);
                    // With index 0 there are no earlier records to refill. For index 3 the loop
                    // writes samples 2, 1 and 0 back into their records, and the call after the
                    // loop writes sample 3.
                    if(wasReconstructed && index > 0)
                    {
                        //fill this channel for the previous samples of session too otherwise plugincalc array in reverse order when in use will place the zero valued ones at the top which is not what is wanted, actually whats wanted is them to be the most recently computed ones
                        for (int iii = 1; iii <= index; ++iii)
                        {
                            //no need to fill the rest of the channels defined by plugin because they themselves will fill them if required
                            PopulatePluginDefindedChannelComputedInTestProcessing(plugin, this.session, data[index - iii], asSample[index - iii]);
                        }
                    }
                    PopulatePluginDefindedChannelComputedInTestProcessing(plugin, this.session, data[index], asSample[index]);
                }
				TestPostProcess();
			}
		}

        /// <summary>
        /// Copies plugin-defined channels that the setup computes during test processing from a
        /// converted sample back into the session record. This happens only for in-memory sessions
        /// while the plugin is loading a session and has a ChannelsComputedByPluginMain list. Each
        /// channel is looked up in the sample's CAN channels by its ContextBasedChannelKey. It is
        /// written to the record under the channel's own name and units, and entries with no
        /// Channel or no matching sample value are skipped.
        /// </summary>
        void PopulatePluginDefindedChannelComputedInTestProcessing(PluginViewModelBase plugin, SessionBase session, ChannelsRecord lastProcessedRecord, Sample sampleHavingModifiedValues)
        {
            if (session is InMemorySessionBase && plugin.ChannelsComputedByPluginMain != null && plugin.IsSessionLoading)
            {
                //add in inmemory sessions in case some channels need to be directly used. here there is actually no difference from what is calculated in main plugin calc. here this is only useful for inmemory sessions
                foreach (var chnl in plugin.ChannelsComputedByPluginMain.Where(c => c.ComputedWhileTestProcessing))
                {
                    if (chnl.Channel != null)
                    {
                        var temp = sampleHavingModifiedValues.CanChannels.Channels.Find(c => c.Name == chnl.ContextBasedChannelKey);
                        if (temp != null)
                        {
                            lastProcessedRecord.AddOrModifyChannelValue(session, new MelmevoChannel(chnl.Channel.Name, temp.Value, chnl.Channel.Units), plugin);
                        }
                    }
                }
            }
        }

        internal DynamicConditionLife DynamicTestLife { get; set; }

        internal bool AddingResultsToGrid => addingResultsToGrid;

        internal bool RepresentsValidationRegion => representsValidationRegion;

		internal ITestSetup Setup => testSetup;

        /// <summary>
        /// Works out the time and distance since the previous run, measured to the reference point
        /// of a new run. That point is the start line's UTC time including day, or the plugin's
        /// current time when no start line is given. Distance is read from the start line's
        /// "Distance" required channel and falls back to plugin.CurrentDistance when there is no
        /// start line or no such channel.
        /// </summary>
        void ComputeParamsSinceLastRun(LineResult? startline, out TimeAlwaysInSeconds timesincelastrun, out DistanceMetres ditancesincelastrun)
        {
            var utcTimeOfLastRun = startline == null ? plugin.CurrentUTCTime : (double)startline.Value.GetUtcTimeIncludingDay(this.session);
            var lastrunDistance = (startline == null ? null : (DistanceMetres?)(startline.Value.RequiredChannels.FirstOrDefault(c => c.Name == "Distance")?.Value)) ?? plugin.CurrentDistance;

			// In SinceLastCompletedOrStarted mode, resets since the last good run are scanned
			// newest first. The first one that ended more than 1 s before the reference point is
			// used, measured from its start rather than its end. With a reference at 100 s, a
			// reset ending at 99.5 s is skipped (0.5 is not > 1), and an earlier reset from 80 s
			// to 90 s gives 20 s.
			if (plugin.TimeAndDistanceSinceMode == eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted && previousResettedTestResults.Count > 0)
            {
                for (int r = previousResettedTestResults.Count - 1; r >= 0; --r)
                {
                    if (utcTimeOfLastRun - (double)previousResettedTestResults[r].EndTime > 1)
                    {
                        timesincelastrun = utcTimeOfLastRun - (double)previousResettedTestResults[r].StartTime;
                        ditancesincelastrun = lastrunDistance - previousResettedTestResults[r].StartDistance;

                        return;
                    }
                }
            }
            // The fallback measures from the end of the last good run. With no such run, or in
            // AlwaysFromBeginning mode, both outputs are zero.
            if (previousCompletedTestResult != null && plugin.TimeAndDistanceSinceMode != eTimeAndDstanceSinceMode.AlwaysFromBeginning)
            {
                timesincelastrun = utcTimeOfLastRun - (double)previousCompletedTestResult.EndTime;
                ditancesincelastrun = lastrunDistance - previousCompletedTestResult.EndDistance;
            }
            else
            {
                timesincelastrun = 0;
                ditancesincelastrun = 0;
            }
        }

        /// <summary>
        /// Decides whether a line result should be served for between-mode line conditions and
        /// returns, per condition, the line that opens each between span completed by this line.
        /// Lines carry a "1_" + id tag for a first part and a "2_" + id tag for a second part in
        /// their description. A pending first part plus a matching second part forms a span. A
        /// false return means the line serves no between condition, unless the list also contains
        /// conditions of another mode; a null list returns false.
        /// </summary>
        private bool ProcessBetweenLineConditions(List<LineCondition> userDefinedLineConditionsForLineResult, LineResult currentLineResult, TestRunResultClass currentTestResult, LineResult? startOfTest, out Dictionary<Guid, LineResult> betweenConditionStartLines)
        {
            if (!startOfTest.HasValue)
            {
                // When the caller has no start of test, the run row's own recorded start of test
                // is used, so a second part that comes before any first part can still be paired.
                startOfTest = currentTestResult.TestConditionResult.StartOfTest;
            }
            betweenConditionStartLines = new Dictionary<Guid, LineResult>();
            // ok is shared across all between conditions in the list: once any condition is served
            // it stays true for the whole call.
            bool ok = false;
            if (userDefinedLineConditionsForLineResult != null)
            {
                var betweenTypes = userDefinedLineConditionsForLineResult.Where(c => c.ConditionMode == TestConditionMode.Between).ToList();
                foreach (var cnd in betweenTypes)
                {
                    string keyInDictionary = currentTestResult.Run + "_" + cnd.Id;
                    if(betweenConditionResult1Stack.ContainsKey(keyInDictionary))
                    {
                        // A second part closes the span: the pending first part becomes the span
                        // start, the pair is marked served, and the entry is removed so the next
                        // span for this run needs a new first part.
                        if (currentLineResult.Description.Contains("2_" + cnd.Id))
                        {
                            betweenLineConditionsServedAtleastOnce.Add((currentTestResult.Id, cnd.Id));
                            betweenConditionStartLines.Add(cnd.Id, betweenConditionResult1Stack[keyInDictionary]);
                            betweenConditionResult1Stack.Remove(keyInDictionary);
                            ok = true;
                        }
                        else if (currentLineResult.Description.Contains("1_" + cnd.Id))
                        {
                            // A newer first part replaces the pending one, so a span always starts
                            // at the latest first part before its second part.
                            betweenConditionResult1Stack[keyInDictionary] = currentLineResult;
                        }
                    }
                    else
                    {
                        // A second part with nothing pending means the first part was already true
                        // when the run began. The start of test is then used as the first part,
                        // but only when it actually satisfies the condition's first value.
                        if (currentLineResult.Description.Contains("2_" + cnd.Id))
                        {
                            //the first ever occurrence was action2, we need to serve start of test
                            if (startOfTest.HasValue)
                            {
                                var startOfTestLR = startOfTest.Value;
                                // For distance and time, a first value of zero is met at the start
                                // of every run, so no channel comparison is needed.
                                if (cnd.ConditionChannel.Channel.StandardChannel == VBoxChannel.Distance || cnd.ConditionChannel.Channel.StandardChannel == VBoxChannel.Time)
                                {
                                    if (cnd.Value == 0)
                                    {
                                        ok = true;
                                    }
                                }
                                else if (cnd.ConditionChannel.Channel.StandardChannel == VBoxChannel.Speed && cnd.Value == 0 && startOfTest.Value.SpeedKmh == 0)
                                {
                                    ok = true;
                                }
                                else
                                {
                                    var startOfTestChannelValue = startOfTest.Value.GetChannelValue(cnd.ConditionChannel.Channel.Channel, session, plugin);
                                    if (startOfTestChannelValue.HasValue)
                                    {
                                        var val1 = cnd.ValueInBaseUnit;
                                        // Any other channel is compared against the first value in
                                        // base units, with a tolerance of 1e-6.
                                        if (Melmevo.Core.Maths.Compare(startOfTestChannelValue.Value, val1, 1e-6) == ValueIs.Same)
                                            ok = true;
                                        // When the start value does not equal the first value, the
                                        // crossing is searched only once per run and condition,
                                        // and only when the start value lies before the first
                                        // value on the way to the second. For example, start 10,
                                        // first 20, second 50 qualifies, and so does start 60,
                                        // first 40, second 30.
                                        if (!ok && !betweenLineConditionsServedAtleastOnce.Contains((currentTestResult.Id, cnd.Id)))
                                        {
                                            var val2 = cnd.Value2InBaseUnit;
                                            if ((startOfTestChannelValue.Value < val1 && val1 < val2) || (startOfTestChannelValue.Value > val1 && val1 > val2))
                                            {
                                                if ((plugin.LastSession?.LogRate ?? 0) != 0)
                                                {
                                                    var timeToBeginSearchAt = (TimeSeconds)startOfTest.Value.GetUtcTimeIncludingDay(this.session);
                                                    // The search window runs from the start time to 5 /
                                                    // LogRate seconds later; a zero or missing log rate
                                                    // skips the search.
                                                    var timeToEndSearch = timeToBeginSearchAt + 5 / plugin.LastSession.LogRate;
                                                    var ts = session.GetRecordsInRange(timeToBeginSearchAt, timeToEndSearch, null).ToList();
                                                    if (ts.Count > 0)
                                                    {
                                                        var timeVal = ts[0].GetUtcTimeIncludingDay();
                                                        var chnlVal = cnd.ConditionChannel.Channel.GetChannelValue(ts[0], plugin);
                                                        int tsInd = 1;
                                                        // Records at exactly the start time, or still
                                                        // holding the start value, are skipped, so the point
                                                        // after the start differs from the start in time or
                                                        // value; the last record in the window is used if
                                                        // none differs.
                                                        while ((timeVal == timeToBeginSearchAt || chnlVal == startOfTestChannelValue.Value) && tsInd < ts.Count)
                                                        {
                                                            timeVal = ts[tsInd].GetUtcTimeIncludingDay();
                                                            chnlVal = cnd.ConditionChannel.Channel.GetChannelValue(ts[tsInd], plugin);
                                                            ++tsInd;
                                                        }
                                                        // The start point and the first differing record,
                                                        // together with the target first value, go to
                                                        // FindExactValue to get the time of the span start.
                                                        TimeSeconds timeNeeded = (TimeSeconds)Melmevo.Core.Maths.FindExactValue(chnlVal, startOfTestChannelValue.Value, val1, timeVal, timeToBeginSearchAt);
                                                        var rec = plugin.GetRecordAt(plugin.LastInitiatedSessionKey, timeNeeded, VBoxChannel.None);
                                                        var totalDistanceOfSessionAtTheStartline = startOfTest.Value.GetTotalDistanceOfSessionAtTheLine(session, plugin);
                                                        // The record found at that time is converted into a
                                                        // line result and replaces the start of test as this
                                                        // span's first part. It uses the session's total
                                                        // distance at the original start line.
                                                        startOfTestLR = rec.ConvertToLineResult(Melmevo.SessionManager.SessionsMaster.Instance.GetSession(plugin?.HostId,plugin.LastInitiatedSessionKey), timeToBeginSearchAt, totalDistanceOfSessionAtTheStartline.Value);
                                                        ok = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                if (ok)
                                {
                                    betweenConditionStartLines.Add(cnd.Id, startOfTestLR);
                                }
                            }
                        }
                        else
                        {
                            //add the first occurrence
                            betweenConditionResult1Stack.Add(keyInDictionary, currentLineResult);
                        }
                    }
                }

                if(!ok) //only check if we need to actually serve the action
                {
                    // When no between condition was served, the line is still served if the list
                    // holds any condition of another mode, since those are handled as ordinary
                    // line results.
                    ok = betweenTypes.Count != userDefinedLineConditionsForLineResult.Count;
                }
			}
            return ok;
        }

        /// <summary>
        /// Post-processing for TxPHGetCycles setups, which yield cycle results without start or
        /// line tracking. When the cycle count has grown since the last call, one blank run row is
        /// created and inserted, with time and distance measured from the plugin's current
        /// position. Then every new cycle result is matched to the first open row of this setup and
        /// either completed or treated as a reset, as in TestPostProcess.
        /// </summary>
        private void SinglePartNoDirectionTestPostProcessForMining2()
        {
            var myTest = testSetup as TxPHGetCycles;

            if (myTest.Results.Count > previousResultCount)
            {
                var nTest = (TestRunResultClass)Activator.CreateInstance(plugin.MainResultType);
                nTest.Parent = gridVm;
                // Run numbers count only non-aggregate rows, so with three such rows already
                // present the new row gets run 4.
                nTest.Run = results.Where(c => !c.IsAggregateRow).Count() + 1;
                nTest.TestSetupOrConditionID = myTest.Id;
                ComputeParamsSinceLastRun(null, out var timesincelastrun, out var ditancesincelastrun);
                nTest.TimeSinceLastRun = timesincelastrun;
                nTest.DistanceSinceLastRun = ditancesincelastrun;
                if (addingResultsToGrid)
                {
                    // Every writable public property marked as a result column, except Run, is set
                    // to null, so the new row shows blank cells until GotResult fills it.
                    foreach (PropertyInfo p in typeof(TestRunResultClass).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (p.GetCustomAttribute(typeof(ResultColumnAttribute)) != null && p.Name != "Run" && p.CanWrite)
                        {
                            p.SetValue(nTest, null);
                        }
                    }
                    // The collection changes and the notifications run on the UI dispatcher
                    // because the collection is bound to the grid. The new row goes just above the
                    // average footer row when one exists, which keeps the footer last.
                    Helper.ApplicationCurrentDispatcher.Invoke(() => 
                    {
                        var avgFooterRow = results.FirstOrDefault(c => c.IsAverageFooterRow);
                        if(avgFooterRow == null)
                            results.Add(nTest);
                        else
                        {
                            int ind = results.IndexOf(avgFooterRow);
                            results.Insert(ind, nTest);
                        }
                        (plugin.GetService() as ITestService).TestRunInitiated(plugin, myTest.Id, nTest, null);
                        gridVm.TestRunInitiated(myTest.Id, nTest, null);
                        if (plugin.IsInOnlineMode && plugin.SelectedGridArea == gridVm && plugin.ScrollToEnd != null)
                            plugin.ScrollToEnd();
                    });

                }
                else
                {
                    results.Add(nTest);
                }

                previousLineCount = 0;
                for (int i = previousResultCount; i < myTest.Results.Count; ++i)
                {
                    CycleResult result = myTest.Results[i];
                    // Each new cycle result is given to the first row of this setup that is not
                    // complete and not an aggregate; if there is none, the result is skipped.
                    TestRunResultClass concernedResult = results.FirstOrDefault(c => !c.RunComplete && !c.IsAggregateRow && c.TestSetupOrConditionID == myTest.Id);
                    if (concernedResult != null)
                    {
                        // A result counts as good only when it was not reset, the service accepts
                        // it and its test time is positive.
                        if (!result.TestWasReset && (plugin.GetService() as ITestService).IsTestRunResultFitToBeIncluded(plugin, myTest, result) && (double)result.GetTestTimeIncludingDay() > double.Epsilon)
                        {
                            concernedResult.GotResult(myTest, result, gridVm.ResultGridColumnsIncludingAddableTestBasedColumns);
                            if (addingResultsToGrid)
                            {
                                (plugin.GetService() as ITestService).TestRunCompleted(plugin, myTest.Id, concernedResult);
                            }
                            else
                            {
                                (plugin.GetService() as ITestService).AdditionalConditionTestResultReceived(plugin, myTest.Id, concernedResult);
                            }

                            // This row becomes the reference for the next run's "since last run"
                            // values, and earlier resets are dropped.
                            previousCompletedTestResult = concernedResult;
                            //clear possibly accumilated reset results if any, becuse a good result is at hand towards this point now
                            previousResettedTestResults.Clear();

                            concernedResult.ValidateResult();
                            if (addingResultsToGrid)
                            {
                                (plugin.GetService() as ITestService).TestRunValidated(plugin, myTest.Id, concernedResult);
                                // The grid starts listening to the row's property changes only
                                // after validation, so changes made while filling and validating
                                // the row are not reported through this handler.
                                concernedResult.PropertyChanged += gridVm.TestResult_PropertyChanged;
                                if (plugin.IsInOnlineMode && !plugin.IsReloadingLonely)
                                {
                                    // In LastOne mode every other selected row in this area is
                                    // deselected first, so only the newest valid run stays
                                    // selected.
                                    if (plugin.OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.LastOne)
                                    {
                                        var resultList = results.Where(c => c.IsSelected && c != concernedResult).ToList();
                                        Helper.ApplicationCurrentDispatcher.Invoke(() => 
                                        {
                                            for (int u = 0; u < resultList.Count; ++u)
                                            {
                                                resultList[u].IsSelected = false;
                                            }
                                        });
                                    }
                                    if (plugin.OnlineTestRunsCheckingMode != OnlineTestRunsCheckingMode.None)
                                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                        {
                                            if (concernedResult.IsValid || plugin.OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.All)
                                                concernedResult.IsSelected = true;
                                        });


                                }
                            }

                        }
                        else
                        {
                            // Rejected and reset results both end the row. When adding to the
                            // grid, the row is removed from results, but only real resets are
                            // moved to the reset list and counted for "since last run".
                            concernedResult.GotResettedResult(result);
                            this.TestRunWasReset(concernedResult);
                            if (addingResultsToGrid)
                            {
                                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
                                    concernedResult.IsSelected = false;
                                    results.Remove(concernedResult);

                                    if (result.TestWasReset)
                                    {
                                        resettedResults.Add(concernedResult);
                                        concernedResult.TestWasReset = true;
                                        previousResettedTestResults.Add(concernedResult);
                                    }
                                });

                            }
                        }
                    }
                }
                // Records how many cycle results are consumed, so the next call reads only new
                // ones.
                previousResultCount = myTest.Results.Count;
            }
        }

        private void SinglePartNoDirectionTestPostProcessForMining()
        {
            var myTest = testSetup as TxPHGetCycles;

            if (!StartConditionMet && myTest.Status.HasFlag(TestStatus.StartConditionMet))
            {
                StartConditionMet = true;
                var nTest = (TestRunResultClass)Activator.CreateInstance(plugin.MainResultType);
                nTest.Parent = gridVm;
                nTest.Run = results.Where(c => !c.IsAggregateRow).Count() + 1;
                nTest.TestSetupOrConditionID = myTest.Id;
                ComputeParamsSinceLastRun(null, out var timesincelastrun, out var ditancesincelastrun);
                nTest.TimeSinceLastRun = timesincelastrun;
                nTest.DistanceSinceLastRun = ditancesincelastrun;
                if (addingResultsToGrid)
                {
                    foreach (PropertyInfo p in typeof(TestRunResultClass).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (p.GetCustomAttribute(typeof(ResultColumnAttribute)) != null && p.Name != "Run")
                        {
                            p.SetValue(nTest, null);
                        }
                    }
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        var avgFooterRow = results.FirstOrDefault(c => c.IsAverageFooterRow);
                        if (avgFooterRow == null)
                            results.Add(nTest);
                        else
                        {
                            int ind = results.IndexOf(avgFooterRow);
                            results.Insert(ind, nTest);
                        }
                        (plugin.GetService() as ITestService).TestRunInitiated(plugin, myTest.Id, nTest, null);
                        gridVm.TestRunInitiated(myTest.Id, nTest, null);
                        if (plugin.IsInOnlineMode && plugin.SelectedGridArea == gridVm && plugin.ScrollToEnd != null)
                            plugin.ScrollToEnd();
                    });

                }
                else
                {
                    results.Add(nTest);
                }

            }
            if (myTest.Results.Count > previousResultCount)
            {
                previousLineCount = 0;
                for (int i = previousResultCount; i < myTest.Results.Count; ++i)
                {
                    CycleResult result = myTest.Results[i];
                    TestRunResultClass concernedResult = results.FirstOrDefault(c => !c.RunComplete && !c.IsAggregateRow && c.TestSetupOrConditionID == myTest.Id);
                    if (concernedResult != null)
                    {
                        if (!result.TestWasReset && (plugin.GetService() as ITestService).IsTestRunResultFitToBeIncluded(plugin, myTest, result) && (double)result.GetTestTimeIncludingDay() > double.Epsilon)
                        {
                            StartConditionMet = false;
                            concernedResult.GotResult(myTest, result, gridVm.ResultGridColumnsIncludingAddableTestBasedColumns);
                            if (addingResultsToGrid)
                            {
                                (plugin.GetService() as ITestService).TestRunCompleted(plugin, myTest.Id, concernedResult);
                            }
                            else
                            {
                                (plugin.GetService() as ITestService).AdditionalConditionTestResultReceived(plugin, myTest.Id, concernedResult);
                            }

                            previousCompletedTestResult = concernedResult;
                            //clear possibly accumilated reset results if any, becuse a good result is at hand towards this point now
                            previousResettedTestResults.Clear();

                            concernedResult.ValidateResult();
                            if (addingResultsToGrid)
                            {
                                (plugin.GetService() as ITestService).TestRunValidated(plugin, myTest.Id, concernedResult);
                                concernedResult.PropertyChanged += gridVm.TestResult_PropertyChanged;
                                if (plugin.IsInOnlineMode && !plugin.IsReloadingLonely)
                                {
                                     if (plugin.OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.LastOne)
                                    {
                                        var resultList = results.Where(c => c.IsSelected && c != concernedResult).ToList();
                                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                        {
                                            for (int u = 0; u < resultList.Count; ++u)
                                            {
                                                resultList[u].IsSelected = false;
                                            }
                                        });
                                    }
                                    if(plugin.OnlineTestRunsCheckingMode != OnlineTestRunsCheckingMode.None)
                                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                    {
                                        if (concernedResult.IsValid || plugin.OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.All)
                                            concernedResult.IsSelected = true;
                                    });

                                }
                            }
                        }
                        else
                        {
                            concernedResult.GotResettedResult(result);
                            this.TestRunWasReset(concernedResult);
                            StartConditionMet = false;
                            if (addingResultsToGrid)
                            {
                                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
                                    concernedResult.IsSelected = false;
                                    results.Remove(concernedResult);

                                    if (result.TestWasReset)
                                    {
                                        resettedResults.Add(concernedResult);
                                        concernedResult.TestWasReset = true;
                                        previousResettedTestResults.Add(concernedResult);
                                    }
                                });

                            }
                        }
                    }
                    else
                    {
                        StartConditionMet = false;
                    }
                }
                previousResultCount = myTest.Results.Count;
            }
        }


        /// <summary>
        /// Called after every processed sample. Mining setups go to their own routine. For a
        /// TestSetup there are three stages. A new start opens a run row. Then either new line
        /// results of the open run are added, or the line results of a newly finished run are
        /// flushed and its result is applied as a completion or a reset. The order matters:
        /// remaining line results are attached before the row is completed, while it can still be
        /// found as open.
        /// </summary>
        private void TestPostProcess()
		{
			if (testSetup as TxPHGetCycles != null)
			{
				SinglePartNoDirectionTestPostProcessForMining2();
                return;
			}
          

            var myTest = testSetup as TestSetup;

			if (myTest != null)
			{
				// A new row is opened only when the setup reports its start status and no row is
				// open yet; StartConditionMet is cleared again when the run completes, resets or
				// finds no open row.
				if (!StartConditionMet && myTest.Status.HasFlag(TestStatus.StartConditionMet))
				{
					/*this is required when it happens that start condition was set up as motion required and a data
					 * trigger later on uses speed((distance)particular condition) to be below or above a certain value
					 * also there might be other such examples*/
					StartConditionMet = true;
					var nTest = (TestRunResultClass)Activator.CreateInstance(plugin.MainResultType);
					nTest.Parent = gridVm;
					nTest.Run = results.Where(c => !c.IsAggregateRow).Count() + 1;
					nTest.TestSetupOrConditionID = myTest.Id;
                    // Unlike the mining path, the current start line is passed, so time and
                    // distance since the last run are measured to the start of this run.
                    ComputeParamsSinceLastRun(myTest.CurrentStartLine, out var timesincelastrun, out var ditancesincelastrun);
                    nTest.TimeSinceLastRun = timesincelastrun;
                    nTest.DistanceSinceLastRun = ditancesincelastrun;
                    if (addingResultsToGrid)
					{
						foreach (PropertyInfo p in typeof(TestRunResultClass).GetProperties(BindingFlags.Instance | BindingFlags.Public))
						{
                            if (p.GetCustomAttribute(typeof(ResultColumnAttribute)) != null && p.Name != "Run" && p.CanWrite)
							{
								p.SetValue(nTest, null);
							}
						}
						Helper.ApplicationCurrentDispatcher.Invoke(() =>
						{
                            var avgFooterRow = results.FirstOrDefault(c=>c.IsAverageFooterRow);
                            if (avgFooterRow == null)
                                results.Add(nTest);
                            else
                            {
                                int ind = results.IndexOf(avgFooterRow);
                                results.Insert(ind, nTest);
                            }
                            (plugin.GetService() as ITestService).TestRunInitiated(plugin, myTest.Id, nTest, myTest.CurrentStartLine);
							gridVm.TestRunInitiated(myTest.Id, nTest, myTest.CurrentStartLine);
							// The start line is added as the row's first line result inside the
							// same dispatcher call, right after the row is inserted and announced.
							if (myTest.CurrentStartLine!=null)
							{
								AddLineResult(myTest.Id, myTest.CurrentStartLine.Value, nTest, myTest.CurrentStartLine);
							}
							if (plugin.IsInOnlineMode && plugin.SelectedGridArea == gridVm && plugin.ScrollToEnd != null)
								plugin.ScrollToEnd();
						});

					}
					else
					{
                        results.Add(nTest);
					}

				}

				// With no new result, only line results beyond previousLineCount are added to the
				// open run. For example, with 2 already added and 5 present, indexes 2 to 4 are
				// added.
				if (myTest.Results.Count == previousResultCount && myTest.CurrentLineResults != null && myTest.CurrentLineResults.Count > previousLineCount)
				{
					for (int i = previousLineCount; i < myTest.CurrentLineResults.Count; ++i)
					{
						AddLineResult(myTest.Id, myTest.CurrentLineResults[i], results.FirstOrDefault(c => !c.RunComplete && c.TestSetupOrConditionID == myTest.Id), myTest.CurrentStartLine);
					}
					previousLineCount = myTest.CurrentLineResults.Count;

				}
				else if (myTest.Results.Count > previousResultCount)
				{
					// When a run has just finished, the line results recorded in its final result
					// that were not yet added are attached first. The result's own StartOfTest is
					// used when the setup has no current start line.
					if (myTest.Results[myTest.Results.Count - 1].LineResults.Count > previousLineCount)
					{
						for (int i = previousLineCount; i < myTest.Results[myTest.Results.Count - 1].LineResults.Count; ++i)
						{
							AddLineResult(myTest.Id, myTest.Results[myTest.Results.Count - 1].LineResults[i], results.FirstOrDefault(c => !c.RunComplete && c.TestSetupOrConditionID == myTest.Id), (myTest.CurrentStartLine ?? myTest.Results[myTest.Results.Count - 1].StartOfTest));
						}
					}
					// Set back to zero so the line results of the next run are read from their
					// first entry.
					previousLineCount = 0;
					for (int i = previousResultCount; i < myTest.Results.Count; ++i)
					{
						TestResult result = myTest.Results[i];
						// Each new result is matched with the first open, non-aggregate row of
						// this setup.
						TestRunResultClass concernedResult = results.FirstOrDefault(c => !c.RunComplete && !c.IsAggregateRow && c.TestSetupOrConditionID == myTest.Id);
						if (concernedResult != null)
						{
							if (!result.TestWasReset && (plugin.GetService() as ITestService).IsTestRunResultFitToBeIncluded(plugin, myTest, result) && (double)result.GetTestTimeIncludingDay() > double.Epsilon)
							{
								// Clearing StartConditionMet lets the next start status open a new
								// row.
								StartConditionMet = false;
								concernedResult.GotResult(myTest, result, gridVm.ResultGridColumnsIncludingAddableTestBasedColumns);
								if (addingResultsToGrid)
								{
									(plugin.GetService() as ITestService).TestRunCompleted(plugin, myTest.Id, concernedResult);
								}
								else
								{
									(plugin.GetService() as ITestService).AdditionalConditionTestResultReceived(plugin, myTest.Id, concernedResult);
								}

								previousCompletedTestResult = concernedResult;
								//clear possibly accumilated reset results if any, becuse a good result is at hand towards this point now
								previousResettedTestResults.Clear();

								concernedResult.ValidateResult();
								if (addingResultsToGrid)
								{
									(plugin.GetService() as ITestService).TestRunValidated(plugin, myTest.Id, concernedResult);
									concernedResult.PropertyChanged += gridVm.TestResult_PropertyChanged;
									if (plugin.IsInOnlineMode && !plugin.IsReloadingLonely)
									{
                                        if (plugin.OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.LastOne)
                                        {
                                            // In LastOne mode, selections in all other grid areas
                                            // are cleared as well as the other selected rows in
                                            // this area; both lists are built before the
                                            // dispatcher call.
                                            var resultsstillSelected = plugin.ResultGridAreas.Where(c => c != gridVm).SelectMany(c => c.Results).Where(d=>d.IsSelected).ToList();
                                            var resultList = results.Where(c => c.IsSelected && c != concernedResult).ToList();
                                            Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                            {
                                                resultsstillSelected.ForEach(g => g.IsSelected = false);
                                                for (int u = 0; u < resultList.Count; ++u)
                                                {
                                                    resultList[u].IsSelected = false;
                                                }
                                            });
                                        }
                                        if(plugin.OnlineTestRunsCheckingMode != OnlineTestRunsCheckingMode.None)
                                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                        {
                                            // A completed row is selected when it is valid, or
                                            // whatever its validity in All mode.
                                            if (concernedResult.IsValid || plugin.OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.All)
                                                concernedResult.IsSelected = true;
                                        });
                                       
                                    }
								}
							}
							else
							{
								// Results that were reset, rejected by the service or had no
								// positive test time all land here. Only true resets are added to
								// the reset collections, while the others just leave the grid;
								// outside grid mode the row stays in results.
								concernedResult.GotResettedResult(result);
								this.TestRunWasReset(concernedResult);
								StartConditionMet = false;
								if (addingResultsToGrid)
								{
									Helper.ApplicationCurrentDispatcher.Invoke(() =>
									{
										concernedResult.IsSelected = false;
										results.Remove(concernedResult);

										if (result.TestWasReset)
										{
											resettedResults.Add(concernedResult);
											concernedResult.TestWasReset = true;
											previousResettedTestResults.Add(concernedResult);
										}
									});

								}
							}

						}
						else
						{
							// A result with no open row to receive it still ends the run state, so
							// the next start opens a fresh row.
							StartConditionMet = false;
						}
					}
					previousResultCount = myTest.Results.Count;

				}
			}
		}

		/// <summary>
		/// Reports a reset run to the service: in grid mode as a test-run reset, otherwise as an
		/// additional-condition reset, and only for TestSetup instances. It then drops the run's
		/// pending between first parts. The prefix includes the underscore, so resetting run 3
		/// removes "3_…" keys but not "13_…" keys.
		/// </summary>
		private void TestRunWasReset(TestRunResultClass testRun)
		{
			if (addingResultsToGrid)
			{
				(plugin.GetService() as ITestService).TestRunWasReset(plugin, testRun);
			}
			else
			{
				var ya = testSetup as TestSetup;
				if (ya != null)
				{
					(plugin.GetService() as ITestService).AdditionalConditionTestResultReset(plugin, ya.Id, testRun);
				}
			}

			if (betweenConditionResult1Stack != null)
				betweenConditionResult1Stack
					.Where(c => c.Key.StartsWith(testRun.Run + "_")).Select(d => d.Key)
					.ToList()
					.ForEach(c => betweenConditionResult1Stack.Remove(c));
		}

		/// <summary>
		/// Turns one line result of a setup into a line row of the given run, or into several rows
		/// when between spans close. Outside grid mode it only builds and adds a plain row. In grid
		/// mode the conditions named in the line's description decide whether a row is shown, kept
		/// silent or skipped, and whether between-span rows are added.
		/// </summary>
		private void AddLineResult(string testSetupID, LineResult lineResult, TestRunResultClass concernedResult, LineResult? startOfTest)
		{
            // The start line is recognised by equal UTC time including day, not by its
            // description.
            bool lineResultIsStartofTest = startOfTest.HasValue && startOfTest.Value.GetUtcTimeIncludingDay(this.session) == lineResult.GetUtcTimeIncludingDay(this.session);
            List<LineCondition> userDefinedLineConditionsForLineResult = null;

            if (concernedResult == null)
			{
				return;
			}
			// A line is skipped when the row already has one with the same test time, unless it
			// carries a between-part tag. Tagged lines must still reach the between pairing even
			// if they coincide with an existing line.
			if (concernedResult.LineResults.Any(c => c.TestConditionLineResult.TestTime == lineResult.TestTime && !(lineResult.Description?.Contains("1_") ?? false) && !(lineResult.Description?.Contains("2_") ?? false))) //last check to prevent data trigger (start/end/reset) that were valid long line results to be added when between type of custom conditions are present
			{
				return;
			}

            // For additional-condition managers no condition matching is done. Each line becomes a
            // row of the plugin's line type, chained to the row's last line result and notified to
            // the service, and only when results is not empty.
            if(!addingResultsToGrid)
            {
                if (results.Count > 0)
                {
                    TestRunLineResultBase nLineResult = (TestRunLineResultBase)Activator.CreateInstance(plugin.LineResultType);

                    nLineResult.GotResult(lineResult, plugin.LineResultGridColumns, null, concernedResult.LineResults.Count > 0 ? concernedResult.LineResults[concernedResult.LineResults.Count - 1].TestConditionLineResult : (LineResult?)null, concernedResult);
                    (plugin.GetService() as ITestService).AdditionalConditionLineResultReceived(plugin, testSetupID, concernedResult, nLineResult);

                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        concernedResult.LineResults.Add(nLineResult);
                    });
                }
                return;
            }


            // isJustMetricChannelBeingHidden marks lines that go to SilentLineResults instead of
            // the visible line list.
            bool isJustMetricChannelBeingHidden = false;
			var preDefinedConditionsMetAtTheLine = new List<PreDefinedLineCondition>();
			List<IEvaluatesToBoolean> correspondingConditions = new List<IEvaluatesToBoolean>();
			if (currentCondition != null)
			{
				if (currentCondition.PreDefinedLineConditionsToUse != null)
				{
					// Conditions are matched by their source description appearing after ": " or
					// "," in the line description, since one line can list several conditions.
					preDefinedConditionsMetAtTheLine.AddRange(currentCondition.PreDefinedLineConditionsToUse.Where(c => lineResult.Description.Contains(": " + c.LineCondition.GetSourceDescription(session)) || lineResult.Description.Contains("," + c.LineCondition.GetSourceDescription(session))));
					correspondingConditions.AddRange(preDefinedConditionsMetAtTheLine.Select(c => c.LineCondition));
					// A line met only by predefined conditions that are all marked hidden is kept
					// silent.
					if (preDefinedConditionsMetAtTheLine.Count > 0 && preDefinedConditionsMetAtTheLine.All(c => c.HideFromLineResultsGrid))
					{
						isJustMetricChannelBeingHidden = true;
					}
				}
			}

			if (gridVm.Parent.mySetting.Gates != null)
			{
				int coun0 = correspondingConditions.Count;
				// Any gate split condition named in the description also makes the line silent;
				// the count before and after shows whether one matched.
				correspondingConditions.AddRange(gridVm.Parent.mySetting.Gates.Select(d => d.SplitCondition).Where(f => f != null && lineResult.Description.Contains(": " + f.GetSourceDescription(session))));
                if(correspondingConditions.Count != coun0)
                { 
                    isJustMetricChannelBeingHidden = true; 
                }
			}
			bool doesntHaveColumn = false;
			if (currentCondition != null && currentCondition.LineConditionList != null)
			{
				var count0 = correspondingConditions.Count;
				correspondingConditions.AddRange(currentCondition.LineConditionList.Where(c => lineResult.Description.Contains(": " + c.GetSourceDescription(session)) || lineResult.Description.Contains("," + c.GetSourceDescription(session))));
				// A start-of-test line names no condition, so a speed line condition whose value
				// equals the start speed within 1e-4 is treated as met there.
				if (lineResult.Description.StartsWith("Start of Test", StringComparison.InvariantCultureIgnoreCase))
				{
					var t = currentCondition.LineConditionList.FirstOrDefault(c => c.Source is MelmevoChannel r && r.StandardChannel == VBoxChannel.Speed && Math.Abs(c.Value - (double)lineResult.SpeedKmh) < 1e-4);
					if (t != null && !correspondingConditions.Contains(t))
						correspondingConditions.Add(t);
				}
				// User-defined line conditions are those from the settings whose Id ends the
				// source description of a matched condition.
				userDefinedLineConditionsForLineResult = gridVm.Parent.mySetting.LineConditions.Where(d => correspondingConditions.Any(c => c.GetSourceDescription(session).EndsWith(d.Id.ToString()))).ToList();
				// When every matched condition is a user-defined condition shown in its own
				// column, the value already appears in that column and the line is kept silent.
				// Otherwise, when line conditions were matched beyond the hidden ones, the line is
				// shown again.
				if (correspondingConditions.Count > 0 && correspondingConditions.All(c => gridVm.Parent.mySetting.LineConditions.Any(d => d.InColumn && c.GetSourceDescription(session) == d.Id.ToString())))
				{
                    isJustMetricChannelBeingHidden = true;
				}
				else if (isJustMetricChannelBeingHidden && correspondingConditions.Count > count0)
				{
                    isJustMetricChannelBeingHidden = false;
				}
				// When some matched conditions have no user-defined entry, the line has no column
				// to show it in and gets a row of its own.
				doesntHaveColumn = userDefinedLineConditionsForLineResult.Count < correspondingConditions.Count;

			}
			else
			{
				/*as a main condition has been responsible for this, there is no reason to believe it could have a column in the results grid*/
				doesntHaveColumn = true;
			}

			if (results.Count > 0)
			{
				string conditionDescrption = string.Empty;
				foreach (IEvaluatesToBoolean cond in correspondingConditions)
				{
					conditionDescrption += cond.GetSourceDescription(session) + ",";
				}
				if (!string.IsNullOrEmpty(conditionDescrption))
				{
					// The trailing comma is removed, so conditions "A" and "B" give "A,B"; with no
					// conditions the description passed to the service is null.
					conditionDescrption = conditionDescrption.Substring(0, conditionDescrption.Length - 1);
				}
				else
				{
					conditionDescrption = null;
				}

                // Between pairing runs for every line that reaches this point, before the decision
                // to skip it, so first parts are stored even when no row is produced.
                bool isTheBetweenSecondConditionResult = ProcessBetweenLineConditions(userDefinedLineConditionsForLineResult, lineResult, concernedResult, startOfTest, out Dictionary<Guid, LineResult> betweenConditionStartLines);



                // A line that is not the start, has a column for every matched condition and
                // closes no between span adds no row; its values only appear in columns.
                if (!lineResultIsStartofTest && !doesntHaveColumn && !isTheBetweenSecondConditionResult)
                    return;//means result of conditions that aren't to be shown in columns

                // Passed to the grid so a column fed from a line that met several conditions can
                // be handled accordingly.
                bool hadMultipleConditions = correspondingConditions.Count > 1;
                // A regular row is created for the start line, for lines without columns, or when
                // a non-between user condition is met. When currentCondition is null the user list
                // is null, but doesntHaveColumn is then true and the null list is not reached.
                if (lineResultIsStartofTest || doesntHaveColumn || userDefinedLineConditionsForLineResult.Any(c => c.ConditionMode != TestConditionMode.Between))
                {
                    {
                        TestRunLineResultClass nLineResult = (TestRunLineResultClass)Activator.CreateInstance(typeof(TestRunLineResultClass));
                        // The row's previous line is the run's last line result, which GotResult
                        // receives as its previous line; for the first line it is null.
                        nLineResult.GotResult(lineResult, plugin.LineResultGridColumns, gridVm, concernedResult.LineResults.Count > 0 ? concernedResult.LineResults[concernedResult.LineResults.Count - 1].TestConditionLineResult : (LineResult?)null, concernedResult);
                        (plugin.GetService() as ITestService).LineResultReceived(plugin, concernedResult, nLineResult, conditionDescrption);
                        if (userDefinedLineConditionsForLineResult != null)
                        {

                            // Between conditions are left out here because each of them gets its
                            // own row below.
                            nLineResult.LineConditions = userDefinedLineConditionsForLineResult.Where(c => c.ConditionMode != TestConditionMode.Between).ToList();
                        }

                        if (!isJustMetricChannelBeingHidden)
                        {
                            Helper.ApplicationCurrentDispatcher.Invoke(() =>
                            {
                                if (lineResultIsStartofTest)
                                    nLineResult.MarkAsStartLine();
                                concernedResult.LineResults.Add(nLineResult);
                            });

                        }
                        else
                        {
                            // Silent rows are added directly, without the dispatcher, since
                            // SilentLineResults is not what the visible line list shows.
                            concernedResult.SilentLineResults.Add(nLineResult);
                        }
                        if (userDefinedLineConditionsForLineResult != null)
                        {
                            foreach (var ldd in userDefinedLineConditionsForLineResult.Where(c => c.ConditionMode != TestConditionMode.Between))
                            {
                                if (ldd.InColumn)
                                {
                                    gridVm.LineResultForUserDefinedDynamicLineConditionInColumnReceived(nLineResult, concernedResult, ldd, hadMultipleConditions);
                                }
                            }
                        }
                    }

                }
                // One extra row is made for each between condition that this line closes, with the
                // paired first part as its previous line, so the row spans from the first part to
                // this line.
                if (userDefinedLineConditionsForLineResult != null)
                {
					var t = new List<double>();
                    foreach (var ldd in userDefinedLineConditionsForLineResult.Where(c => c.ConditionMode == TestConditionMode.Between)) //handle seperately
                    {
                        if (betweenConditionStartLines.ContainsKey(ldd.Id))
                        {

                            TestRunLineResultClass nLineResult = (TestRunLineResultClass)Activator.CreateInstance(typeof(TestRunLineResultClass));
                            nLineResult.GotResult(lineResult, plugin.LineResultGridColumns, gridVm, betweenConditionStartLines[ldd.Id], concernedResult);
                            (plugin.GetService() as ITestService).LineResultReceived(plugin, concernedResult, nLineResult, conditionDescrption);
                            nLineResult.LineConditions = new List<LineCondition>() { ldd };
                            nLineResult.BetweenLineConditionPreviousLine = betweenConditionStartLines[ldd.Id];

							t.Add(betweenConditionStartLines[ldd.Id].GetUtcTimeIncludingDay(session));
                            if (!isJustMetricChannelBeingHidden)
                            {
                                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
									concernedResult.LineResults.Add(nLineResult);
								});

                            }
                            else
                            {
                                concernedResult.SilentLineResults.Add(nLineResult);
                            }
                            // Only between conditions set to show in a column push the row's
                            // values into the grid's dynamic column.
                            if (ldd.InColumn)
                            {
                                gridVm.LineResultForUserDefinedDynamicLineConditionInColumnReceived(nLineResult, concernedResult, ldd, hadMultipleConditions);
                            }


                        }
                    }
                }
            }
        }

	}

}
