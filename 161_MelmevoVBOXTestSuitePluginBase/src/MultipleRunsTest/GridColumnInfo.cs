/*
 * Describes one column of the multi-run results grid and builds its WPF DataGridColumn. A column
 * is either property-based (property name, unit type, result-column attribute) or channel-based (a
 * channel plus an aggregate mode). Line-condition columns also track which session, run and UTC
 * time each line result came from. GetGridColumn creates and caches the grid column once.
 * RefreshGridColumn and RefreshGridStyle rebuild its header and cell styles when selection,
 * grouping, rename mode or neighbours change. Culture messages from WeakReferenceMessenger
 * recompute captions. OnDeserialized rebuilds state that the data contract does not persist.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    using System;
    using System.Windows.Data;
    using Melmevo.Core;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Windows;
    using Melmevo.DataSource;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase.Properties;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using Melmevo.Charts;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Melmevo.Core.Win;
    using System.Windows.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using Melmevo.MathsChannel;
    using Melmevo.Maths;



    /// <summary>
    /// The data contract persists the caption, channel, mode, order and flags. Runtime links such
    /// as the parent view model, grid column, neighbours and selection are not persisted and must
    /// be restored after loading.
    /// </summary>
    [DataContract]
    public class GridColumnInfo : IComparable<GridColumnInfo>, INotifyPropertyChanged, ICloneable, IChannelDropDownItem, IChannelOrganiserItem
    {
        #region Constructors
        /// <summary>
        /// Ids of rows whose cells are selected in this column in multi-select mode. GetCellStyle
        /// adds a thicker-border trigger for each Id. It is not a data member, so OnDeserialized
        /// recreates it: the data contract serializer does not run field initialisers.
        /// </summary>
        List<Guid> cellsSelectedInthisColumnInMultiSelectMode = new List<Guid>();
        /// <summary>
        /// Appended to the binding property name to form the row property that supplies a cell's
        /// background brush.
        /// </summary>
        const string BackgroundSuffix = "_Background";
        /// <summary>
        /// Appended to the binding property name to form the row property that supplies a cell's
        /// foreground brush.
        /// </summary>
        const string ForegroundSuffix = "_Foreground";
        /// <summary>
        /// Property name of the first grid column. GetGridColumn, GetCaptionHeader and GetCellStyle
        /// give this column its own template, a select-all checkbox and non-focusable cells.
        /// </summary>
        internal const string RunColumnPropertyName = "Run";
        /// <summary>
        /// Leading text of the binding and colour property names of channel-based columns. It keeps
        /// them apart from plain property names.
        /// </summary>
        internal const string DynamicColumnPrefix = "Dynamic_";
        /// <summary>
        /// The cell style binds a DataTrigger to BindingPropertyName plus this suffix. A false
        /// value paints the cell red.
        /// </summary>
        public const string IsInThresholdPropertySuffix = "_IsInThreshold";
        /// <summary>
        /// Wraps a non-zero gauge group id in a channel column's property name. For example,
        /// channel "Speed" in group 2 becomes "Speed###2###".
        /// </summary>
        internal const string ChannelGroupStartFinish = "###";
        /// <summary>
        /// Source of IsRemovable, Order, FixedUnitName and the notes content flags for
        /// property-based columns. The channel-based Initialise never sets it, so GetGridColumn
        /// checks it for null.
        /// </summary>
        private ResultColumnAttribute resultColumnAttr;
        [DataMember]
        private string description;
        [DataMember]
        private bool isDynamicColumn;
        [DataMember]
        private bool userAddedChannelBasedAggregateColumnColumn;
        /// <summary>
        /// Nullable so that OnDeserialized can tell a value that was never persisted from a stored
        /// false. A missing value falls back to the user-added flag.
        /// </summary>
        [DataMember]
        private bool? isRemovable = null;
        /// <summary>
        /// A non-empty expression makes IsMathsColumn true.
        /// </summary>
        [DataMember]
        private string mathematicalExpression = null;
        [DataMember]
        private ParameterUnitType unitType;      
        /// <summary>
        /// Not persisted. GetGridColumn uses it to choose a checkbox column for bool and bool?
        /// properties.
        /// </summary>
        private Type propertyType;
        [DataMember]
        private string fixedUnit;
        /// <summary>
        /// For channel-based columns, ApplyChannelAndModeForDynamicColumn overwrites this with a
        /// name derived from the channel. It is the base of BindingPropertyName.
        /// </summary>
        [DataMember]
        private string propertyname;


        /// <summary>
        /// The caption of the column.
        /// </summary>
        [DataMember]
        private string captionWithoutUnit;

        /// <summary>
        /// Rebuilt on the UI dispatcher each time a normal header is built. Caption reads its Html
        /// when it exists.
        /// </summary>
        private UnitText captionControl;
        /// <summary>
        /// The channel caption, plus the validation region name in parentheses when a region key is
        /// set. It excludes the aggregate mode suffix that captionWithoutUnit adds.
        /// </summary>
        [DataMember]
        private string captionWithoutUnitAndAggregate;
        /// <summary>
        /// Set only for channel-based columns. Clone uses its presence to pick the channel
        /// constructor.
        /// </summary>
        [DataMember]
        private ChannelInfo channel;
        /// <summary>
        /// A non-null value switches BindingPropertyName from the plain property name to the
        /// composed dynamic name.
        /// </summary>
        [DataMember]
        private AggregateMode aggregateMode;
        [DataMember]
        private bool testConfigBasedColumn;
        /// <summary>
        /// When set, it is appended to the binding name, and its region name is appended to the
        /// caption.
        /// </summary>
        [DataMember]
        private string validationRegionKey;

        /// <summary>
        /// The line condition whose ResultColumnsList this column keeps in step with its line
        /// channel and mode.
        /// </summary>
        private LineCondition correspondingUserDefinedLineCondition;
        private MultipleRunsTestViewModel parentPlugin;
        private ResourceMapper resourceMapper;
        private LocalizableDescriptionAttribute descriptionAttribute;
        /// <summary>
        /// Stored apart from the grid column so that each GetGridColumn call reapplies it.
        /// </summary>
        private ListSortDirection? sortDirection = null;
        /// <summary>
        /// Created once by GetGridColumn and reused. Visible, sorting, rename mode and the refresh
        /// methods all act on this instance.
        /// </summary>
        private DataGridColumn gridColumn;
        private CheckBox selectAllCheckBox;
        private Button closeButton;
        private bool isSelected = false;
        [DataMember]
        private bool lineResultColumn;
        /// <summary>
        /// Persisted display position. Zero counts as unset: OrderUsedToSort falls back to
        /// originalOrder, and the refresh methods skip restyling.
        /// </summary>
        [DataMember]
        private int order;
        /// <summary>
        /// Position given at construction, or the persisted order after loading. Used when order is
        /// zero.
        /// </summary>
        private double originalOrder;
        /// <summary>
        /// Set by OnDeserialized so that a later Initialise keeps the persisted order instead of
        /// the constructor's.
        /// </summary>
        private bool fromPersistence;
        private string backgroundColourPropertyName;
        private string foregroundColourPropertyName;
        private bool isNotesColumn;
        private string lineResultChannelCaption;
        /// <summary>
        /// The line-condition channel. When it is non-null, the column is a line-condition based
        /// test result column, and its caption and unit come from this channel.
        /// </summary>
        private ChannelInfo testResultColumnChannelForUserDefinedLineCondition = null;
        /// <summary>
        /// Non-null marks a "between" column.
        /// TestResultColumnAggregateModeForUserDefinedLineCondition reports Value when it is null.
        /// </summary>
        private AggregateMode testResultColumnModeForUserDefinedLineCondition = null;
        /// <summary>
        /// One entry per line result, holding session key, run, line result id, UTC time, result
        /// channel key and mode. It is null for columns without a line-condition channel, and every
        /// lookup treats null as empty.
        /// </summary>
        private List<(string, int, string, double, string, eAggregateMode)> listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn;
        [DataMember]
        private string customColumnCaption;
        /// <summary>
        /// Group name. Adjacent columns with the same group are drawn as one box with a green
        /// border while the group is selected.
        /// </summary>
        private string group;
        private bool isInRenameMode = false;
        /// <summary>
        /// Neighbouring column used for the same-group checks that decide which border edges are
        /// drawn.
        /// </summary>
        private GridColumnInfo leftColumn;
        private GridColumnInfo rightColumn;
        private bool isSingleCellInColumnSelected = false;
        /// <summary>
        /// Stays true once the column has been selected, so the header can tell a previously
        /// selected column from one never selected.
        /// </summary>
        private bool isSelectedOnce;
        private Melmevo.Core.MelmevoCommand sortAscendingCommand;
        private Melmevo.Core.MelmevoCommand sortDescendingCommand;
        private Melmevo.Core.MelmevoCommand changeAggregateModeCommand;

        /// <summary>
        /// Property-based column whose caption comes from a localisable description attribute. It
        /// has no line result or line condition.
        /// </summary>
        public GridColumnInfo(MultipleRunsTestViewModel parentPlugin, string propertyName, ParameterUnitType unitType, Type propertyType, ResultColumnAttribute resultColumn,
            LocalizableDescriptionAttribute descriptionAttribute, bool testConfigBasedColumn)
        {
            this.Initialise(parentPlugin, propertyName, unitType, propertyType, resultColumn, null, descriptionAttribute, testConfigBasedColumn, false, null, null, null, null);
        }

        /// <summary>
        /// Property-based column with a description attribute that may be a line result column. The
        /// line-condition channel and mode are optional.
        /// </summary>
        public GridColumnInfo(MultipleRunsTestViewModel parentPlugin, string propertyName, ParameterUnitType unitType, Type propertyType, ResultColumnAttribute resultColumn,
            LocalizableDescriptionAttribute descriptionAttribute, bool testConfigBasedColumn, bool lineResultColumn, ChannelInfo testResultColumnChannelForUserDefinedLineCondition, AggregateMode testResultColumnModeForUserDefinedLineCondition)
        {
            this.Initialise(parentPlugin, propertyName, unitType, propertyType, resultColumn, null, descriptionAttribute, testConfigBasedColumn, lineResultColumn, testResultColumnChannelForUserDefinedLineCondition, testResultColumnModeForUserDefinedLineCondition, null, null);
        }

        /// <summary>
        /// Property-based column whose caption comes from a resource mapper.
        /// </summary>
        public GridColumnInfo(MultipleRunsTestViewModel parentPlugin, string propertyName, ParameterUnitType unitType, Type propertyType, ResultColumnAttribute resultColumn,
            ResourceMapper resourceMapper, bool testConfigBasedColumn)
        {
            this.Initialise(parentPlugin, propertyName, unitType, propertyType, resultColumn, resourceMapper, null, testConfigBasedColumn, false, null, null, null, null);
        }

        /// <summary>
        /// Property-based column with a resource mapper and every line-condition input, including
        /// the line condition to keep in sync and a maths expression. Clone uses this constructor.
        /// </summary>
        public GridColumnInfo(MultipleRunsTestViewModel parentPlugin, string propertyName, ParameterUnitType unitType, Type propertyType, ResultColumnAttribute resultColumn,
            ResourceMapper resourceMapper, bool testConfigBasedColumn, bool lineResultColumn, ChannelInfo testResultColumnChannelForUserDefinedLineCondition, AggregateMode testResultColumnModeForUserDefinedLineCondition
            , LineCondition correspondingLineCondition, string mathematicalExpression)
        {
            this.Initialise(parentPlugin, propertyName, unitType, propertyType, resultColumn, resourceMapper, null, testConfigBasedColumn, lineResultColumn, testResultColumnChannelForUserDefinedLineCondition, testResultColumnModeForUserDefinedLineCondition, correspondingLineCondition, mathematicalExpression);
        }

        /// <summary>
        /// Channel-based aggregate column. Both the channel and the mode are dereferenced during
        /// initialisation, so neither may be null.
        /// </summary>
        public GridColumnInfo(MultipleRunsTestViewModel parentPlugin, ChannelInfo channel, double originalOrder, AggregateMode defaultMode, bool configBasedColumn, bool isRemovable, string validationRegionKey, bool lineResultColumn = false)
        {
            this.Initialise(parentPlugin, channel, originalOrder, defaultMode, configBasedColumn, isRemovable, lineResultColumn, validationRegionKey);
        }

        /// <summary>
        /// Sets up a property-based column. resultColumn must be non-null because its IsRemovable,
        /// Order and FixedUnitName are read. The caption comes from the mapper text, then the
        /// attribute description, then the property name. Both culture handlers are registered
        /// again on each call.
        /// </summary>
        internal void Initialise(MultipleRunsTestViewModel parentPlugin, string propertyName, ParameterUnitType unitType, Type propertyType, ResultColumnAttribute resultColumn,
            ResourceMapper descriptionMapper, LocalizableDescriptionAttribute descriptionAttribute, bool testConfigBasedColumn, bool lineResultColumn, ChannelInfo testResultColumnChannelForUserDefinedLineCondition,
            AggregateMode testResultColumnModeForUserDefinedLineCondition, LineCondition correspondingLineCondition, string mathematicalExpression)
        {
            this.parentPlugin = parentPlugin;
            this.lineResultColumn = lineResultColumn;
            this.resultColumnAttr = resultColumn;
            this.isRemovable = resultColumn.IsRemovable;
            this.mathematicalExpression = mathematicalExpression;
            // After deserialisation, the persisted order already sits in originalOrder and must
            // not be replaced by the attribute order.
            if (!fromPersistence)
            {
                originalOrder = resultColumn.Order;
            }
            this.userAddedChannelBasedAggregateColumnColumn = false;
            this.resourceMapper = descriptionMapper;
            this.descriptionAttribute = descriptionAttribute;
            if (descriptionMapper != null)
            {
                this.description = descriptionMapper.Text;
            }
            else if (this.descriptionAttribute != null)
            {
                this.description = descriptionAttribute.Description;
            }
            // Built from the raw property name. For example, "Notes" gives "Notes_Background" and
            // "Notes_Foreground".
            this.backgroundColourPropertyName = propertyName + BackgroundSuffix;
            this.foregroundColourPropertyName = propertyName + ForegroundSuffix;
            // For line-condition columns, order is taken from originalOrder by truncation (12.7
            // becomes 12). The mode is stored before ApplyChannelForLineConditionColumn runs, so
            // IsBetweenColumn is already true there.
            if (testResultColumnChannelForUserDefinedLineCondition != null)
            {
                this.order = (int)this.originalOrder;
                this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn = new List<(string, int, string,double, string, eAggregateMode)>();
                this.testResultColumnModeForUserDefinedLineCondition = testResultColumnModeForUserDefinedLineCondition;
            }
            if (descriptionMapper != null || descriptionAttribute != null)
            {
                this.captionWithoutUnit = this.description;
            }
            else
            {
                this.captionWithoutUnit = propertyName;
            }
            // WeakReferenceMessenger refuses a second registration of the same recipient for one
            // message type, so any earlier handler is removed first.
            WeakReferenceMessenger.Default.Unregister<CultureChangedForReportMessage>(this);
            WeakReferenceMessenger.Default.Unregister<UICultureChangedMessage>(this);
            // The handler captures the constructor's mapper and attribute, not the current fields.
            // It re-reads the localised text, clearing the attribute cache so the new culture is
            // used. It then raises the caption notifications and PopulateCaptionControl.
            WeakReferenceMessenger.Default.Register<CultureChangedForReportMessage>(this, (o, message) =>
            {
                if (descriptionMapper != null || descriptionAttribute != null)
                {
                    if (descriptionMapper != null)
                    {
                        this.captionWithoutUnit = descriptionMapper.Text;
                    }
                    else
                    {
                        descriptionAttribute.ClearCache();
                        this.captionWithoutUnit = descriptionAttribute.Description;
                    }
                    this.description = captionWithoutUnit;
                    this.PropertyChanged.Raise(this, "OriginalCaptionWithoutUnit");
                    this.PropertyChanged.Raise(this, "ColumnCaptionWithoutUnit");
                    this.PropertyChanged.Raise(this, "Caption");
                    this.PopulateCaptionControl();
                }
            });

            // Same refresh as the report culture handler, run when the UI culture changes.
            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, (o, message) =>
            {
                if (descriptionMapper != null || descriptionAttribute != null)
                {
                    if (descriptionMapper != null)
                    {
                        this.captionWithoutUnit = descriptionMapper.Text;
                    }
                    else
                    {
                        descriptionAttribute.ClearCache();
                        this.captionWithoutUnit = descriptionAttribute.Description;
                    }
                    this.description = captionWithoutUnit;
                    this.PropertyChanged.Raise(this, "OriginalCaptionWithoutUnit");
                    this.PropertyChanged.Raise(this, "ColumnCaptionWithoutUnit");
                    this.PropertyChanged.Raise(this, "Caption");
                    this.PopulateCaptionControl();
                }
            });

            this.propertyname = propertyName;
            this.unitType = unitType;
            this.propertyType = propertyType;
            // A fixed unit from the attribute takes precedence over the unit type in
            // GetDisplayHeader.
            this.fixedUnit = this.resultColumnAttr.FixedUnitName;
            this.testConfigBasedColumn = testConfigBasedColumn;
            this.correspondingUserDefinedLineCondition = correspondingLineCondition;
            // Runs last because it reads the line condition set just above and raises
            // notifications for the finished state. It does nothing when the channel is null.
            ApplyChannelForLineConditionColumn(testResultColumnChannelForUserDefinedLineCondition);
        }

        /// <summary>
        /// Sets up a channel-based column. A column that is not config-based counts as user-added.
        /// Names and captions come from ApplyChannelAndModeForDynamicColumn, and the culture
        /// handlers are registered again.
        /// </summary>
        internal void Initialise(MultipleRunsTestViewModel parentPlugin, ChannelInfo channel, double originalOrder, AggregateMode defaultMode, bool configBasedColumn, bool isRemovable, bool lineResultColumn, string validationRegionKey)
        {
            this.validationRegionKey = validationRegionKey;
            this.parentPlugin = parentPlugin;
            this.lineResultColumn = lineResultColumn;
            this.isSelected = false;
            this.testConfigBasedColumn = configBasedColumn;
            this.userAddedChannelBasedAggregateColumnColumn = !configBasedColumn;
            this.isRemovable = isRemovable;
            if (!fromPersistence)
            {
                this.originalOrder = originalOrder;
            }
            this.ApplyChannelAndModeForDynamicColumn(channel, defaultMode);
            WeakReferenceMessenger.Default.Unregister<CultureChangedForReportMessage>(this);
            WeakReferenceMessenger.Default.Unregister<UICultureChangedMessage>(this);
            // These handlers read the current channel and mode fields, so later Channel or
            // AggregateMode changes are honoured on the next culture change.
            WeakReferenceMessenger.Default.Register<CultureChangedForReportMessage>(this, (o, message) =>
            {
                this.ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                this.PopulateCaptionControl();
            });

            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, (o, message) =>
            {
                this.ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                this.PopulateCaptionControl();
            });

        }

        /// <summary>
        /// Records a line result only for line-condition columns. The duplicate check ignores the
        /// line result id, so a second id with the same session, run, time, channel and mode is
        /// dropped.
        /// </summary>
        internal void AddLineResultSessionAndRun(string session, int run, string lineResultId,double utcTime, string channelKey, eAggregateMode mode)
        {
            if (this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn != null && !this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Any(c => c.Item1 == session && c.Item2 == run && c.Item4 == utcTime && c.Item5 == channelKey && c.Item6 == mode))
            {
                this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Add((session, run,lineResultId, utcTime, channelKey, mode));
            }
        }

        /// <summary>
        /// Matches any run of the session that has a line at the same UTC time for the same result
        /// channel and mode.
        /// </summary>
        internal bool HasLineAtSameTimeAndResultChannel(string session, double utcTime, string resultChannelKey, eAggregateMode resultChannelMode)
        {
            return this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn != null && this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Any(c => c.Item1 == session && c.Item4 == utcTime && c.Item5 == resultChannelKey && c.Item6 == resultChannelMode);
        }

        /// <summary>
        /// Replaces this column's entries with copies of the given column's entries, substituting
        /// this column's own channel key. The source column's list must be non-null.
        /// </summary>
        internal void TransferLineResultsFromParentColumnInGroup(GridColumnInfo col)
        {
            if (this.testResultColumnChannelForUserDefinedLineCondition != null)
            {
                this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn = new List<(string, int, string, double, string, eAggregateMode)>();
                foreach (var tuple in col.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn)
                {
                    this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Add((tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId, tuple.Item6));
                }
            }
        }



        /// <summary>
        /// True if any recorded line belongs to the given session and run, whatever its channel or
        /// mode.
        /// </summary>
        internal bool HasLineForThisRun(string session, int run)
        {
            return this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn != null && this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Any(c => c.Item1 == session && c.Item2 == run);
        }

        /// <summary>
        /// Like HasLineForThisRun, but the entry must also carry the given channel key and mode.
        /// </summary>
        internal bool HasLineForThisRunAndChannel(string session, int run, string resultChannelKey, eAggregateMode resultChannelMode)
        {
            return this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn != null && this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Any(c => c.Item1 == session && c.Item2 == run && c.Item5 == resultChannelKey && c.Item6 == resultChannelMode);
        }

        /// <summary>
        /// Returns the UTC time of the first entry for the result's session and run, or null when
        /// there is none. The list is read without a null check, so callers must only use this on
        /// line-condition columns.
        /// </summary>
        internal double? GetUtcTimesOfLineResult(TestRunResultBase result)
        {
            (string, int, string, double, string, eAggregateMode) tuple = this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.FirstOrDefault(c => c.Item1 == result.SessionKey &&  c.Item2 == result.Run);
            if (tuple != default((string, int,string, double, string, eAggregateMode)))
            {
                return tuple.Item4;
            }
            return null;
        }

        /// <summary>
        /// Removes every entry for the session, or only that run when one is given. Find and Remove
        /// repeat until no match is left. For example, session "S1" with runs 1, 1 and 2 and run 1
        /// leaves only run 2.
        /// </summary>
        internal void RemoveLineResultSessionAndRun(string session, int? run = null)
        {
            if (this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn != null)
            {
                var tuple = this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Find(c => c.Item1 == session && (run == null || c.Item2 == run.Value));

                while (tuple != default((string, int, string, double, string, eAggregateMode)))
                {
                    this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Remove(tuple);
                    tuple = this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Find(c => c.Item1 == session && (run == null || c.Item2 == run.Value));

                }
            }
        }

        /// <summary>
        /// Called before the column is dropped. It removes this column's ResultColumnInfo from its
        /// line condition only when no other column in the selected session uses the same channel
        /// key and mode. With no plugin or selected session, the null-conditional result makes the
        /// guard false and nothing is removed.
        /// </summary>
        internal void BeforeRemove()
        {
            if (this.correspondingUserDefinedLineCondition != null && this.testResultColumnChannelForUserDefinedLineCondition != null)
            {
                if (!this.parentPlugin?.SelectedGridSession?.GridColumns.Any(c => c != this && c.correspondingUserDefinedLineCondition != null && c.TestResultColumnChannelForUserDefinedLineCondition != null && c.TestResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.TestResultColumnAggregateModeForUserDefinedLineCondition == this.TestResultColumnAggregateModeForUserDefinedLineCondition) ?? false)
                {
                    var c = this.correspondingUserDefinedLineCondition.ResultColumnsList.Find(c => c.Channel.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.Mode == this.TestResultColumnAggregateModeForUserDefinedLineCondition);
                    if (c != null)
                    {
                        this.correspondingUserDefinedLineCondition.ResultColumnsList.Remove(c);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds non-persisted state after loading. It marks dynamic columns as user-added,
        /// copies order into originalOrder, sets fromPersistence, and defaults isRemovable to the
        /// user-added flag. It also rebuilds colour property names and, for channel columns, names,
        /// captions and culture handlers.
        /// </summary>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            this.cellsSelectedInthisColumnInMultiSelectMode = new List<Guid>();
            if (this.isDynamicColumn)
            {
                this.userAddedChannelBasedAggregateColumnColumn = true;
            }
            this.originalOrder = this.order;
            this.fromPersistence = true;
            if (!this.isRemovable.HasValue)
            {
                this.isRemovable = this.userAddedChannelBasedAggregateColumnColumn;
            }
            // For channel columns these names are provisional: ApplyChannelAndModeForDynamicColumn
            // below replaces them with its own layout.
            this.backgroundColourPropertyName = BindingPropertyName + BackgroundSuffix;
            this.foregroundColourPropertyName = BindingPropertyName + ForegroundSuffix;
            if (this.testResultColumnChannelForUserDefinedLineCondition != null)
            {
                this.lineResultChannelCaption = this.testResultColumnChannelForUserDefinedLineCondition.CaptionWithoutUnits;
            }
            if (channel != null)
            {
                ApplyChannelAndModeForDynamicColumn(channel, this.aggregateMode);
                WeakReferenceMessenger.Default.Unregister<CultureChangedForReportMessage>(this);
                WeakReferenceMessenger.Default.Unregister<UICultureChangedMessage>(this);
                WeakReferenceMessenger.Default.Register<CultureChangedForReportMessage>(this, (o, message) =>
                {
                    this.ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                    this.PopulateCaptionControl();
                });

                WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, (o, message) =>
                {
                    this.ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                    this.PopulateCaptionControl();
                });
            }

        }

        #endregion

        /// <summary>
        /// Raised by the IsSelected setter after the grid style has been refreshed.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raised when the header's close button is clicked. Removing the column is left to the
        /// listener.
        /// </summary>
        public event EventHandler ColumnClosed;
        /// <summary>
        /// Raised after a sort command sets the direction. The grid column has CanUserSort off, so
        /// the listener performs the sort.
        /// </summary>
        public event EventHandler Sorted;
        /// <summary>
        /// Raised after a channel or mode change on a channel column, and after every
        /// ChangeAggregateMode call.
        /// </summary>
        public event EventHandler ColumnChanged;
        #region Properties
        /// <summary>
        /// A non-empty user caption wins. Otherwise the generated caption is used.
        /// </summary>
        public string ColumnCaptionWithoutUnit
        {
            get
            {
                if (!string.IsNullOrEmpty(this.customColumnCaption))
                {
                    return this.customColumnCaption;
                }
                return this.OriginalCaptionWithoutUnit;
            }
        }

        /// <summary>
        /// Setting the caption, even to the same value, also leaves rename mode, which rebuilds the
        /// header.
        /// </summary>
        public string CustomColumnCaption
        {
            get
            {
                return this.customColumnCaption;
            }
            set
            {
                if (this.customColumnCaption != value)
                {
                    this.customColumnCaption = value;
                    this.PropertyChanged.Raise(this, "CustomColumnCaption");
                    this.PropertyChanged.Raise(this, "ColumnCaptionWithoutUnit");
                }
                this.IsInRenameMode = false;
            }
        }

        /// <summary>
        /// Takes precedence over the unit type when the header unit text is chosen.
        /// </summary>
        public string FixedUnit
        {
            get
            {
                return this.fixedUnit;
            }
            internal set
            {
                if (this.fixedUnit != value)
                {
                    this.fixedUnit = value;
                    this.PropertyChanged.Raise(this, "FixedUnit");
                }
            }
        }

        internal LineCondition CorrespondingUserDefinedLineCondition
        {
            get => this.correspondingUserDefinedLineCondition;
        }

        public string LineResultChannelCaption
        {
            get => this.lineResultChannelCaption;
        }

        internal string BackgroundColourPropertyName
        {
            get => this.backgroundColourPropertyName;
        }

        internal string ForegroundColourPropertyName
        {
            get => this.foregroundColourPropertyName;
        }



        /// <summary>
        /// The row property this column binds to. It is the plain property name when there is no
        /// mode. Otherwise it is composed: for mode Maximum, empty line key, unit Time, name "Lap"
        /// and region "R1", it gives "Dynamic_Maximum_ _Time_Lap_R1". An empty line key becomes a
        /// single space.
        /// </summary>
        public string BindingPropertyName
        {
            get
            {
                if (this.AggregateMode == null)
                {
                    return this.propertyname;
                }
                else
                {
                    return DynamicColumnPrefix + this.aggregateMode.Mode.ToString() + "_" + (!String.IsNullOrEmpty(this.AggregateMode.LineKey) ? this.AggregateMode.LineKey : " ") + "_" + this.unitType.ToString() + "_" + this.propertyname + (!string.IsNullOrEmpty(this.validationRegionKey) ? "_" + this.validationRegionKey : string.Empty);
                }
            }
        }

        public string PropertyName
        {
            get
            {
                return this.propertyname;
            }
        }

        internal Type PropertyType
        {
            get
            {
                return this.propertyType;
            }
        }

        public ResultColumnAttribute ColumnAttribute
        {
            get
            {
                return this.resultColumnAttr;
            }
        }

        /// <summary>
        /// For example, order 0 with originalOrder 3.5 gives 3.5, and order 4 gives 4.
        /// </summary>
        public double OrderUsedToSort
        {
            get
            {
                if (order != 0)
                {
                    return this.order;
                }
                else
                {
                    return originalOrder;
                }
            }
        }

        /// <summary>
        /// Raises no change notification, and RefreshGridColumn and RefreshGridStyle treat 0 as
        /// unset.
        /// </summary>
        public int Order
        {
            get
            {
                return this.order;
            }
            set
            {
                if (this.order != value)
                {
                    this.order = value;
                }
            }
        }

        /// <summary>
        /// Reads false before the grid column exists, and setting it then has no effect. Hiding
        /// collapses the column so it takes no space.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.gridColumn != null && this.gridColumn.Visibility == Visibility.Visible;
            }
            set
            {
                if (this.gridColumn != null)
                {
                    if (value)
                    {
                        this.gridColumn.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.gridColumn.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public double OriginalOrder
        {
            get { return this.originalOrder; }
        }

        /// <summary>
        /// Null is ignored. A new channel recomputes names and captions, which dereference
        /// aggregateMode, so this is only for channel columns.
        /// </summary>
        public ChannelInfo Channel
        {
            get
            {
                return this.channel;
            }
            set
            {
                if (this.channel != value && value != null)
                {
                    this.channel = value;
                    this.PropertyChanged.Raise(this, "Channel");
                    ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                    if (ColumnChanged != null)
                    {
                        this.ColumnChanged(this, null);
                    }
                }
            }
        }

        public string CaptionWithoutUnitAndAggregate => this.captionWithoutUnitAndAggregate;

        /// <summary>
        /// Swapping the mapper refreshes the caption at once if the text differs. It then replaces
        /// both culture registrations with a local handler that reads the current mapper field.
        /// Setting it to null leaves handlers that do nothing.
        /// </summary>
        public ResourceMapper Mapper
        {
            get
            {
                return resourceMapper;
            }
            internal set
            {
                if (this.resourceMapper != value)
                {
                    this.resourceMapper = value;
                    if (captionWithoutUnit != resourceMapper?.Text)
                    {
                        culturechanged(null, null);
                    }
                    WeakReferenceMessenger.Default.Unregister<CultureChangedForReportMessage>(this);
                    WeakReferenceMessenger.Default.Unregister<UICultureChangedMessage>(this);
                    WeakReferenceMessenger.Default.Register<CultureChangedForReportMessage>(this, culturechanged);
                    WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, culturechanged);
                    void culturechanged(object o, UICultureChangedMessage message)
                    {
                        if (resourceMapper != null)
                        {
                            this.captionWithoutUnit = resourceMapper.Text;
                            this.description = captionWithoutUnit;
                            this.PropertyChanged.Raise(this, "OriginalCaptionWithoutUnit");
                            this.PropertyChanged.Raise(this, "ColumnCaptionWithoutUnit");
                            this.PropertyChanged.Raise(this, "Caption");                                   
                            this.PopulateCaptionControl();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string OriginalCaptionWithoutUnit
        {
            // Prepends the line channel caption, except for Time, RaceTime and SectorTime,
            // directly with no separator. Between columns append the localised mode in
            // parentheses, except Delta.
            get
            {
                string lineChannelString = string.Empty;
                if (this.testResultColumnChannelForUserDefinedLineCondition != null && this.testResultColumnChannelForUserDefinedLineCondition.StandardChannel != VBoxChannel.Time &&
                    this.testResultColumnChannelForUserDefinedLineCondition.StandardChannel2 != VBoxChannel2.RaceTime && this.testResultColumnChannelForUserDefinedLineCondition.StandardChannel2 != VBoxChannel2.SectorTime)
                {
                    lineChannelString = this.testResultColumnChannelForUserDefinedLineCondition.CaptionWithoutUnits;
                }
                string betweenColumnString = string.Empty;
                if (this.IsBetweenColumn && this.testResultColumnModeForUserDefinedLineCondition != null && this.testResultColumnModeForUserDefinedLineCondition.Mode != eAggregateMode.Delta)
                {
                    betweenColumnString = " (" + this.testResultColumnModeForUserDefinedLineCondition.Mode.LocalisedString() + ")";
                }
                return lineChannelString + this.captionWithoutUnit +betweenColumnString;
            }
            // Changes only the base caption. The line channel and mode parts are still added when
            // the value is read.
            internal set
            {
                if (this.captionWithoutUnit != value)
                {
                    this.captionWithoutUnit = value;
                    this.PropertyChanged.Raise(this, "OriginalCaptionWithoutUnit");
                    this.PropertyChanged.Raise(this, "ColumnCaptionWithoutUnit");
                }
            }
        }

        /// <summary>
        /// When a caption control exists, its Html is read synchronously on the UI dispatcher.
        /// Otherwise the plain caption with unit is returned.
        /// </summary>
        public string Caption
        {
            get
            {
                if (this.captionControl != null)
                {
                    string txt = string.Empty;
                    Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        txt = this.captionControl.Html;
                    });
                    return txt;
                }
                else
                {
                    return GetDisplayHeader();
                }
            }
        }

        /// <summary>
        /// Gets the text to be displayed for the channel column header.
        /// </summary>
        /// <value>The display header.</value>
        internal string GetDisplayHeader()
        {
            // The unit comes from fixedUnit, else from the unit type when it is not None. For
            // example, "Lap time" with fixed unit "s" gives "Lap time (s)", and with no unit the
            // caption is returned unchanged.
            string header = this.OriginalCaptionWithoutUnit ?? string.Empty;
            string unit = this.fixedUnit;
            if (string.IsNullOrEmpty(unit) && this.unitType != ParameterUnitType.None)
            {
                unit = CommonFunctions.Instance.GetUnitStringForUnitType(unitType);
            }
            if (!string.IsNullOrEmpty(unit))
            {
                return header + " (" + unit + ")";

            }
            return header;
        }
        /// <summary>
        /// Settable without notification. IsMathsColumn reads it directly.
        /// </summary>
        public string MathematicalExpression
        {
            get
            {
                return this.mathematicalExpression;
            }
            internal set
            {
                this.mathematicalExpression = value;
            }
        }

        public bool IsMathsColumn
        {
            get
            {
                return !string.IsNullOrEmpty(this.mathematicalExpression);
            }
        }
        /// <summary>
        /// Null is ignored. The new mode recomputes names and captions from the channel, which
        /// therefore must already be set.
        /// </summary>
        public AggregateMode AggregateMode
        {
            get
            {
                return this.aggregateMode;
            }
            set
            {
                if (this.aggregateMode != value && value != null)
                {
                    this.aggregateMode = value;
                    this.PropertyChanged.Raise(this, "AggregateMode");
                    ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                    if (ColumnChanged != null)
                    {
                        this.ColumnChanged(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Gives Value when no line-condition mode is set, so comparisons with
        /// ResultColumnInfo.Mode never see null.
        /// </summary>
        internal eAggregateMode TestResultColumnAggregateModeForUserDefinedLineCondition
        {
            get
            {
                if (this.testResultColumnModeForUserDefinedLineCondition == null)
                {
                    return eAggregateMode.Value;
                }
                return this.testResultColumnModeForUserDefinedLineCondition.Mode;
            }
        }

        /// <summary>
        /// A different non-null mode is applied, updating the line condition's result columns, and
        /// then the caption and grid column are rebuilt.
        /// </summary>
        public AggregateMode TestResultColumnModeForUserDefinedLineCondition
        {
            get { return this.testResultColumnModeForUserDefinedLineCondition; }
            set
            {
                if (this.testResultColumnModeForUserDefinedLineCondition != value && value != null)
                {
                    ApplyModeForLineConditionColumn(value);
                    this.PopulateCaptionControl();
                    this.RefreshGridColumn();
                }
            }

        }

        /// <summary>
        /// Refreshes the header and column only when ApplyChannelForLineConditionColumn accepted
        /// the channel, that is when it was non-null and different.
        /// </summary>
        public ChannelInfo TestResultColumnChannelForUserDefinedLineCondition
        {
            get { return this.testResultColumnChannelForUserDefinedLineCondition; }
            set
            {
                if (this.testResultColumnChannelForUserDefinedLineCondition != value && ApplyChannelForLineConditionColumn(value))
                {
                    this.PopulateCaptionControl();
                    this.RefreshGridColumn();
                }
            }
        }

        public string ValidationRegionKey
        {
            get { return this.validationRegionKey; }
        }

        /// <summary>
        /// True once a line-condition channel has been applied.
        /// </summary>
        public bool IsLineConditionBasedColumnInTestResult
        {
            get { return this.testResultColumnChannelForUserDefinedLineCondition != null; }
        }

        public bool UserAddedChannelBasedAggregateColumn
        {
            get { return this.userAddedChannelBasedAggregateColumnColumn; }
        }

        /// <summary>
        /// True when a line-condition mode is set. It selects the line-condition path in
        /// ChangeAggregateMode and adds the mode to the caption.
        /// </summary>
        public bool IsBetweenColumn
        {
            get { return this.testResultColumnModeForUserDefinedLineCondition != null; }
        }

        /// <summary>
        /// True for line-condition channels of type SectorTime or RaceTime.
        /// </summary>
        public bool HasLinearLineConditionColumnChannel
        {
            get
            {
                return this.TestResultColumnChannelForUserDefinedLineCondition != null && (this.TestResultColumnChannelForUserDefinedLineCondition.StandardChannel2 == VBoxChannel2.SectorTime || this.TestResultColumnChannelForUserDefinedLineCondition.StandardChannel2 == VBoxChannel2.RaceTime);
            }
        }
        
        public bool IsNotesColumn => this.isNotesColumn;

        /// <summary>
        /// An unset value counts as not removable.
        /// </summary>
        public bool IsRemovable => this.isRemovable.GetValueOrDefault();

        public ParameterUnitType UnitType => this.unitType;

        public bool TestConfigBasedColumn => this.testConfigBasedColumn;

        /// <summary>
        /// Notifies the group-related properties, and also copies the group to the grid column when
        /// it supports column groups.
        /// </summary>
        public string Group
        {
            get { return this.group; }
            set
            {
                if (this.group != value)
                {
                    this.group = value;
                    this.PropertyChanged.Raise(this, "Group");
                    this.PropertyChanged.Raise(this, "IsGrouped");
                    this.PropertyChanged.Raise(this, "LeftColumnIsSameGroup");
                    this.PropertyChanged.Raise(this, "RightColumnIsSameGroup");
                    if (this.gridColumn is IMelmevoDataGridColumn column)
                    {
                        column.ColumnGroup = this.group;
                    }
                }
            }
        }

        public bool IsGrouped
        {
            get
            {
                return !string.IsNullOrEmpty(this.group);
            }
        }

        /// <summary>
        /// Needs a non-empty group and a left neighbour with the same group name.
        /// </summary>
        public bool LeftColumnIsSameGroup
        {
            get
            {
                return !string.IsNullOrEmpty(this.group) && this.LeftColumn != null && this.group == this.LeftColumn.Group;
            }
        }

        /// <summary>
        /// Needs a non-empty group and a right neighbour with the same group name.
        /// </summary>
        public bool RightColumnIsSameGroup
        {
            get
            {
                return !string.IsNullOrEmpty(this.group) && this.RightColumn != null && this.group == this.RightColumn.Group;
            }
        }

        /// <summary>
        /// True when the right neighbour has any group, whether or not it matches this one.
        /// </summary>
        public bool RightColumnIsSomeGroup
        {
            get
            {
                return this.RightColumn != null && !string.IsNullOrEmpty(this.RightColumn.Group);
            }
        }

        /// <summary>
        /// Needs a grid column whose header is a Grid. Entering rename mode puts the current
        /// caption in the editor. Leaving with the text unchanged clears the custom caption, so the
        /// column keeps following culture changes. The header is then rebuilt.
        /// </summary>
        public bool IsInRenameMode
        {
            get
            {
                return this.isInRenameMode;
            }
            set
            {
                if (this.isInRenameMode != value)
                {
                    this.isInRenameMode = value;
                    this.PropertyChanged.Raise(this, "IsInRenameMode");
                    // The rename TextBox updates its source on LostFocus, so pending text is
                    // pushed now, before RefreshGridColumn replaces the header.
                    var bindingEx = ((Grid)this.gridColumn.Header).FindVisualChildren<TextBox>()?.FirstOrDefault()?.GetBindingExpression(TextBox.TextProperty);
                    bindingEx?.UpdateSource();
                    if (value)
                    {
                        if (string.IsNullOrEmpty(this.CustomColumnCaption))
                        {
                            this.customColumnCaption = this.OriginalCaptionWithoutUnit;
                            this.PropertyChanged.Raise(this, "CustomColumnCaption");
                        }
                    }
                    else
                    {
                        if (this.CustomColumnCaption == this.OriginalCaptionWithoutUnit)
                        {
                            this.CustomColumnCaption = null;
                        }
                    }
                    this.RefreshGridColumn();
                }
            }
        }

        /// <summary>
        /// A new left neighbour changes the border layout, so the column is refreshed.
        /// </summary>
        internal GridColumnInfo LeftColumn
        {
            get { return this.leftColumn; }
            set
            {
                if (this.leftColumn != value)
                {
                    this.leftColumn = value;
                    this.PropertyChanged.Raise(this, "LeftColumnIsSameGroup");
                    this.RefreshGridColumn();
                }
            }
        }

        /// <summary>
        /// A new right neighbour changes the border layout, so the column is refreshed.
        /// </summary>
        internal GridColumnInfo RightColumn
        {
            get { return this.rightColumn; }
            set
            {
                if (this.rightColumn != value)
                {
                    this.rightColumn = value;
                    this.PropertyChanged.Raise(this, "RightColumnIsSameGroup");
                    this.RefreshGridColumn();
                }
            }
        }

        public List<Guid> CellsSelectedInthisColumnInMultiSelectMode => this.cellsSelectedInthisColumnInMultiSelectMode;

        /// <summary>
        /// Selecting a cell of an ungrouped line-condition column puts it in a group named after
        /// its property. Clearing both selections removes the group only if neither neighbour
        /// shares it.
        /// </summary>
        public bool IsSingleCellInColumnSelected 
        { 
            get
            {
                return this.isSingleCellInColumnSelected;
            }
            set
            {
                if (this.isSingleCellInColumnSelected != value)
                {
                    this.isSingleCellInColumnSelected = value;
                    this.PropertyChanged.Raise(this, "IsSingleCellInColumnSelected");
                    if (isSelected || this.isSingleCellInColumnSelected)
                    {
                        if (this.IsLineConditionBasedColumnInTestResult && !IsGrouped)
                        {
                            this.Group = this.propertyname;
                        }
                    }
                    else if (!isSelected && !this.isSingleCellInColumnSelected && IsGrouped && !LeftColumnIsSameGroup && !RightColumnIsSameGroup)
                    {
                        this.Group = null;
                    }
                }
            }
        }

        /// <summary>
        /// Drives the close button margin in the header.
        /// </summary>
        public bool IsSelectedOnceAndNotSelectedNow
        {
            get { return this.isSelectedOnce && !this.IsSelected; }
        }

        /// <summary>
        /// The order is fixed: notifications, first-selection flag, grouping, leaving rename mode
        /// on deselect, restyling, then SelectionChanged. Grouping uses the same rules as
        /// IsSingleCellInColumnSelected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.PropertyChanged.Raise(this, "IsSelected");
                    if (!isSelectedOnce && isSelected)
                    {
                        this.isSelectedOnce = true;
                    }
                    this.PropertyChanged.Raise(this, "IsSelectedOnceAndNotSelectedNow");
                    if (isSelected || this.isSingleCellInColumnSelected)
                    {
                        if (this.IsLineConditionBasedColumnInTestResult && !IsGrouped)
                        {
                            this.Group = this.propertyname;
                        }
                    }
                    else if (!isSelected && !this.isSingleCellInColumnSelected && IsGrouped && !LeftColumnIsSameGroup && !RightColumnIsSameGroup)
                    {
                        this.Group = null;
                    }
                    if (!value)
                    {
                        this.IsInRenameMode = false;
                    }
                    this.RefreshGridStyle();
                    if (this.SelectionChanged != null)
                    {
                        this.SelectionChanged(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a line-condition channel and at least one recorded line result.
        /// </summary>
        public bool UserDefinedLineColumnValid
        {
            get { return this.IsLineConditionBasedColumnInTestResult && this.listOfSessionRunAndUtcTimeOfLinesForUserDefinedLineConditionColumn.Count > 0; }
        }

        #endregion

        #region SortAscendingCommand
        /// <summary>
        /// Created on first use and reused. Execution is always allowed.
        /// </summary>
        public Melmevo.Core.MelmevoCommand SortAscendingCommand
        {
            get
            {
                if (this.sortAscendingCommand == null)
                {
                    this.sortAscendingCommand = new Melmevo.Core.Win.MelmevoCommand(this.SortAscending, this.CanSortAscending);
                }
                return this.sortAscendingCommand;
            }
        }
        private bool CanSortAscending(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Needs a grid column. The direction is also stored, so a recreated column shows it, and
        /// Sorted tells the listener to sort.
        /// </summary>
        private void SortAscending(object parameter)
        {
            this.sortDirection = ListSortDirection.Ascending;
            this.gridColumn.SortDirection = ListSortDirection.Ascending;
            if (this.Sorted != null)
            {
                this.Sorted(this, null);
            }
        }
        #endregion

        #region SortDescendingCommand
        /// <summary>
        /// Created on first use and reused. Execution is always allowed.
        /// </summary>
        public Melmevo.Core.MelmevoCommand SortDescendingCommand
        {
            get
            {
                if (this.sortDescendingCommand == null)
                {
                    this.sortDescendingCommand = new Melmevo.Core.Win.MelmevoCommand(this.SortDescending, this.CanSortDescending);
                }
                return this.sortDescendingCommand;
            }
        }
        private bool CanSortDescending(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Mirrors SortAscending with the descending direction.
        /// </summary>
        private void SortDescending(object parameter)
        {
            this.sortDirection = ListSortDirection.Descending;
            this.gridColumn.SortDirection = ListSortDirection.Descending;
            if (this.Sorted != null)
            {
                this.Sorted(this, null);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs on the UI dispatcher. The stored direction is cleared only when a grid column
        /// exists.
        /// </summary>
        public void ClearSort()
        {
            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                if (this.gridColumn != null)
                {
                    this.gridColumn.SortDirection = null;
                    this.sortDirection = null;
                }
            });
        }

        /// <summary>
        /// Sets the parent plugin.
        /// </summary>
        /// <param name="parent">The parent.</param>
        internal void SetParentPlugin(MultipleRunsTestViewModel parent)
        {
            this.parentPlugin = parent;
        }

        /// <summary>
        /// Lets other code refresh bindings to AggregateMode without replacing the mode.
        /// </summary>
        internal void RefreshAggregateMode ()
        {
            this.PropertyChanged.Raise(this, "AggregateMode");
        }

        /// <summary>
        /// Replaces only the cell and header styles, on the UI dispatcher. It does nothing in test
        /// mode, and nothing while order is 0. A missing grid column is created instead.
        /// </summary>
        internal void RefreshGridStyle()
        {
            if (PluginViewModelBase.IsInTestMode)
            {
                return;
            }
            if (this.gridColumn != null)
            {
                if (this.order != 0)
                {
                    Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher?.Invoke(() =>
                    {
                        this.gridColumn.CellStyle = this.GetCellStyle();
                        this.gridColumn.HeaderStyle = this.GetHeaderStyle();
                    });
                }
            }
            else
            {
                this.GetGridColumn();
            }
        }

        /// <summary>
        /// Rebuilds template selector, clipboard binding, styles, header and column tag on the
        /// caller's thread. It skips columns with order 0 and creates a missing grid column.
        /// </summary>
        public void RefreshGridColumn()
        {
            if (this.gridColumn != null)
            {
                if (this.order != 0)
                {
                    if (this.gridColumn is DataGridTemplateColumn templateColumn)
                    {
                        templateColumn.CellTemplateSelector = new GridColumnTemplateSelector(this);
                        templateColumn.ClipboardContentBinding = new Binding(this.BindingPropertyName);
                    }
                    this.gridColumn.CellStyle = this.GetCellStyle();
                    this.gridColumn.HeaderStyle = this.GetHeaderStyle();
                    this.gridColumn.Header = this.GetCaptionHeader();
                    this.gridColumn.CanUserSort = false;
                    MelmevoDataGrid.SetColumnTag(this.gridColumn, this.BindingPropertyName);
                }
            }
            else
            {
                this.GetGridColumn();
            }
        }

        /// <summary>
        /// Builds the column on the first call. The Run column gets a first-column template and
        /// cannot be reordered. Notes columns get an editable text column. Bool properties get a
        /// checkbox column. Everything else gets a template column.
        /// </summary>
        public DataGridColumn GetGridColumn()
        {
            if (this.gridColumn == null)
            {
                if (this.propertyname == RunColumnPropertyName)
                {
                    this.gridColumn = new MelmevoDataGridTemplateColumn
                    {
                        CellTemplateSelector = new GridFirstColumnTemplateSelector(),
                        ClipboardContentBinding = new Binding("RowHeaderForClipBoard"),
                        ColumnGroup = this.group
                    };
                    this.gridColumn.CanUserReorder = false;
                }
                else if (this.ColumnAttribute != null && (this.ColumnAttribute.TestResultContent == TestResultColumnContent.Notes || this.ColumnAttribute.LineResultContent == LineResultColumnContent.Notes))
                {
                    // Notes are edited in place and written back to the row when the cell loses
                    // focus.
                    this.gridColumn = new MelmevoDataGridTextColumn
                    {
                        IsReadOnly = false,
                        Binding = new Binding(this.BindingPropertyName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
                        ColumnGroup = this.group
                    };
                    this.isNotesColumn = true;
                }
                else if (this.propertyType == typeof(bool) || this.propertyType == typeof(bool?))
                {
                    // IsAggregateRow is negated before conversion to visibility, so checkboxes
                    // show only on run rows.
                    ValueConverterGroup chain = new ValueConverterGroup();
                    chain.Converters.Add(new NegatingConverter());
                    chain.Converters.Add(new BoolToVisibilityConverter());
                    this.gridColumn = new MelmevoDataGridCheckBoxColumn
                    {
                        IsReadOnly = false,
                        Binding = new Binding(BindingPropertyName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                        ColumnGroup = this.group
                    };
                    (this.gridColumn as MelmevoDataGridCheckBoxColumn).ElementStyle = new Style();
                    (this.gridColumn as MelmevoDataGridCheckBoxColumn).ElementStyle.TargetType = typeof(CheckBox);
                    (this.gridColumn as MelmevoDataGridCheckBoxColumn).ElementStyle.Setters.Add(new Setter()
                    {
                        Property = CheckBox.VisibilityProperty,
                        Value = new Binding("IsAggregateRow") { Converter = chain }
                    });
                    (this.gridColumn as MelmevoDataGridCheckBoxColumn).ElementStyle.Setters.Add(new Setter()
                    {
                        Property = CheckBox.HorizontalAlignmentProperty,
                        Value = HorizontalAlignment.Center
                    });
                    (this.gridColumn as MelmevoDataGridCheckBoxColumn).ElementStyle.Setters.Add(new Setter()
                    {
                        Property = CheckBox.VerticalAlignmentProperty,
                        Value = VerticalAlignment.Center
                    });
                }
                else
                {
                    this.gridColumn = new MelmevoDataGridTemplateColumn
                    {
                        CellTemplateSelector = new GridColumnTemplateSelector(this),
                        ClipboardContentBinding = new Binding(BindingPropertyName),
                        ColumnGroup = this.group
                    };
                }
                #region DataGridColumn common properties
                // User sorting is off because sorting goes through the sort commands and the
                // Sorted event.
                this.gridColumn.CanUserSort = false;
                this.gridColumn.CellStyle = GetCellStyle();
                this.gridColumn.HeaderStyle = GetHeaderStyle();
                // No header controls are built in test mode.
                this.gridColumn.Header = PluginViewModelBase.IsInTestMode ? null : this.GetCaptionHeader();
                #endregion
            }
            // Runs on every call, so the stored sort direction and the column tag are reapplied to
            // the cached column.
            this.gridColumn.SortDirection = this.sortDirection;
            Melmevo.WPF.Controls.MelmevoDataGrid.SetColumnTag(this.gridColumn, this.BindingPropertyName);
            return this.gridColumn;
        }

        

        /// <summary>
        /// Creates a new UnitText bound to this object's caption, unit type and fixed unit. The
        /// previous control is dropped.
        /// </summary>
        private void InitialiseCaptionControl()
        {
            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                this.captionControl = new UnitText
                {
                    VerticalAlignment = VerticalAlignment.Center,
                };
                this.captionControl.SetBinding(UnitText.CaptionProperty, new Binding("ColumnCaptionWithoutUnit") { Source = this });
                this.captionControl.SetBinding(UnitText.UnitOptionProperty, new Binding("UnitType") { Source = this });
                this.captionControl.SetBinding(UnitText.FixedUnitProperty, new Binding("FixedUnit") { Source = this });
            });
        }

        /// <summary>
        /// Raising these three names makes the caption control's bindings re-read their values.
        /// </summary>
        private void PopulateCaptionControl()
        {
            this.PropertyChanged.Raise(this, "ColumnCaptionWithoutUnit");
            this.PropertyChanged.Raise(this, "UnitType");
            this.PropertyChanged.Raise(this, "FixedUnit");
        }

        /// <summary>
        /// Does nothing outside rename mode. The header must be the Grid built by GetCaptionHeader.
        /// </summary>
        internal void FocusOnRenameEditor()
        {
            if (this.IsInRenameMode)
            {
                ((Grid)this.gridColumn.Header).FindVisualChildren<TextBox>()?.FirstOrDefault()?.Focus();
            }
        }

        /// <summary>
        /// In rename mode, the header is a Grid holding a TextBox bound two-way to
        /// CustomColumnCaption and given keyboard focus. Otherwise it is a two-column
        /// GridColumnHeader: the caption fills the first column, and an optional select-all
        /// checkbox and close button are added.
        /// </summary>
        private Grid GetCaptionHeader()
        {
            this.InitialiseCaptionControl();
            if (this.IsInRenameMode)
            {
                Grid renameGrid = new Grid();
                TextBox txt = new TextBox();
                txt.SetBinding(TextBox.TextProperty, new Binding("CustomColumnCaption") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus, Source = this });
                txt.LostFocus += new RoutedEventHandler(this.Column_Rename_Editor_LostFocus);
                // Places the caret at the end of the existing caption.
                txt.CaretIndex = int.MaxValue;
                renameGrid.Children.Add(txt);
                Keyboard.Focus(txt);
                return renameGrid;
            }
            else
            {
                GridColumnHeader grid = new GridColumnHeader(this.captionControl);
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                int gridColumnIndex = 0;
                if (this.PropertyName == RunColumnPropertyName)
                {
                    this.selectAllCheckBox = new CheckBox();
                    this.selectAllCheckBox.IsThreeState = true;
                    // The checkbox's DataContext is the plugin's selected grid area, so
                    // IsAllRunsSelected and IsEmpty are read from it. The check state is one-way
                    // because clicks are handled elsewhere.
                    this.selectAllCheckBox.SetBinding(CheckBox.DataContextProperty, new Binding("SelectedGridArea") { Source = this.parentPlugin });
                    this.selectAllCheckBox.VerticalAlignment = VerticalAlignment.Center;
                    Grid.SetColumn(this.selectAllCheckBox, gridColumnIndex);
                    this.selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsAllRunsSelected") { Mode = BindingMode.OneWay });
                    this.selectAllCheckBox.SetBinding(CheckBox.IsEnabledProperty, new Binding("IsEmpty") { Converter = new NegatingConverter() });
                    grid.Children.Add(this.selectAllCheckBox);
                    // For the Run column, the caption moves one column right to make room for the
                    // checkbox.
                    gridColumnIndex++;
                }
                Grid.SetColumn(this.captionControl, gridColumnIndex);
                if (this.PropertyName == RunColumnPropertyName)
                {
                    this.captionControl.HorizontalAlignment = HorizontalAlignment.Center;
                    this.captionControl.VerticalAlignment = VerticalAlignment.Center;
                    this.captionControl.Margin = new Thickness(14, 0, 5, 0);
                }
                grid.Children.Add(this.captionControl);
                if (this.IsRemovable)
                {
                    //remove button from second column grid
                    gridColumnIndex++;

                    this.closeButton = new Button
                    {
                        HorizontalAlignment = HorizontalAlignment.Right,
                        HorizontalContentAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Style = (Style) grid.FindResource(ToolBar.ButtonStyleKey),
                        Content = new Image
                        {
                            Width = 10,
                            Height = 10,
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"..\Images\SharpCross10.png", UriKind.Relative))
                        }
                    };

                    // BoolToObjectConverter picks one of these two margins from
                    // IsSelectedOnceAndNotSelectedNow.
                    var closeButtonMarginNormal = new Thickness(15, 0, -5, 0);
                    var closeButtonMarginShifted = new Thickness(10, 0, -5, 0);
                    this.closeButton.SetBinding(Button.MarginProperty, new Binding("IsSelectedOnceAndNotSelectedNow")
                    {
                        Source = this,
                        Converter = new BoolToObjectConverter(),
                        ConverterParameter = new object[]
                        {
                            closeButtonMarginNormal,
                            closeButtonMarginShifted
                        }
                    });


                    // OR of the column's selection and the header's mouse-over, converted to
                    // visibility. The close button shows only while either is true.
                    ValueConverterGroup chain = new ValueConverterGroup();
                    chain.Converters.Add(new LogicalOrConverter());
                    chain.Converters.Add(new BoolToVisibilityConverter());
                    MultiBinding mb = new MultiBinding();
                    mb.Converter = chain;
                    mb.ConverterParameter = Visibility.Hidden;
                    mb.Bindings.Add(new Binding("IsSelected") { Source = this });
                    mb.Bindings.Add(new Binding("IsMouseOver") { Source = grid });
                    this.closeButton.SetBinding(Button.VisibilityProperty, mb);
                    Grid.SetColumn(this.closeButton, gridColumnIndex);
                    this.closeButton.Click += new RoutedEventHandler(this.closeButton_Click);
                    grid.Children.Add(this.closeButton);
                    // A transparent, not null, background makes the whole header hit-testable, so
                    // IsMouseOver holds over empty space too.
                    grid.Background = Brushes.Transparent;
                }
                return grid;
            }
        }

        /// <summary>
        /// Unsubscribes first so the discarded editor cannot fire again, then leaves rename mode.
        /// </summary>
        private void Column_Rename_Editor_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).LostFocus -= new RoutedEventHandler(this.Column_Rename_Editor_LostFocus);
            this.IsInRenameMode = false;
        }

        /// <summary>
        /// Returns false for null or the same channel. If no other column shares the old channel
        /// and mode, it retargets that ResultColumnInfo. Otherwise it adds one unless it already
        /// exists. It then updates caption and unit type (Time gets "s"). For RaceTime or
        /// SectorTime between columns, modes Delta, Maximum, Minimum and StandardDeviation become
        /// the plugin's delta mode.
        /// </summary>
        private bool ApplyChannelForLineConditionColumn(ChannelInfo channel)
        {
            if (this.testResultColumnChannelForUserDefinedLineCondition != channel && channel != null)
            {
                bool userDefinedConditionExists = false;
                if (this.correspondingUserDefinedLineCondition != null && this.testResultColumnChannelForUserDefinedLineCondition != null)
                {
                    // With a null plugin or session the guard yields false, so nothing is
                    // retargeted and a new entry may be added below.
                    if (!this.parentPlugin?.SelectedGridSession?.GridColumns.Any(c => c != this && c.correspondingUserDefinedLineCondition != null && c.TestResultColumnChannelForUserDefinedLineCondition != null && c.TestResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId  && c.TestResultColumnAggregateModeForUserDefinedLineCondition == this.TestResultColumnAggregateModeForUserDefinedLineCondition) ?? false)
                    {
                        ResultColumnInfo existingResultColumn = this.correspondingUserDefinedLineCondition.ResultColumnsList.FirstOrDefault(c => c.Channel.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.Mode == this.TestResultColumnAggregateModeForUserDefinedLineCondition);
                        if (existingResultColumn != null)
                        {
                            existingResultColumn.Channel = channel;
                            userDefinedConditionExists = true;
                        }
                    }
                }
                this.testResultColumnChannelForUserDefinedLineCondition = channel;
                if (this.correspondingUserDefinedLineCondition != null && !userDefinedConditionExists && !this.correspondingUserDefinedLineCondition.ResultColumnsList.Any(c => c.Channel.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.Mode == this.TestResultColumnAggregateModeForUserDefinedLineCondition) )
                {
                    this.correspondingUserDefinedLineCondition.ResultColumnsList.Add(new ResultColumnInfo(this.testResultColumnChannelForUserDefinedLineCondition, this.TestResultColumnAggregateModeForUserDefinedLineCondition));
                }
                this.PropertyChanged.Raise(this, "TestResultColumnChannelForUserDefinedLineCondition");
                this.lineResultChannelCaption = this.testResultColumnChannelForUserDefinedLineCondition.CaptionWithoutUnits;
                this.PropertyChanged.Raise(this, "LineResultChannelCaption");
                this.unitType = this.testResultColumnChannelForUserDefinedLineCondition.UnitType;
                if (this.unitType == ParameterUnitType.Time)
                {
                    this.fixedUnit = "s";
                }
                else
                {
                    this.fixedUnit = null;
                }
                if (this.IsBetweenColumn)
                {
                    if (channel.StandardChannel2 == VBoxChannel2.RaceTime || channel.StandardChannel2 == VBoxChannel2.SectorTime)
                    {
                        if (this.testResultColumnModeForUserDefinedLineCondition.Mode == eAggregateMode.Delta || this.testResultColumnModeForUserDefinedLineCondition.Mode == eAggregateMode.Maximum || this.testResultColumnModeForUserDefinedLineCondition.Mode == eAggregateMode.Minimum || this.testResultColumnModeForUserDefinedLineCondition.Mode == eAggregateMode.StandardDeviation)
                        {
                            // Runs after the new channel is stored, so the line condition entry is
                            // keyed by the new channel.
                            ApplyModeForLineConditionColumn(this.parentPlugin.DeltaAggregateMode);
                        }
                    }
                }
                this.PropertyChanged.Raise(this, "HasLinearLineConditionColumnChannel");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same sharing rule as the channel case: the existing ResultColumnInfo is changed in place
        /// only when no other column in the session uses the old channel and mode. Otherwise a
        /// matching entry is added if missing. This needs the line-condition channel set whenever
        /// there is a line condition.
        /// </summary>
        private void ApplyModeForLineConditionColumn(AggregateMode mode)
        {
            bool userDefinedConditionExists = false;
            if (this.correspondingUserDefinedLineCondition != null && this.testResultColumnChannelForUserDefinedLineCondition != null)
            {
                if (!this.parentPlugin?.SelectedGridSession?.GridColumns.Any(c => c != this && c.correspondingUserDefinedLineCondition != null && c.TestResultColumnChannelForUserDefinedLineCondition != null && c.TestResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.TestResultColumnAggregateModeForUserDefinedLineCondition == this.TestResultColumnAggregateModeForUserDefinedLineCondition) ?? false)
                {
                    ResultColumnInfo existingResultColumn = this.correspondingUserDefinedLineCondition.ResultColumnsList.FirstOrDefault(c => c.Channel.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.Mode == this.TestResultColumnAggregateModeForUserDefinedLineCondition);
                    if (existingResultColumn != null)
                    {
                        existingResultColumn.Mode = mode.Mode;
                        userDefinedConditionExists = true;
                    }
                }
            }
            this.testResultColumnModeForUserDefinedLineCondition = mode;
            if (this.correspondingUserDefinedLineCondition != null && !userDefinedConditionExists && !this.correspondingUserDefinedLineCondition.ResultColumnsList.Any(c => c.Channel.UniqueChannelKeyIncludingGroupId == this.testResultColumnChannelForUserDefinedLineCondition.UniqueChannelKeyIncludingGroupId && c.Mode == this.TestResultColumnAggregateModeForUserDefinedLineCondition) )
            {
                this.correspondingUserDefinedLineCondition.ResultColumnsList.Add(new ResultColumnInfo(this.testResultColumnChannelForUserDefinedLineCondition, this.TestResultColumnAggregateModeForUserDefinedLineCondition));
            }
            this.PropertyChanged.Raise(this, "TestResultColumnModeForUserDefinedLineCondition");
        }

        /// <summary>
        /// Derives the property name: the standard channel's enum name, or the channel name cleaned
        /// of invalid file-name characters plus the group suffix. For example, caption "Speed",
        /// region "Zone A" and mode description "Max" give "Speed (Zone A) (Max)". Colour property
        /// names are built without the line key.
        /// </summary>
        private void ApplyChannelAndModeForDynamicColumn(ChannelInfo channel, AggregateMode mode)
        {
            this.channel = channel;
            this.aggregateMode = mode;
            if (this.channel.StandardChannel != VBoxChannel.None)
            {
                this.propertyname = this.channel.StandardChannel.ToString();
            }
            else
            {
                this.propertyname = this.channel.Channel.Name.RemoveInvalidFileNameCharacters().Trim() + (this.channel.GaugeGroupId != 0 ? GridColumnInfo.ChannelGroupStartFinish + this.channel.GaugeGroupId.ToString() + ChannelGroupStartFinish : string.Empty);
            }
            this.captionWithoutUnitAndAggregate = this.channel.CaptionWithoutUnits;
            if (!string.IsNullOrEmpty(this.validationRegionKey) && this.parentPlugin != null)
            {
                string regionName = this.parentPlugin.GetValidationRegions().FirstOrDefault(c => c.Key == this.validationRegionKey).Value;
                this.captionWithoutUnitAndAggregate = this.captionWithoutUnitAndAggregate = this.captionWithoutUnitAndAggregate + " (" + regionName + ")";
            }
            this.captionWithoutUnit = this.captionWithoutUnitAndAggregate + " (" + mode.Description + ")";
            this.unitType = channel.UnitType;
            this.backgroundColourPropertyName = DynamicColumnPrefix + this.aggregateMode.Mode.ToString() + "_" + this.unitType.ToString() + "_" + this.propertyname + (!string.IsNullOrEmpty(this.validationRegionKey) ? this.validationRegionKey + "_" : string.Empty) + BackgroundSuffix;
            this.foregroundColourPropertyName = DynamicColumnPrefix + this.aggregateMode.Mode.ToString() + "_" + this.unitType.ToString() + "_" + this.propertyname + (!string.IsNullOrEmpty(this.validationRegionKey) ? this.validationRegionKey + "_" : string.Empty) + ForegroundSuffix;
        }

        /// <summary>
        /// Removing the column is left to the ColumnClosed listener.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ColumnClosed != null)
            {
                this.ColumnClosed(this, null);
            }
        }

        /// <summary>
        /// Selects the column on a header press, unless the press lands inside the close button or
        /// the select-all checkbox. It never deselects.
        /// </summary>
        private void GridColumnInfo_MouseDown(object sender, MouseButtonEventArgs args)
        {
            if (this.closeButton == null || (args.OriginalSource as FrameworkElement).FindVisualParent<Button>() != this.closeButton)
            {
                if (this.selectAllCheckBox == null || (args.OriginalSource as FrameworkElement).FindVisualParent<CheckBox>() != this.selectAllCheckBox)
                {
                    if (!this.IsSelected)
                    {
                        this.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Layers the cell style. Row colour bindings come first. A selected column then overrides
        /// them with yellow and black. Otherwise triggers mark threshold breaches red and
        /// highlighted rows yellow. Last comes the border: green group edges, a thin edge next to a
        /// selected group on the right, or per-row borders for multi-selected cells.
        /// </summary>
        private Style GetCellStyle()
        {
            Style style = new Style(typeof(DataGridCell));

            if (!string.IsNullOrEmpty(this.backgroundColourPropertyName))
            {
                Binding backgroundBinding = new Binding(this.backgroundColourPropertyName) ;
                style.Setters.Add(new Setter(DataGridCell.BackgroundProperty, backgroundBinding));
                // The foreground binding is added only when a background property name exists.
                if (!string.IsNullOrEmpty(this.foregroundColourPropertyName))
                {
                    backgroundBinding = new Binding(this.foregroundColourPropertyName);
                    style.Setters.Add(new Setter(DataGridCell.ForegroundProperty, backgroundBinding));
                }
            }
            if (this.IsSelected)
            {
                style.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.Yellow));
                style.Setters.Add(new Setter(DataGridCell.ForegroundProperty, Brushes.Black));
            }
            else
            {
                #region trigger exceeded alarm threshold
                DataTrigger dataTrigger = new DataTrigger() { };
                // Binds to a row property named after this column plus the threshold suffix. A
                // false value paints the cell red.
                dataTrigger.Binding = new Binding(this.BindingPropertyName + GridColumnInfo.IsInThresholdPropertySuffix);
                dataTrigger.Value = false;
                dataTrigger.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.Red));
                
                style.Triggers.Add(dataTrigger);
                #endregion
                #region trigger row traces highlighted
                dataTrigger = new DataTrigger() { };
                dataTrigger.Binding = new Binding("IsHighlighted");
                dataTrigger.Value = true;
                dataTrigger.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.Yellow));
                dataTrigger.Setters.Add(new Setter(DataGridCell.ForegroundProperty, Brushes.Black));
                style.Triggers.Add(dataTrigger);
                #endregion
            }
            // Cells other than Run get a black border when focused. It is thicker when this
            // column's group is the currently selected one.
            if (this.propertyname != RunColumnPropertyName)
            {
                Trigger trigger = new Trigger() { Property = DataGridCell.IsFocusedProperty, Value = true };
                trigger.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.Black));
                if (this.parentPlugin != null && this.parentPlugin.CurrenlySelectedColumnOrCellInSameGroup(this.Group))
                {
                    trigger.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(3.0)));
                }
                else
                {
                    trigger.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(2.0, 2.0, 3.0, 3.0)));
                }

                style.Triggers.Add(trigger);
            }
            else
            {
                // Run column cells cannot take focus.
                style.Setters.Add(new Setter(DataGridCell.FocusableProperty, false));
            }
            if (this.parentPlugin != null && this.parentPlugin.CurrenlySelectedColumnOrCellInSameGroup(this.Group))
            {
                style.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.Green));
                // Outer edges of a group are 3 thick and inner shared edges 0, so the group reads
                // as one box. For example, a left match with no right match gives 0,0,3,1.
                if (!LeftColumnIsSameGroup && !RightColumnIsSameGroup)
                {
                    style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(3, 0, 3, 1)));
                }
                else if (LeftColumnIsSameGroup && !RightColumnIsSameGroup)
                {
                    style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0,0,3, 1)));
                }
                else if (!LeftColumnIsSameGroup && RightColumnIsSameGroup)
                {
                    style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(3, 0, 1, 1)));
                }
                else
                {
                    style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
                }
            }
            else if(this.parentPlugin != null && this.RightColumn != null && this.parentPlugin.CurrenlySelectedColumnOrCellInSameGroup(this.RightColumn.Group))
            {
                // This column's right border is dropped so it does not double the green left edge
                // of the selected group beside it.
                style.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.Black));
                style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            }
            else
            {
                style.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.Black));
                // One trigger per selected row Id raises that cell's border to 2. The setter below
                // is the default for all other rows.
                foreach (var item in this.cellsSelectedInthisColumnInMultiSelectMode)
                {
                    DataTrigger trigger;
                    trigger = new DataTrigger();
                    trigger = new DataTrigger() { };
                    trigger.Binding = new Binding("Id");
                    trigger.Value = (Guid)item;
                    trigger.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(2.0)));
                    style.Triggers.Add(trigger);
                }
                style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0,0,1, 1)));
            }
            return style;
        }


        /// <summary>
        /// Gives a selected group a light green header with the same green edge layout as the
        /// cells. It sets bold text when selected and stretched content in rename mode, and routes
        /// header mouse down and double click to this instance.
        /// </summary>
        private Style GetHeaderStyle()
        {
            Style style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            if (this.parentPlugin != null && this.parentPlugin.CurrenlySelectedColumnOrCellInSameGroup(this.Group))
            {
                style.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromArgb(255, 199, 254, 223))));
                style.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Green));
                if (!LeftColumnIsSameGroup && !RightColumnIsSameGroup)
                {
                    style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(3, 1, 3, 1)));
                }
                else if (LeftColumnIsSameGroup && !RightColumnIsSameGroup)
                {
                    style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0,1,3, 1)));
                }
                else if (!LeftColumnIsSameGroup && RightColumnIsSameGroup)
                {
                    style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(3, 1, 1, 1)));
                }
                else
                {
                    style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0,1, 1, 1)));
                }
            }
            if (this.IsSelected)
            {
                style.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            }
            if (this.isInRenameMode)
            {
                style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Stretch));
            }
            style.Setters.Add(new EventSetter(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(this.GridColumnInfo_MouseDown)));
            style.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(this.GridColumnInfo_DoubleClick)));

            return style;
        }

        /// <summary>
        /// Enters rename mode, then processes pending dispatcher work at Background priority so the
        /// new TextBox header exists before focus is moved to it.
        /// </summary>
        private void GridColumnInfo_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.IsInRenameMode = true;
            Melmevo.Core.CommandHelper.DoEvents(System.Windows.Threading.DispatcherPriority.Background);
            this.FocusOnRenameEditor();
        }

        #endregion

        #region ChangeChannelCommand
        /// <summary>
        /// Line-condition columns take the line-condition path and are refreshed only if the
        /// channel was accepted. Other columns ignore null or unchanged channels, as the Channel
        /// setter does. Either way, dashboard gauge menus are refreshed when the plugin has a
        /// dashboard.
        /// </summary>
        internal void ChangeChannel(object parameter)
        {
            ChannelInfo channel = parameter as ChannelInfo;
            if (this.IsLineConditionBasedColumnInTestResult)
            {
                if (ApplyChannelForLineConditionColumn(channel))
                {
                    this.PopulateCaptionControl();
                    this.RefreshGridColumn();
                }
            }
            else
            {
                if (this.channel != channel && channel != null)
                {
                    this.channel = channel;
                    this.PropertyChanged.Raise(this, "Channel");
                    ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                    if (ColumnChanged != null)
                    {
                        this.ColumnChanged(this, null);
                    }
                }
            }
            if (this.parentPlugin?.HasDashboard == true)
            {
                this.parentPlugin?.DashBoardVM?.RefreshGaugeMenuItems();
            }
        }
        #endregion
        #region ChangeAggregateModeCommand
        /// <summary>
        /// Created on first use and reused. Execution is always allowed.
        /// </summary>
        public Melmevo.Core.MelmevoCommand ChangeAggregateModeCommand
        {
            get
            {
                if (this.changeAggregateModeCommand == null)
                {
                    this.changeAggregateModeCommand = new Melmevo.Core.Win.MelmevoCommand(this.ChangeAggregateMode, this.CanChangeAggregateMode);
                }
                return this.changeAggregateModeCommand;
            }
        }
        private bool CanChangeAggregateMode(object parameter)
        {
            return true;
        }
        /// <summary>
        /// A parameter that is not an AggregateMode becomes null, which the channel-column path
        /// ignores. Between columns apply it to the line condition and rebuild. ColumnChanged and
        /// the dashboard refresh run even when nothing changed.
        /// </summary>
        public void ChangeAggregateMode(object parameter)
        {
            AggregateMode mode = parameter as AggregateMode;
            if (this.IsBetweenColumn)
            {
                ApplyModeForLineConditionColumn(mode);
                this.PopulateCaptionControl();
                this.RefreshGridColumn();
                this.PropertyChanged.Raise(this, "TestResultColumnModeForUserDefinedLineCondition");
            }
            else
            {
                if (mode != null && this.aggregateMode != mode)
                {
                    this.aggregateMode = mode;
                    this.PropertyChanged.Raise(this, "AggregateMode");
                    ApplyChannelAndModeForDynamicColumn(this.channel, this.aggregateMode);
                }
            }
            if (this.ColumnChanged != null)
            {
                this.ColumnChanged(this, null);
            }
            if (this.parentPlugin?.HasDashboard == true)
            {
                this.parentPlugin?.DashBoardVM?.RefreshGaugeMenuItems();
            }
        }
        #endregion 

        #region IChannelDropDownItem
        /// <summary>
        /// The full header caption, with unit, serves as the drop-down text and the only search
        /// text.
        /// </summary>
        string IChannelDropDownItem.Description => Caption;
        List<string> IChannelOrganiserItem.SearchTexts => new List<string>() {Caption};
        int IChannelOrganiserItem.GroupSortOrder => 0;
        /// <summary>
        /// Lists every column under the "Columns" group of the "Test" master group, with master
        /// sort order 500.
        /// </summary>
        string IChannelOrganiserItem.GroupCaption => Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Columns;
        int IChannelOrganiserItem.MasterGroupSortOrder => 500;
        string IChannelOrganiserItem.MasterGroupCaption => Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Test;
        #endregion

        #region IComparable
        /// <summary>
        /// Orders columns by OrderUsedToSort. other must not be null.
        /// </summary>
        public int CompareTo(GridColumnInfo other)
        {
            double order1 = this.OrderUsedToSort;
            double order2 = other.OrderUsedToSort;

            return order1.CompareTo(order2);
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Only construction inputs are copied; custom caption, group, selection and sort state
        /// start fresh. Property-based columns use the resource mapper constructor, channel-based
        /// columns the channel constructor.
        /// </summary>
        public object Clone()
        {
            // A property name without a channel means a property-based column. The mapper
            // constructor is used, so a description attribute is not carried over. Channel columns
            // pass their current order as the new original order.
            if (!string.IsNullOrEmpty(this.propertyname) && this.channel == null)
            {
                return new GridColumnInfo(this.parentPlugin, this.propertyname, this.unitType, this.propertyType, this.resultColumnAttr, this.resourceMapper, this.testConfigBasedColumn, this.lineResultColumn, this.testResultColumnChannelForUserDefinedLineCondition, this.testResultColumnModeForUserDefinedLineCondition, this.correspondingUserDefinedLineCondition, this.mathematicalExpression);
            }
            else
            {
                return new GridColumnInfo(this.parentPlugin, this.channel, this.order, this.aggregateMode, this.testConfigBasedColumn, this.isRemovable.GetValueOrDefault(), this.validationRegionKey, this.lineResultColumn);
            }
        }

        #endregion
        /// <summary>
        /// Uses the passed in value and converted it to the correct format based on the channels information. forms a datawithoutunit object
        /// </summary>
        /// <param name="val"></param>
        /// <param name="floatValueForIntegerChannel"></param>
        /// <returns>value</returns>
        public object GetValueInCorrectUnitFormat(double val, bool floatValueForIntegerChannel)
        {
            // Tries a channel-based conversion first, then one by unit type, then a unit type
            // inferred from a property of this object's own runtime type named
            // BindingPropertyName. If none applies, it casts the raw value to DataWithoutUnit.
            if (this.Channel != null)
            {
                return CommonFunctions.Instance.GetValueInDefaultUnit(val, Channel, floatValueForIntegerChannel);
            }
            if (this.UnitType != ParameterUnitType.None)
            {
                return CommonFunctions.Instance.GetValueInDefaultUnit(val, this.UnitType, floatValueForIntegerChannel);
            }
            var prop = GetType().GetProperty(this.BindingPropertyName);
            if (prop != null)
            {
                var unitConvertType = CommonFunctions.Instance.GetUnitTypeByDataType(prop.PropertyType);
                return CommonFunctions.Instance.GetValueInDefaultUnit(val, unitConvertType, floatValueForIntegerChannel);
            }
            return (DataWithoutUnit)val;
        }
    }
}
