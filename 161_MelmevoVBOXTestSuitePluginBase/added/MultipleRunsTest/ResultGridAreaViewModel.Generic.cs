using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The results of one session in a multiple-runs test: its test runs, typed by the plug-in's
    /// run and line result classes. The session's samples are passed to one TestSetupManager per
    /// test setup that the plug-in's service gives (ITestService.AllTestSetups); the managers add
    /// the runs they find to Results, or to AdditionalConditionResults for supplementary
    /// conditions.
    /// </summary>
    public partial class ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass> : ResultGridAreaViewModel
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        private readonly MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass> parent;
        private readonly ObservableCollection<TestRunResultClass> results = new ObservableCollection<TestRunResultClass>();
        private readonly ObservableCollection<TestRunResultClass> additionalConditionResults = new ObservableCollection<TestRunResultClass>();
        private readonly Dictionary<string, List<GridColumnInfo>> inactiveCategoryDynamicColumns = new Dictionary<string, List<GridColumnInfo>>();
        private List<TestSetupManager<TestRunResultClass, TestRunLineResultClass>> testSetupManagers;
        private ListCollectionView resultsView;
        private bool isTitleInEditMode;
        private TestRunLineResultBase selectedLineResult;
        private MelmevoCommand mainGridExportCommand;
        private MelmevoCommand renameColumnCommand;
        private Melmevo.Core.Win.MelmevoCommand selectAllRunsCommand;
        private MelmevoCommand deSelectAllRunsCommand;

        public ResultGridAreaViewModel(MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass> parent, PluginLevelSessionInfo session)
        {
            this.parent = parent;
            sessionInfo = session;
        }

        /// <summary>The runs found in this session, in the order they were found.</summary>
        public ObservableCollection<TestRunResultClass> Results => results;

        /// <summary>The runs found by supplementary conditions; they are not shown in the grid.</summary>
        internal ObservableCollection<TestRunResultClass> AdditionalConditionResults => additionalConditionResults;

        public ObservableCollection<TestRunResultClass> ResultsCollection => results;

        /// <summary>The summary of the session's completed runs that the service gives.</summary>
        public string OverallTestSummary { get; private set; }

        /// <summary>The grid's columns and the columns of the test that the user may add.</summary>
        internal List<GridColumnInfo> ResultGridColumnsIncludingAddableTestBasedColumns
        {
            get
            {
                var columns = new List<GridColumnInfo>(GridColumns);
                var addable = parent.TestBasedMainGridColumnsAddableByUser;
                if (addable != null)
                {
                    columns.AddRange(addable.Where(c => !columns.Contains(c)));
                }
                return columns;
            }
        }

        public override MultipleRunsTestViewModel Parent => parent;

        internal override List<TestRunResultBase> MyResults => results.Cast<TestRunResultBase>().ToList();

        internal override ICollection ResultsAsObservableCollection => results;

        public override List<TestRunResultBase> ResultItems => results.Cast<TestRunResultBase>().ToList();

        public override List<GridColumnInfo> GridColumns => parent.GridColumns.ToList();

        public override Dictionary<string, List<GridColumnInfo>> InactiveCategoryDynamicColumns => inactiveCategoryDynamicColumns;

        public override ListCollectionView ResultsView
        {
            get
            {
                if (resultsView == null)
                {
                    resultsView = new ListCollectionView(results);
                }
                return resultsView;
            }
        }

        public override TestRunResultBase SelectedMainResult => ResultsView.CurrentItem as TestRunResultBase;

        public override bool CanEditTitle => !IsEmpty;

        public override bool IsTitleInEditMode
        {
            get => isTitleInEditMode;
            set
            {
                if (isTitleInEditMode != value)
                {
                    isTitleInEditMode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>True when all runs are selected, false when none is, null when some are.</summary>
        public override bool? IsAllRunsSelected
        {
            get
            {
                var runs = results.Where(c => !c.IsAggregateRow).ToList();
                if (runs.Count == 0 || runs.All(c => !c.IsSelected))
                {
                    return false;
                }
                return runs.All(c => c.IsSelected) ? true : (bool?)null;
            }
            set
            {
                bool select = value ?? false;
                foreach (var run in results.Where(c => !c.IsAggregateRow))
                {
                    run.IsSelected = select;
                }
                OnPropertyChanged();
            }
        }

        public override bool HasLineCondition => conditionsUsed != null && conditionsUsed.Any(c => c.HasUserDefinedLineConditionInTable || c.HasPreDefinedLineConditionInGrid);

        internal override bool SessionLoaded
        {
            get => sessionLoaded;
            set
            {
                if (sessionLoaded != value)
                {
                    sessionLoaded = value;
                    if (sessionLoaded)
                    {
                        OnSessionLoaded();
                        WhenSessionLoaded?.Invoke();
                    }
                    OnPropertyChanged();
                }
            }
        }

        public override SessionDataBase SessionData => sessionInfo?.SessionData;

        public override bool SessionDataInvalidForTestRun
        {
            get
            {
                if (sessionDataInvalidForTestRun == null)
                {
                    sessionDataInvalidForTestRun = !string.IsNullOrEmpty(SessionDataInvalidMessage);
                }
                return sessionDataInvalidForTestRun.Value;
            }
        }

        public override bool SessionDataInvalidForSave
        {
            get
            {
                if (sessionDataInvalidForSave == null)
                {
                    sessionDataInvalidForSave = !string.IsNullOrEmpty(SessionDataInvalidMessage);
                }
                return sessionDataInvalidForSave.Value;
            }
        }

        public override bool SessionDataInvalidForReport
        {
            get
            {
                if (sessionDataInvalidForReport == null)
                {
                    sessionDataInvalidForReport = !string.IsNullOrEmpty(SessionDataInvalidMessage);
                }
                return sessionDataInvalidForReport.Value;
            }
        }

        internal override string SessionDataInvalidMessage
        {
            get
            {
                if (sessionDataInvalidMessage == null)
                {
                    sessionDataInvalidMessage = SessionData?.ValidateMain(parent.MySetting, out bool allowToSave, out bool validForTest, out bool validForReport) ?? string.Empty;
                }
                return sessionDataInvalidMessage;
            }
        }

        public override MelmevoCommand MainGridExportCommand
        {
            get
            {
                if (mainGridExportCommand == null)
                {
                    // The parameter is the file name, or only the format ("csv", "txt") to be
                    // written beside the session's file.
                    mainGridExportCommand = new Melmevo.Core.Win.MelmevoCommand(
                        p =>
                        {
                            string target = p as string ?? "csv";
                            string extension = Path.HasExtension(target) ? Path.GetExtension(target).TrimStart('.') : target;
                            string fileName = Path.HasExtension(target) ? target : Path.ChangeExtension(sessionInfo?.Session?.CurrentFileName ?? SessionKey ?? "Results", extension);
                            ExportMainResultsTo(fileName, extension);
                        },
                        p => results.Count != 0);
                }
                return mainGridExportCommand;
            }
        }

        public override MelmevoCommand RenameColumnCommand
        {
            get
            {
                if (renameColumnCommand == null)
                {
                    renameColumnCommand = new Melmevo.Core.Win.MelmevoCommand(
                        p =>
                        {
                            parent.CurrentlySelectedColumn.IsInRenameMode = true;
                            parent.CurrentlySelectedColumn.FocusOnRenameEditor();
                        },
                        p => parent.CurrentlySelectedColumn != null);
                }
                return renameColumnCommand;
            }
        }

        public override Melmevo.Core.Win.MelmevoCommand SelectAllRunsCommand
        {
            get
            {
                if (selectAllRunsCommand == null)
                {
                    selectAllRunsCommand = new Melmevo.Core.Win.MelmevoCommand(p => IsAllRunsSelected = true, p => results.Count != 0);
                }
                return selectAllRunsCommand;
            }
        }

        public override MelmevoCommand DeSelectAllRunsCommand
        {
            get
            {
                if (deSelectAllRunsCommand == null)
                {
                    deSelectAllRunsCommand = new Melmevo.Core.Win.MelmevoCommand(p => IsAllRunsSelected = false, p => true);
                }
                return deSelectAllRunsCommand;
            }
        }

        /// <summary>The line result selected in the line results grid.</summary>
        public TestRunLineResultBase SelectedLineResult => selectedLineResult;

        public override void SetSelectedLineResult(TestRunLineResultBase value)
        {
            selectedLineResult = value;
            OnPropertyChanged(nameof(SelectedLineResult));
        }

        internal override void Clear()
        {
            results.Clear();
            additionalConditionResults.Clear();
            resettedResults.Clear();
            additionalConditionResettedResults.Clear();
            testSetupManagers = null;
            sessionLoaded = false;
            sessionDataInvalidForTestRun = null;
            sessionDataInvalidForReport = null;
            sessionDataInvalidForSave = null;
            sessionDataInvalidMessage = null;
            OnPropertyChanged(nameof(IsAllRunsSelected));
        }

        internal override void RefreshTitle()
        {
            OnPropertyChanged(nameof(Session));
            OnPropertyChanged(nameof(SessionKey));
        }

        internal override bool IsConditionHavingDistanceDelay(string conditionId)
        {
            var condition = conditionsUsed?.FirstOrDefault(c => c.Id == conditionId);
            return condition != null && condition.DistanceFromStartConditionToStartOfTest > 0;
        }

        internal override void RefreshOverallTestSummaryText()
        {
            var completed = results.Where(c => c.RunComplete && !c.IsAggregateRow).Cast<TestRunResultBase>().ToList();
            OverallTestSummary = ((ITestService)parent.GetService()).OverallTestSummary(parent, SessionKey, SessionData, completed);
            OnPropertyChanged(nameof(OverallTestSummary));
        }

        internal override List<TestConditionBase> GetConditions()
        {
            return conditionsUsed;
        }

        internal override void AdditionalConditionTestResultReceived(string ConditionID, TestRunResultBase testResult)
        {
            ((ITestService)parent.GetService()).AdditionalConditionTestResultReceived(parent, ConditionID, testResult);
        }

        protected override void ResetCategoryModes()
        {
            foreach (var result in results)
            {
                result.RefreshCategory();
            }
            ResultsView.Refresh();
        }

        /// <summary>Runs hidden by the filter are unselected, so that only what is seen is selected.</summary>
        protected override void UnSelectFilteredRuns()
        {
            var visible = new HashSet<object>(ResultsView.Cast<object>());
            foreach (var run in results.Where(c => c.IsSelected && !visible.Contains(c)))
            {
                run.IsSelected = false;
            }
        }

        protected override void CategoryChanged(string oldCategory)
        {
            ((ITestService)parent.GetService()).TestResultCategoryChanged(parent, oldCategory);
            ResultsView.Refresh();
        }

        internal override void RefreshUnits()
        {
            foreach (var result in results)
            {
                result.RefreshUnits();
            }
        }

        internal override void ClearSelection()
        {
            IsAllRunsSelected = false;
        }

        internal override void RefreshIsAllRunsSelected()
        {
            OnPropertyChanged(nameof(IsAllRunsSelected));
        }

        /// <summary>Writes the grid's visible columns and the runs, one per line, comma or tab separated.</summary>
        public override void ExportMainResultsTo(string fileName, string extension)
        {
            var columns = GridColumns.Where(c => c.Visible).OrderBy(c => c.Order).ToList();
            WriteRows(fileName, extension, columns, results.Cast<IGridResultRow>());
        }

        /// <summary>Writes the line results of the runs, with the line grid's visible columns.</summary>
        public override void ExportInterimLineResultsTo(string fileName, string extension)
        {
            var columns = parent.LineResultGridColumns.Where(c => c.Visible).OrderBy(c => c.Order).ToList();
            WriteRows(fileName, extension, columns, results.SelectMany(c => c.LineResults).Cast<IGridResultRow>());
        }

        private static void WriteRows(string fileName, string extension, List<GridColumnInfo> columns, IEnumerable<IGridResultRow> rows)
        {
            string separator = string.Equals(extension?.TrimStart('.'), "txt", StringComparison.OrdinalIgnoreCase) ? "\t" : ",";
            var text = new StringBuilder();
            text.AppendLine(string.Join(separator, columns.Select(c => c.Caption)));
            foreach (var row in rows)
            {
                text.AppendLine(string.Join(separator, columns.Select(c => Convert.ToString(row.GetPropertyValue(c), CultureInfo.InvariantCulture))));
            }
            File.WriteAllText(fileName, text.ToString());
        }

        protected override bool CanEditSession(object prm)
        {
            return SessionData != null && !IsEmpty;
        }

        protected override void EditSession(object prm)
        {
            // The session's data is edited in its dialog; an accepted edit re-validates it.
            if (Melmevo.WPF.Utilities.DialogService.MyInstance.ShowDialog(parent, new SessionDataViewModel(SessionData)) == true)
            {
                RefreshDataValidationBindings();
            }
        }

        /// <summary>
        /// Passes the sample at index of the buffer to each test setup of the session; the setups
        /// are asked of the plug-in's service on the first sample.
        /// </summary>
        protected override void TestSetupProcess(List<GNSSGroupChannelsRecord> bufferedSamples, int index, SessionBase session, bool lastSampleInSession = false)
        {
            if (testSetupManagers == null)
            {
                CreateTestSetupManagers(session);
            }
            processingSamples = (bufferedSamples, index);
            foreach (var manager in testSetupManagers.ToList())
            {
                manager.ProcessData(bufferedSamples, index, lastSampleInSession);
            }
            processingSamples = null;
        }

        private void CreateTestSetupManagers(SessionBase session)
        {
            conditionsUsed = new List<TestConditionBase>();
            testSetupManagers = new List<TestSetupManager<TestRunResultClass, TestRunLineResultClass>>();
            var setups = ((ITestService)parent.GetService()).AllTestSetups(parent, session, SessionData, conditionsUsed) ?? new List<ITestSetup>();
            for (int i = 0; i < setups.Count; i++)
            {
                // The service lists one condition per setup, in the same order; a supplementary
                // condition's runs are kept apart from the grid.
                TestConditionBase condition = i < conditionsUsed.Count ? conditionsUsed[i] : null;
                bool addingResultsToGrid = condition == null || !condition.SupplementaryTestCondition;
                testSetupManagers.Add(new TestSetupManager<TestRunResultClass, TestRunLineResultClass>(parent, setups[i], condition, this, addingResultsToGrid, condition != null && condition.ValidationRegion));
            }
        }

        /// <summary>
        /// The sample form of Process: the sample five places into the buffer (or the last of a
        /// shorter buffer) is passed to the session's test setups.
        /// </summary>
        internal virtual void Process(Collection<Melmevo.FileRoutines.Sample> bufferedSamples, out Melmevo.FileRoutines.Sample sampleProcessed, int overrideIndex = -1, bool lastSampleInSession = false)
        {
            sampleProcessed = null;
            if (SessionLoaded || !TestUsed || bufferedSamples.Count == 0)
            {
                return;
            }
            int index = overrideIndex == -1 ? (bufferedSamples.Count <= 5 ? bufferedSamples.Count - 1 : 5) : overrideIndex;
            TestSetupProcess<TestPartResultBase>(bufferedSamples, index, lastSampleInSession);
            sampleProcessed = bufferedSamples[index];
        }

        /// <summary>Passes the samples to each test setup of the session, whose parts are of TPart.</summary>
        protected void TestSetupProcess<TPart>(Collection<Melmevo.FileRoutines.Sample> bufferedSamples, int index, bool lastSampleInSession)
            where TPart : TestPartResultBase
        {
            var session = sessionInfo?.Session;
            if (session == null)
            {
                return;
            }
            if (testSetupManagers == null)
            {
                CreateTestSetupManagers(session);
            }
            foreach (var manager in testSetupManagers)
            {
                manager.Setup.ProcessData(session.Type, session.GpsLatency ?? 0, bufferedSamples, session.LogRate, index);
            }
        }

        internal override void AddNewDynamicTest(DynamicTestCondition condition, ITestSetup testSetup)
        {
            if (testSetupManagers == null)
            {
                testSetupManagers = new List<TestSetupManager<TestRunResultClass, TestRunLineResultClass>>();
            }
            testSetupManagers.Add(new TestSetupManager<TestRunResultClass, TestRunLineResultClass>(parent, testSetup, null, this, false, false)
            {
                DynamicTestLife = condition.AutoRemoveMode,
            });
        }

        /// <summary>A run has started: the view shows it and the summary is refreshed.</summary>
        internal void TestRunInitiated(string testSetupId, TestRunResultClass testRun, LineResult? startLine)
        {
            RefreshIsAllRunsSelected();
            OnPropertyChanged(nameof(ResultsView));
        }

        /// <summary>A run's selection or values changed: the selection state and the summary follow.</summary>
        internal void TestResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TestRunResultBase.IsSelected))
            {
                RefreshIsAllRunsSelected();
            }
            else
            {
                RefreshOverallTestSummaryText();
            }
        }

        /// <summary>
        /// A line of a user-defined line condition shown as a column of the run: its value goes
        /// to the run's dynamic column of that condition.
        /// </summary>
        internal void LineResultForUserDefinedDynamicLineConditionInColumnReceived(TestRunLineResultBase lineResult, TestRunResultClass testRun, LineCondition condition, bool hadMultipleConditions)
        {
            testRun.LineConditionInColumnResultReceived(lineResult, condition, hadMultipleConditions);
        }
    }
}
