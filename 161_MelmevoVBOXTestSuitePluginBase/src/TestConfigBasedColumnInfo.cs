using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Class to describe a column that is created from test configurations
    /// </summary>
    public partial class TestConfigBasedColumnInfo
    {
        private string propertyName;
        private ParameterUnitType unitType;
        private ResultColumnAttribute resultColumn;
        private ResourceMapper description;
        private eAggregateMode? mode;
        private ChannelInfo channel;
        private string lineKey;
        private string validationRegionKey;
        private string validationRegionCaption;
        private bool dynamicColumnOrder;

        /// <summary>
        /// User defined line condition results columns
        /// </summary>
        private ChannelInfo testResultColumnChannelForUserDefinedLineCondition;

        /// <summary>
        /// User defined line condition results columns
        /// </summary>
        private AggregateMode testResultColumnModeForUserDefinedLineCondition;

        /// <summary>
        /// User define condition setting associated with the results column
        /// </summary>
        private LineCondition correspondingLineCondition;

        /// <summary>
        /// Constructor based on column details 
        /// </summary>
        /// <param name="channel">Channel to be shown in the results column</param>
        /// <param name="resultColumn">Column result attribute</param>
        /// <param name="mode">Aggregate mode used in calculation</param>
        /// <param name="dynamicColumnOrder">Flag to indicate adding the result dynamically</param>
        public TestConfigBasedColumnInfo(ChannelInfo channel, ResultColumnAttribute resultColumn, eAggregateMode mode, bool dynamicColumnOrder = false)
        {
            this.channel = channel;
            // The channel must not be null; it is dereferenced here.
            this.unitType = channel.Channel.GetUnitTypeForChannel();
            this.resultColumn = resultColumn;
            // The mode is stored as nullable. Only the propertyName constructor leaves it null.
            this.mode = mode;
            this.dynamicColumnOrder = dynamicColumnOrder;
        }

        /// <summary>
        /// Constructor based on column details including line or validation key and caption
        /// </summary>
        /// <param name="channel">Channel to be shown in the results column</param>
        /// <param name="resultColumn">Column result attribute</param>
        /// <param name="mode">Aggregate mode used in calculation</param>
        /// <param name="lineKeyOrValidationRegionKey">Line key for the results column. Validation region key for the results column.</param>
        /// <param name="dynamicColumnOrder">Flag to indicate adding the result dynamically</param>
        /// <param name="validationRegionCaption">Caption of the validation region</param>
        public TestConfigBasedColumnInfo(ChannelInfo channel, ResultColumnAttribute resultColumn, eAggregateMode mode, string lineKeyOrValidationRegionKey, bool dynamicColumnOrder = false, string validationRegionCaption = null)
            : this(channel, resultColumn, mode, dynamicColumnOrder)
        {
            // A non-empty caption makes the key a validation region key; otherwise the key is a
            // line key. The two keys are never both set.
            if (!string.IsNullOrEmpty(validationRegionCaption))
            {
                this.validationRegionKey = lineKeyOrValidationRegionKey;
                this.validationRegionCaption = validationRegionCaption;
            }
            else
            {
                this.lineKey = lineKeyOrValidationRegionKey;
            }
        }

        /// <summary>
        /// Constructor based on column details 
        /// </summary>
        /// <param name="propertyName">Property name in the results object relating to the value to be shown</param>
        /// <param name="unitType">Type of unit to show next to the values</param>
        /// <param name="resultColumn">Column result attribute</param>
        /// <param name="description">Name of the column</param>
        /// <param name="dynamicColumnOrder">Flag to indicate adding the result dynamically</param>
        public TestConfigBasedColumnInfo(string propertyName, ParameterUnitType unitType, ResultColumnAttribute resultColumn, ResourceMapper description, bool dynamicColumnOrder = false, ChannelInfo testResultColumnChannelForUserDefinedLineCondition = null, AggregateMode testResultColumnModeForUserDefinedLineCondition = null, LineCondition correspondingLineCondition = null)
        {
            // Channel and mode stay null here. DescriptionText then depends on description being
            // non-null, because the fallback format reads the channel caption.
            this.propertyName = propertyName;
            this.unitType = unitType;
            this.resultColumn = resultColumn;
            this.description = description;
            this.dynamicColumnOrder = dynamicColumnOrder;
            // These three are set only for columns of user-defined line conditions and default to
            // null.
            this.testResultColumnChannelForUserDefinedLineCondition = testResultColumnChannelForUserDefinedLineCondition;
            this.testResultColumnModeForUserDefinedLineCondition = testResultColumnModeForUserDefinedLineCondition;
            this.correspondingLineCondition = correspondingLineCondition;
        }

        /// <summary>
        /// Read-only views of the optional user-defined line condition details; null unless set in
        /// the constructor.
        /// </summary>
        public ChannelInfo TestResultColumnChannelForUserDefinedLineCondition { get => testResultColumnChannelForUserDefinedLineCondition; }
        public AggregateMode TestResultColumnModeForUserDefinedLineCondition { get => testResultColumnModeForUserDefinedLineCondition; }
        public LineCondition CorrespondingLineCondition { get => correspondingLineCondition; }

        /// <summary>
        /// Flag to indicate adding the result dynamically
        /// </summary>
        public bool DynamicColumnOrder
        {
            get { return dynamicColumnOrder; }
        }

        /// <summary>
        /// Property name in the results object relating to the value to be shown
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
        }

        /// <summary>
        /// Gets the type of unit to show next to the values
        /// </summary>
        public ParameterUnitType UnitType
        {
            get { return unitType; }
        }

        /// <summary>
        /// Gets the column result attribute
        /// </summary>
        public ResultColumnAttribute ResultColumn
        {
            get { return resultColumn; }
        }

        /// <summary>
        /// Gets the description / name for the column
        /// </summary>
        public ResourceMapper Description
        {
            get { return description; }
        }

        /// <summary>
        /// Gets the description text
        /// </summary>
        public string DescriptionText => this.description != null
                    ? this.description.Text
                    : string.Format(Resources.AggregateColumnName, this.channel.CaptionWithoutUnits, (this.validationRegionCaption ?? string.Empty) + " " + this.mode.LocalisedString(false));

        /// <summary>
        /// Aggregate mode used in calculation
        /// </summary>
        public eAggregateMode? Aggregate
        {
            get { return mode; }
        }

        /// <summary>
        /// Line key for the results column
        /// </summary>
        public string LineKey
        {
            get { return lineKey; }
        }

        /// <summary>
        /// Validation region key for the results column
        /// </summary>
        public string ValidationRegionKey
        {
            get { return validationRegionKey; }
        }

        /// <summary>
        /// Channel to be shown in the results column
        /// </summary>
        public ChannelInfo Channel
        {
            get { return channel; }
        }
    }
}
