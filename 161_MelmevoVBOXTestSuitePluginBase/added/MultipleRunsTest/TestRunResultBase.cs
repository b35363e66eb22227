using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// A results-grid row for one test run: the run that a test setup found between its start
    /// and end conditions (TestConditionResult), its number in the session, the line results
    /// within it and the aggregate rows (average, minimum...) under the runs. Fixed columns are
    /// the derived class's properties; user-added channel columns are resolved by name through
    /// the dynamic member lookup.
    /// </summary>
    public abstract partial class TestRunResultBase : DynamicObject, INotifyPropertyChanged, IDisposable, IGridResultRow
    {
        private readonly Guid id;
        private readonly Dictionary<string, object> dynamicValues = new Dictionary<string, object>();
        private bool isSelected;
        private bool isHighlighted;
        private bool runComplete;
        private bool isValid = true;
        private int run;
        private string category;
        protected ITestResult testConditionResult;

        protected TestRunResultBase()
        {
            id = Guid.NewGuid();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id => id;

        /// <summary>The grid area of the session the run belongs to.</summary>
        public ResultGridAreaViewModel Parent { get; set; }

        /// <summary>The plug-in of the run.</summary>
        public MultipleRunsTestViewModel Plugin => Parent?.Parent;

        public PluginLevelSessionInfo Session => Parent?.Session;

        public string SessionKey => Parent?.SessionKey;

        public string SessionName => Session?.SessionTitle;

        /// <summary>The number of the run in its session, from 1.</summary>
        [ResultColumn(0)]
        public int Run
        {
            get => run;
            set
            {
                run = value;
                OnPropertyChanged(nameof(Run));
            }
        }

        /// <summary>The id of the test setup (or additional condition) that found the run.</summary>
        public string TestSetupOrConditionID { get; set; }

        /// <summary>The run as the test setup measured it; null until the run is complete.</summary>
        public ITestResult TestConditionResult => testConditionResult;

        public TimeAlwaysInSeconds TimeSinceLastRun { get; set; }

        public DistanceMetres DistanceSinceLastRun { get; set; }

        public TimeSeconds StartTime => testConditionResult?.StartTime ?? (TimeSeconds)0;

        public TimeSeconds EndTime => testConditionResult?.EndTime ?? (TimeSeconds)0;

        public DistanceMetres StartDistance => testConditionResult?.StartOfTest.DistanceTravelled ?? (DistanceMetres)0;

        public DistanceMetres EndDistance => testConditionResult?.EndOfTest.DistanceTravelled ?? (DistanceMetres)0;

        public TimeSeconds? TestTime => testConditionResult?.TestTime;

        /// <summary>True once the run has reached its end condition.</summary>
        public bool RunComplete
        {
            get => runComplete;
            protected set
            {
                runComplete = value;
                OnPropertyChanged(nameof(RunComplete));
            }
        }

        /// <summary>True when the run was reset before it reached its end condition.</summary>
        public bool TestWasReset { get; set; }

        /// <summary>False when the run failed the test's validation.</summary>
        public bool IsValid
        {
            get => isValid;
            protected set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>The lines crossed within the run that are shown in the line results grid.</summary>
        public List<TestRunLineResultBase> LineResults { get; } = new List<TestRunLineResultBase>();

        /// <summary>The lines crossed within the run that are not shown.</summary>
        public List<TestRunLineResultBase> SilentLineResults { get; } = new List<TestRunLineResultBase>();

        /// <summary>The result category the run is in (a key of ResultCategoriesAvailable).</summary>
        public string Category
        {
            get => category;
            set
            {
                category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        public GridColumnInfo NotesColumn { get; set; }

        public Brush LineColor => FixedRegionColor.HasValue ? new SolidColorBrush(FixedRegionColor.Value) : Session?.Brush;

        public bool IsAverageFooterRow { get; set; }

        public bool IsMinFooterRow { get; set; }

        public bool IsMaxFooterRow { get; set; }

        public bool IsStdDevFooterRow { get; set; }

        public bool IsAccuracyFooterRow { get; set; }

        /// <summary>True for the rows that aggregate the runs (average, minimum, maximum, deviation, accuracy).</summary>
        public bool IsAggregateRow => IsAverageFooterRow || IsMinFooterRow || IsMaxFooterRow || IsStdDevFooterRow || IsAccuracyFooterRow;

        protected internal virtual bool IsGraphAndMapSynchronised { get; set; }

        /// <summary>Whether the run is selected (drawn in the graph and map, counted in aggregates).</summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    OnSelelectionChange();
                }
            }
        }

        public bool IsHighlighted
        {
            get => isHighlighted;
            set
            {
                isHighlighted = value;
                OnPropertyChanged(nameof(IsHighlighted));
            }
        }

        /// <summary>The run reached its end: its measures are taken from the test setup's result (the fixed columns first, then the plug-in's own).</summary>
        internal void GotResult(ITestSetup setup, ITestResult result, List<GridColumnInfo> columns)
        {
            testConditionResult = result;
            RunComplete = true;
            SetResultContentColumns(result);
            OnResultReceived(setup, result, columns);
            foreach (var column in columns.Where(c => c.UserAddedChannelBasedAggregateColumn))
            {
                OnPropertyChanged(column.BindingPropertyName);
            }
            OnPropertyChanged(nameof(StartTime));
            OnPropertyChanged(nameof(EndTime));
            OnPropertyChanged(nameof(TestTime));
        }

        /// <summary>The run was reset before its end: it keeps the result so far and is not complete.</summary>
        internal void GotResettedResult(ITestResult result)
        {
            testConditionResult = result;
            RunComplete = false;
            TestWasReset = true;
            OnPropertyChanged(nameof(TestWasReset));
        }

        /// <summary>Called when the run's result has been received, for the plug-in to compute its columns.</summary>
        protected virtual void OnResultReceived(ITestSetup setup, ITestResult result, List<GridColumnInfo> columns)
        {
            OnResultRecieved(setup, result);
        }

        /// <summary>The run is valid when the test setup found no validation error in it.</summary>
        protected internal virtual void ValidateResult()
        {
            failedColumns.Clear();
            OnValidateResult();
            IsValid = (testConditionResult == null || testConditionResult.ValidationErrors == null || testConditionResult.ValidationErrors.Count == 0) && failedColumns.Count == 0;
            PopulateValidationFailedColumns();
            OnAfterResultValidation();
        }

        /// <summary>Marks the columns whose values failed the validation; none unless the plug-in says.</summary>
        internal virtual void PopulateValidationFailedColumns()
        {
        }

        /// <summary>The caption of a fixed column of the run, from the resources (ResultColumn_ and the content).</summary>
        public virtual string GetColumnCaptionForColumnType(TestResultColumnContent content)
        {
            return Properties.Resources.ResourceManager.GetString("ResultColumn_" + content) ?? content.ToString();
        }

        /// <summary>The caption of a fixed column of the run's lines.</summary>
        public virtual string GetColumnCaptionForColumnType(LineResultColumnContent content)
        {
            return Properties.Resources.ResourceManager.GetString("LineResultColumn_" + content) ?? content.ToString();
        }

        /// <summary>The value of a column that no property of the run holds; the plug-in may compute it.</summary>
        protected internal virtual object GetLateBindingPropertyValue(string propertyName)
        {
            return dynamicValues.TryGetValue(propertyName, out object value) ? value : null;
        }

        /// <summary>The UTC time that a column's value stands for (where the cursor goes on the graph); by default the start of the run.</summary>
        public virtual double? GetUtcTimeForResultColumn(string propertyName)
        {
            return testConditionResult == null ? (double?)null : (double)testConditionResult.StartTime;
        }

        /// <summary>Lines the plug-in draws on the graph for the run; none by default.</summary>
        protected internal virtual IEnumerable<TestRunAdditionalChartDrawing> AdditionalChartDrawings(MelmevoChannel xChannel, MelmevoChannel yChannel, out bool suppressDefaultDrawing)
        {
            suppressDefaultDrawing = false;
            return Enumerable.Empty<TestRunAdditionalChartDrawing>();
        }

        /// <summary>A line of a user-defined line condition shown as a column: its value is kept under the condition's column.</summary>
        internal void LineConditionInColumnResultReceived(TestRunLineResultBase lineResult, LineCondition condition, bool hadMultipleConditions)
        {
            dynamicValues[condition.Id.ToString()] = lineResult;
            OnPropertyChanged(condition.Id.ToString());
        }

        internal void RefreshUnits()
        {
            foreach (var name in GetType().GetProperties().Select(p => p.Name))
            {
                OnPropertyChanged(name);
            }
        }

        internal void RefreshCategory()
        {
            OnPropertyChanged(nameof(Category));
        }

        internal void RefreshNotes()
        {
            if (NotesColumn != null)
            {
                OnPropertyChanged(NotesColumn.BindingPropertyName);
            }
        }

        /// <summary>Any binding name resolves: unknown names go to the late-bound values.</summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = GetDynamicPropertyValue(binder.Name);
            return true;
        }

        protected object GetDynamicPropertyValue(string name)
        {
            if (IsFailedColumnBackground(name))
            {
                return FailedColumnBrush;
            }
            var backgroundColumn = GetColumnOfBackground(name);
            var background = backgroundColumn != null ? GetBackroundColourOfColumn(backgroundColumn) : null;
            if (background != null)
            {
                return background;
            }
            return GetLateBindingPropertyValue(name);
        }

        /// <summary>The value of a column: the property it binds, or a late-bound value.</summary>
        public virtual object GetPropertyValue(GridColumnInfo column)
        {
            var property = GetType().GetProperty(column.BindingPropertyName);
            return property != null ? property.GetValue(this) : GetDynamicPropertyValue(column.BindingPropertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
        }
    }
}
