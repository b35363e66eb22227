/*
 * Abstract view model base for multiple-run test plugins: it holds the result grid areas, column
 * lists and frequency distribution graphs, and supplies virtual defaults that derived plugins
 * override. The aggregate helpers read each result's value for a column by late binding, drop
 * nulls, convert the rest to double with invariant culture, and return the figure formatted
 * through the column's unit conversion. Selection-based members depend on SelectedGridSession and
 * MySelectedGridArea, which derived classes provide. Dispose disposes every grid area and then
 * empties the collection. ZoomToRunCommand is created lazily and zooms every graph to the selected
 * run's start and end times.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    [DataContract]
    public abstract partial class MultipleRunsTestViewModel : PluginViewModelBase
    {
        /// <summary>
        /// Included in data contract serialization and exposed unchanged through MathsColumns,
        /// whose setter has no side effects.
        /// </summary>
        [DataMember]
        private List<MathsColumn> mathsColumns;
        /// <summary>
        /// Backing field for HideLineResultGrid; it is serialized, while the visibility refresh
        /// happens only through the property setter.
        /// </summary>
        [DataMember]
        private bool hideLineResultGrid;
        internal const int MaxBufferSamples = 11;
        /// <summary>
        /// Hooks the view can assign to refresh its column sets; each stays null until assigned.
        /// </summary>
        internal Action RefreshMainResultColumnsInGrid;
        internal Action RefreshLineResultColumnsInGrid;
        internal Action RefreshFreqDistColumnsInGrid;
        /// <summary>
        /// Lazily filled by the FreqDistGraphVMs getter and reset through its internal setter.
        /// </summary>
        private List<FrequencyDistributionGraphViewModel> freqDistGraphVMs;



        /// <summary>
        /// Event that will be raised whenever the user selects a new tab in the Results section
        /// </summary>
        public event EventHandler SelectedSessionChanged;

        internal Action ScrollToEnd;
        internal object LastFewRecordssLock;
        public abstract GridColumnInfo CurrentlySelectedColumn { get; set; }
        internal double? LastUnconventionalGpsSampleUtcTimeIncludingDay { get; set; }
        internal Dictionary<int, ChannelsRecord> PreviousRecordUsedForFrequencyGathering { get; set; }
        internal List<ResultGridAreaViewModel> GridsLoadedTogetherInSingleLoad { get; set; }
        internal abstract List<GridColumnInfo> TestBasedMainGridColumnsAddableByUser { get; }
        internal abstract List<GridColumnInfo> TestBasedLineGridColumnsAddableByUser { get; }
        internal abstract IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResultsMain { get; }
        public abstract Collection<MelmevoChannel> RequiredChannelsForTestSetup { get; }

        internal abstract void AddEmptySessionForOnlineMode();
        internal abstract void RefreshTestConfigBasedColumns();
        internal abstract Type MainResultType { get; }
        public abstract List<AggregateMode> AvailableAggregateModes { get; }
        internal abstract Type LineResultType { get; }
        internal abstract ResultGridAreaViewModel MySelectedGridArea { get; }
        public abstract ObservableCollection<GridColumnInfo> GridColumns { get; }
        public abstract List<ResultGridAreaViewModel> ResultGrids { get; }
        internal abstract void RemoveOnlineEmptyGrid();
        protected abstract void RefreshLineResultsVisibility();
        protected internal abstract bool ReportOnAllSessions { get; }
        public abstract ObservableCollection<GridColumnInfo> LineResultGridColumns { get; }
        public abstract ResultGridAreaViewModel SelectedGridSession { get; internal set; }
        protected internal abstract IEnumerable<LineInfo> LinesAsColumnModeInTestResult { get; }
        internal abstract AggregateMode DeltaAggregateMode { get; }

        /// <summary>
        /// Runs once before the type is first used, so every derived plugin shares these values on
        /// the settings singleton: the std dev maximum is set to double.MaxValue and the full
        /// period duration to 0.5.
        /// </summary>
        static MultipleRunsTestViewModel()
        {
            ((CentrelineDeviationSettings)CentrelineDeviationSettings.Instance).FullPeriodStdDevMax = double.MaxValue;
            ((CentrelineDeviationSettings)CentrelineDeviationSettings.Instance).FullPeriodDurationSeconds = 0.5;
        }
        protected internal ObservableCollection<ResultGridAreaViewModel> ResultGridAreasInternal { get; set; }

        /// <summary>
        /// Sorts a copy of the selected tab's columns with GridColumnInfo's own comparison and
        /// writes Order 0, 1, 2 and so on in that sorted sequence. The grid's collection itself is
        /// not reordered; only the Order values change. With no selected session nothing happens.
        /// </summary>
        internal void RenumberMainColumnsByOrder()
        {
            var grid = SelectedGridSession;
            if (grid == null)
                return;

            var colsOfSelectedTab = grid.GridColumns.ToList();
            colsOfSelectedTab.Sort();
            var order = 0;
            foreach (var item in colsOfSelectedTab)
            {
                item.Order = order;
                order++;
            }

        }
        internal MultipleRunsTestViewModel()
            : base()
        {

        }
        /// <summary>
        /// Sets IsHighlighted to false on every result in the selected session; the grid selection
        /// is cleared only when the flag is true. With no selected session it does nothing.
        /// </summary>
        internal void ClearHighlights(bool clearHighlights = false)
        {
            if (SelectedGridSession != null)
            {
                if (clearHighlights)
                {
                    SelectedGridSession.ClearSelection();
                }
                foreach (TestRunResultBase item in SelectedGridSession.ResultItems)
                {
                    item.IsHighlighted = false;
                }
            }
        }
        /// <summary>
        /// A selected column takes priority: if one exists, its group alone decides the answer, and
        /// the selected cell is never checked even when the groups differ. A null or empty group
        /// always gives false.
        /// </summary>
        internal bool CurrenlySelectedColumnOrCellInSameGroup(string @group)
        {
            if (!string.IsNullOrEmpty(@group) && CurrentlySelectedColumn != null)
            {
                return CurrentlySelectedColumn.Group == @group;
            }
            else if (!string.IsNullOrEmpty(@group) && MySelectedGridArea != null && MySelectedGridArea.SelectedMainGridCell != null)
            {
                return MySelectedGridArea.SelectedMainGridCell.Col.Group == @group;
            }
            return false;
        }


        /// <summary>
        /// Each value is read twice, once to filter out nulls and once to convert. For example,
        /// values 2, null and 4 average to 3. The result is formatted as a float even for integer
        /// channels, because a mean can be fractional. If no result has a value, null is returned.
        /// </summary>
        protected internal object GetAverageValue(GridColumnInfo col, IEnumerable<TestRunResultBase> results)
        {
            var allValues = results.Where(d =>
            {
                var resultVal = d.GetLateBindingPropertyValue(col.BindingPropertyName);
                return resultVal != null;
            }).Select(c => Convert.ToDouble(c.GetLateBindingPropertyValue(col.BindingPropertyName), CultureInfo.InvariantCulture)).ToList();
            if (allValues.Count != 0)
            {
                return col.GetValueInCorrectUnitFormat(allValues.Average(), floatValueForIntegerChannel: true);
            }
            return null;
        }

        /// <summary>
        /// Works the same way as GetAverageValue, but the largest value keeps the channel's integer
        /// formatting, since it is one of the actual samples.
        /// </summary>
        protected internal object GetMaxValue(GridColumnInfo col, IEnumerable<TestRunResultBase> results)
        {
            var allValues = results.Where(d =>
            {
                var resultVal = d.GetLateBindingPropertyValue(col.BindingPropertyName);
                return resultVal != null;
            }).Select(c => Convert.ToDouble(c.GetLateBindingPropertyValue(col.BindingPropertyName), CultureInfo.InvariantCulture)).ToList();
            if (allValues.Count != 0)
            {
                return col.GetValueInCorrectUnitFormat(allValues.Max(), floatValueForIntegerChannel: false);
            }
            return null;
        }

        /// <summary>
        /// Raised with null event args, so handlers must not rely on the args parameter.
        /// </summary>
        protected void RaiseSelectedSessionChanged()
        {
            if (SelectedSessionChanged != null)
            {
                SelectedSessionChanged(this, null);
            }
        }
        /// <summary>
        /// Works the same way as GetMaxValue but takes the smallest non-null value; null when none
        /// exist.
        /// </summary>
        protected internal object GetMinValue(GridColumnInfo col, IEnumerable<TestRunResultBase> results)
        {
            var allValues = results.Where(d =>
            {
                var resultVal = d.GetLateBindingPropertyValue(col.BindingPropertyName);
                return resultVal != null;
            }).Select(c => Convert.ToDouble(c.GetLateBindingPropertyValue(col.BindingPropertyName), CultureInfo.InvariantCulture)).ToList();
            if (allValues.Count != 0)
            {
                return col.GetValueInCorrectUnitFormat(allValues.Min(), floatValueForIntegerChannel: false);
            }
            return null;
        }

        /// <summary>
        /// Works the same way as GetAverageValue but uses the StdDev extension on the values; float
        /// formatting is forced because a spread is rarely whole.
        /// </summary>
        protected internal object GetStdDevValue(GridColumnInfo col, IEnumerable<TestRunResultBase> results)
        {
            var allValues = results.Where(d =>
            {
                var resultVal = d.GetLateBindingPropertyValue(col.BindingPropertyName);
                return resultVal != null;
            }).Select(c => Convert.ToDouble(c.GetLateBindingPropertyValue(col.BindingPropertyName), CultureInfo.InvariantCulture)).ToList();
            if (allValues.Count != 0)
            {
                return col.GetValueInCorrectUnitFormat(allValues.StdDev(), floatValueForIntegerChannel: true);
            }
            return null;
        }

        /// <summary>
        /// Returns false by default; plugins that use SAE corrected distance override it.
        /// </summary>
        protected internal virtual bool SaeStandardCorrectedDistance
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Built once from the setting's frequency distributions, with one graph view model per
        /// distribution. If MySetting is null or has no distribution, the getter returns null and
        /// tries again on the next call. Setting the property to null forces a rebuild.
        /// </summary>
        public List<FrequencyDistributionGraphViewModel> FreqDistGraphVMs
        {
            get
            {
                if (this.freqDistGraphVMs == null)
                {
                    if (MySetting?.HasFrequencyDistrubution ?? false)
                    {
                        freqDistGraphVMs = MySetting.FrequencyDistributions.Select(c => new FrequencyDistributionGraphViewModel(this, c)).ToList();
                    }
                }
                return freqDistGraphVMs;
            }
            internal set { freqDistGraphVMs = value; }
        }

        /// <summary>
        /// Calls RefreshLineResultsVisibility only when the value actually changes, so assigning
        /// the same value again costs nothing.
        /// </summary>
        internal bool HideLineResultGrid
        {
            get { return hideLineResultGrid; }
            set
            {
                if (hideLineResultGrid != value)
                {
                    hideLineResultGrid = value;
                    RefreshLineResultsVisibility();
                }
            }
        }

        internal List<MathsColumn> MathsColumns
        {
            get { return mathsColumns; }
            set
            {
                mathsColumns = value;
            }
        }

        /// <summary>
        /// Returns false by default, so charts and maps cover every session unless a plugin
        /// overrides this.
        /// </summary>
        protected internal virtual bool DrawChartAndMapOnlyForSelectedSession
        {
            get
            {
                return false;
            }
        }

        protected internal virtual bool DrawChartAndMapOnlyForSelectedSessionAndCategory
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a default width of 200 for the result category tab buttons; plugins may override
        /// it.
        /// </summary>
        protected internal virtual double ResultCategoryTabButtonWidth
        {
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// this is used for SAE Acceleration and Deceleration test requirement for vehicle to 
        /// reach 97km/h do not check before this time
        /// </summary>
        public double LastTestStartedTimeIncludingDay { get; set; }

        internal bool CentreLineDeviationAtTestStartUpdated { get; set; }

        public Dictionary<int, List<ChannelsRecord>> LastFewRecords { get; set; }

        public virtual bool HasTxtExport
        {
            get { return true; }
        }


        /// <summary>
        /// Null means the plugin adds no countdown gauges of its own.
        /// </summary>
        protected internal virtual IEnumerable<CountDownGaugeInfo> PluginSpecificCountDownOnRunGauges => null;

        /// <summary>
        /// Null by default, meaning the plugin offers no result categories.
        /// </summary>
        public virtual IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get { return null; }
        }

        protected internal virtual OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode
        {
            get { return OnlineTestRunsCheckingMode.All; }
        }

        protected internal virtual OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode
        {
            get { return OfflineTestRunsCheckingMode.AllValidInWholeSessionMode; }
        }
        /// <summary>
        /// Offline this is always true. Online, it is false only when the checking mode is LastOne,
        /// All or AllValid, a grid area is selected, and at least one of its results is selected.
        /// For example, mode All with one selected row gives false, while NotNeeded always gives
        /// true. The property is sealed, so plugins change the outcome through
        /// OnlineTestRunsCheckingMode.
        /// </summary>
        protected internal sealed override bool RequiresGraphRefreshingOnSessionLoading
        {
            get
            {
                if (IsInOnlineMode)
                {
                    if (OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.NotNeeded)
                    {
                        return true;
                    }
                    else if (OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.LastOne ||
                        OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.All ||
                        OnlineTestRunsCheckingMode == OnlineTestRunsCheckingMode.AllValid)
                    {
                        if (MySelectedGridArea != null)
                        {
                            if (MySelectedGridArea.MyResults.Any(c => c.IsSelected))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Both mean methods default to arithmetic; plugins override them for other statistical
        /// accuracy averaging.
        /// </summary>
        public virtual eMeanCalculationMethod RunPairAverageMethodMethodForStatisticalAccuracy
        {
            get { return eMeanCalculationMethod.Arithmetic; }
        }
        public virtual eMeanCalculationMethod FinalAverageMethodMethodForStatisticalAccuracy
        {
            get { return eMeanCalculationMethod.Arithmetic; }
        }

        /// <summary>
        /// Base disposal runs first. Then each grid area is disposed and the collection is cleared,
        /// so no disposed area stays reachable through it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.ResultGridAreasInternal.ForEach(c => c.Dispose());
            ResultGridAreasInternal.Clear();
        }

        /// <summary>
        /// Created on first access to ZoomToRunCommand and reused afterwards.
        /// </summary>
        MelmevoCommand zoomToRunCommand;
        public MelmevoCommand ZoomToRunCommand
        {
            get
            {
                if (zoomToRunCommand == null)
                    zoomToRunCommand = new Core.Win.MelmevoCommand(OnZoomToRun, CanZoomToRun);
                return zoomToRunCommand;
            }
        }

        /// <summary>
        /// Enabled only for a selected non-aggregate row in the selected session, and only when the
        /// plugin has a graph and at least one graph view model exists.
        /// </summary>
        bool CanZoomToRun(object parameter) => SelectedGridSession?.SelectedMainResult != null && !SelectedGridSession.SelectedMainResult.IsAggregateRow && HasGraph && GraphVMCollection.Count > 0;

        /// <summary>
        /// Repeats the enable checks, because the command can be executed without CanExecute having
        /// been consulted. Every graph is then zoomed to the run's StartTime to EndTime window,
        /// keyed by its session.
        /// </summary>
        void OnZoomToRun(object parameter)
        {
            var mainResult = SelectedGridSession?.SelectedMainResult;
            if (mainResult == null || mainResult.IsAggregateRow)
                return;
            if (GraphVMCollection.Count == 0)
                return;

            foreach (var graph in GraphVMCollection)
            {
                graph.ZoomToTimeRange(this, mainResult.SessionKey, mainResult.StartTime, mainResult.EndTime);
            }

        }
    }
}
