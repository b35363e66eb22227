using System;
using System.Runtime.Serialization;
using Melmevo.Core;


namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Enumeration of the different modes in which an ExpressionBuilder element can be evaluated.
    /// </summary>
    [DataContract, Serializable]
    public enum ElementMode
    {
        /// <summary>
        /// Data contract serialization writes these members by name, so renaming one breaks data
        /// already written; [Serializable] keeps the numeric value, so reordering also changes
        /// meaning.
        /// </summary>
        [EnumMember]
        Current,
        [EnumMember]
        Previous,
        [EnumMember]
        RateOfChange,
        [EnumMember]
        Integration,
        [EnumMember]
        Accumulative,
        [EnumMember]
        Average,
        [EnumMember]
        Maximum,
        [EnumMember]
        Minimum,
        [EnumMember]
        Delta,
        [EnumMember]
        StdDev,
        [EnumMember]
        AtStart,
        [EnumMember]
        AtEnd,

        // Channel and maths-channel elements of the expression builder.
        [EnumMember]
        MelmevoChannel,
        [EnumMember]
        IntegratedMelmevoChannel,
        [EnumMember]
        DifferenceMelmevoChannel,
        [EnumMember]
        AccumulatedMelmevoChannel,
        [EnumMember]
        MathsChannelStartValue,
        [EnumMember]
        MathsChannelEndValue,
        [EnumMember]
        MathsChannelMinAtEnd,
        [EnumMember]
        MathsChannelMaxAtEnd,
        [EnumMember]
        MathsChannelAvgAtEnd,
        [EnumMember]
        MathsChannelRangeAtEnd,
        [EnumMember]
        MathsChannelStdDev,
        // The newer maths channel plug-in's names for the modes that take time steps.
        Subtraction = RateOfChange,
        Addition = Integration
    }

    /// <summary>
    /// Each member is a single bit so modes can be combined, for example LineGraph | LevelBar gives
    /// 6.
    /// </summary>
    [Flags]
    public enum DashboardDataMode
    {
        /// <summary>
        /// None is the empty set; HasFlag(None) is true for every value, so test for it with
        /// equality.
        /// </summary>
        None = 0,

        /// <summary>
        /// ParameterType ties a mode to a gauge interface; Location and Custom carry none.
        /// </summary>
        [ParameterType(typeof(IDigitalDisplay))]
        DisplayValue = 1 << 0,
        [ParameterType(typeof(ILineGraph))]
        LineGraph = 1 << 1,
        [ParameterType(typeof(ILevelBar))]
        LevelBar = 1 << 2,
        [ParameterType(typeof(ILinearTargetGauge))]
        LinearTarget = 1 << 3,
        [ParameterType(typeof(IAngularMeter))]
        AngularMeter = 1 << 4,
        Location = 1 << 5,
        Custom = 1 << 6,

        // The dashboard's gauge styles.
        Analogue = 1 << 7,
        Digital = 1 << 8,
        Text = 1 << 9,
        Dial = 1 << 10,
        Equaliser = 1 << 11,
        Map = 1 << 12,
        Chart = 1 << 13,
        Numeric = 1 << 14,
        Numeric_AM_PM = 1 << 15,
        GPSPositionDigital = 1 << 16,
        DigitalSpeed3DecimalPlaces = 1 << 17,
        DialStateLed = 1 << 18
    }

    /// <summary>
    /// Enumeration of the different Elements which are combined to make an ExpressionBuilder formula.
    /// </summary>
    [DataContract, Serializable]
    public enum ExpressionElementType
    {
        /// <summary>
        /// Serialized by member name like ElementMode, so names must stay stable once data has been
        /// written.
        /// </summary>
        [EnumMember]
        Operators,
        [EnumMember]
        Method,
        [EnumMember]
        Parameter,
        [EnumMember]
        StandardChannel,
        [EnumMember]
        AdditionalChannel,
        [EnumMember]
        Column,
        // The newer maths channel plug-in's names.
        Can = AdditionalChannel,
        BuiltInFunction = StandardChannel,
    }

    /// <summary>
    /// Enumerated type for alert conditions.
    /// </summary>
    public enum AlertCondition
    {
        /// <summary>
        /// The None option.
        /// </summary>
        [LocalizableDescription("None", typeof(Properties.Resources))]
        None,

        /// <summary>
        /// The EqualTo option.
        /// </summary>
        [LocalizableDescription("EqualTo", typeof(Properties.Resources))]
        EqualTo,

        /// <summary>
        /// The NotEqualTo option.
        /// </summary>
        [LocalizableDescription("NotEqualTo", typeof(Properties.Resources))]
        NotEqualTo,

        /// <summary>
        /// The LessThan option.
        /// </summary>
        [LocalizableDescription("LessThan", typeof(Properties.Resources))]
        LessThan,

        /// <summary>
        /// The LessOrEqualTo option.
        /// </summary>
        [LocalizableDescription("LessOrEqualTo", typeof(Properties.Resources))]
        LessOrEqualTo,

        /// <summary>
        /// The GreaterThan option.
        /// </summary>
        [LocalizableDescription("GreaterThan", typeof(Properties.Resources))]
        GreaterThan,

        /// <summary>
        /// The GreaterOrEqualTo option.
        /// </summary>
        [LocalizableDescription("GreaterOrEqualTo", typeof(Properties.Resources))]
        GreaterOrEqualTo,

        /// <summary>
        /// The Between option.
        /// </summary>
        [LocalizableDescription("Between", typeof(Properties.Resources))]
        Between,

        /// <summary>
        /// The NotBetween option.
        /// </summary>
        [LocalizableDescription("NotBetween", typeof(Properties.Resources))]
        NotBetween
    }
}
