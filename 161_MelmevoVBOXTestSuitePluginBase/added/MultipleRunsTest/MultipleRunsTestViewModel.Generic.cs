using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The view model of a test plug-in whose runs are found between a start and an end
    /// condition: it holds one result grid area per session, typed by the plug-in's run and line
    /// result classes. The grid columns are the run class's properties that carry a
    /// ResultColumnAttribute (those hidden by default can be added by the user).
    /// </summary>
    [DataContract]
    public abstract partial class MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass> : MultipleRunsTestViewModel
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        private ObservableCollection<ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>> resultGridAreas;
        private ObservableCollection<GridColumnInfo> gridColumns;
        private ObservableCollection<GridColumnInfo> lineResultGridColumns;
        private List<GridColumnInfo> mainColumnsAddableByUser;
        private List<GridColumnInfo> lineColumnsAddableByUser;
        private GridColumnInfo currentlySelectedColumn;
        private ResultGridAreaViewModel selectedGridSession;
        private List<AggregateMode> availableAggregateModes;
        private AggregateMode deltaAggregateMode;

        /// <summary>One grid area per session, in the order the sessions were added.</summary>
        public ObservableCollection<ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>> ResultGridAreas
        {
            get
            {
                if (resultGridAreas == null)
                {
                    resultGridAreas = new ObservableCollection<ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>>();
                }
                return resultGridAreas;
            }
        }

        /// <summary>The grid area of the session selected in the results.</summary>
        public ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass> SelectedGridArea => SelectedGridSession as ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>;

        public override GridColumnInfo CurrentlySelectedColumn
        {
            get => currentlySelectedColumn;
            set
            {
                if (currentlySelectedColumn != value)
                {
                    currentlySelectedColumn = value;
                    RaisePropertyChanged(nameof(CurrentlySelectedColumn));
                }
            }
        }

        internal override Type MainResultType => typeof(TestRunResultClass);

        internal override Type LineResultType => typeof(TestRunLineResultClass);

        internal override List<GridColumnInfo> TestBasedMainGridColumnsAddableByUser
        {
            get
            {
                EnsureColumns();
                return mainColumnsAddableByUser;
            }
        }

        internal override List<GridColumnInfo> TestBasedLineGridColumnsAddableByUser
        {
            get
            {
                EnsureColumns();
                return lineColumnsAddableByUser;
            }
        }

        /// <summary>Columns that the test's configuration adds to the results (none unless the plug-in says).</summary>
        protected virtual IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults => Enumerable.Empty<TestConfigBasedColumnInfo>();

        internal override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResultsMain => TestConfigBasedDynamicColumnsInTestResults ?? Enumerable.Empty<TestConfigBasedColumnInfo>();

        /// <summary>The channels that the test setups need: the plug-in's required test channels.</summary>
        public override Collection<MelmevoChannel> RequiredChannelsForTestSetup
        {
            get
            {
                var channels = ((ITestService)GetService()).GetRequiredChannelsForTest(this, null);
                return new Collection<MelmevoChannel>(channels ?? new List<MelmevoChannel>());
            }
        }

        public override List<AggregateMode> AvailableAggregateModes
        {
            get
            {
                if (availableAggregateModes == null)
                {
                    availableAggregateModes = Enum.GetValues(typeof(eAggregateMode)).Cast<eAggregateMode>()
                        .Select(c => new AggregateMode(c, c.LocalisedString()))
                        .ToList();
                }
                return availableAggregateModes;
            }
        }

        internal override AggregateMode DeltaAggregateMode
        {
            get
            {
                if (deltaAggregateMode == null)
                {
                    deltaAggregateMode = AvailableAggregateModes.FirstOrDefault(c => c.Mode == eAggregateMode.Delta);
                }
                return deltaAggregateMode;
            }
        }

        internal override ResultGridAreaViewModel MySelectedGridArea => SelectedGridSession;

        public override ObservableCollection<GridColumnInfo> GridColumns
        {
            get
            {
                EnsureColumns();
                return gridColumns;
            }
        }

        public override ObservableCollection<GridColumnInfo> LineResultGridColumns
        {
            get
            {
                EnsureColumns();
                return lineResultGridColumns;
            }
        }

        public override List<ResultGridAreaViewModel> ResultGrids => ResultGridAreas.Cast<ResultGridAreaViewModel>().ToList();

        public override ResultGridAreaViewModel SelectedGridSession
        {
            get => selectedGridSession;
            internal set
            {
                if (selectedGridSession != value)
                {
                    selectedGridSession = value;
                    RaisePropertyChanged(nameof(SelectedGridSession));
                    RaisePropertyChanged(nameof(SelectedGridArea));
                }
            }
        }

        /// <summary>Reports cover the selected session only, unless the plug-in says otherwise.</summary>
        protected internal override bool ReportOnAllSessions => false;

        protected internal override IEnumerable<LineInfo> LinesAsColumnModeInTestResult => Enumerable.Empty<LineInfo>();

        internal virtual bool IsMultiPartPlugin => false;

        /// <summary>Creates the grid area of a session.</summary>
        protected virtual ResultGridAreaViewModel CreateGridVMSession(PluginLevelSessionInfo session)
        {
            return new ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>(this, session);
        }

        /// <summary>Adds the grid area of a session and selects it.</summary>
        internal ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass> AddGridArea(PluginLevelSessionInfo session)
        {
            var grid = (ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>)CreateGridVMSession(session);
            ResultGridAreas.Add(grid);
            SelectedGridSession = grid;
            return grid;
        }

        internal override void AddEmptySessionForOnlineMode()
        {
            if (!ResultGridAreas.Any(c => c.IsEmpty))
            {
                AddGridArea(OnlineNoSessionPluginLevelSessionInfo);
            }
        }

        internal override void RemoveOnlineEmptyGrid()
        {
            foreach (var grid in ResultGridAreas.Where(c => c.IsEmpty).ToList())
            {
                ResultGridAreas.Remove(grid);
                grid.Dispose();
            }
            if (SelectedGridSession != null && !ResultGridAreas.Contains(SelectedGridSession))
            {
                SelectedGridSession = ResultGridAreas.FirstOrDefault();
            }
        }

        internal override void RefreshTestConfigBasedColumns()
        {
            gridColumns = null;
            mainColumnsAddableByUser = null;
            EnsureColumns();
            RaisePropertyChanged(nameof(GridColumns));
            RefreshMainResultColumnsInGrid?.Invoke();
        }

        protected override void RefreshLineResultsVisibility()
        {
            RaisePropertyChanged(nameof(LineResultGridColumns));
            RefreshLineResultColumnsInGrid?.Invoke();
        }

        /// <summary>
        /// Builds the columns from the result classes' properties that carry a ResultColumnAttribute,
        /// in the attribute's order: those hidden by default are offered to the user to add.
        /// </summary>
        private void EnsureColumns()
        {
            if (gridColumns == null || mainColumnsAddableByUser == null)
            {
                var main = ColumnsOf(typeof(TestRunResultClass));
                gridColumns = new ObservableCollection<GridColumnInfo>(main.Where(c => !c.ColumnAttribute.HideByDefault));
                mainColumnsAddableByUser = main.Where(c => c.ColumnAttribute.HideByDefault).ToList();
            }
            if (lineResultGridColumns == null || lineColumnsAddableByUser == null)
            {
                var line = ColumnsOf(typeof(TestRunLineResultClass));
                Func<GridColumnInfo, bool> hidden = c => c.ColumnAttribute.HideByDefault || (HideDescriptionColumnInLineResultGrid && c.BindingPropertyName == nameof(TestRunLineResultBase.DescriptionForDisplay));
                lineResultGridColumns = new ObservableCollection<GridColumnInfo>(line.Where(c => !hidden(c)));
                lineColumnsAddableByUser = line.Where(hidden).ToList();
            }
        }

        private List<GridColumnInfo> ColumnsOf(Type resultType)
        {
            var columns = new List<GridColumnInfo>();
            foreach (PropertyInfo property in resultType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.GetCustomAttribute(typeof(ResultColumnAttribute)) is ResultColumnAttribute column)
                {
                    var description = property.GetCustomAttribute(typeof(LocalizableDescriptionAttribute)) as LocalizableDescriptionAttribute;
                    var unit = property.GetCustomAttribute(typeof(UnitTypeAttribute)) as UnitTypeAttribute;
                    columns.Add(new GridColumnInfo(this, property.Name, unit?.UnitType ?? ParameterUnitType.None, property.PropertyType, column, description, false));
                }
            }
            return columns.OrderBy(c => c.ColumnAttribute.Order).ToList();
        }
    }
}
