namespace Melmevo.FileRoutines
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using Melmevo.Core;
    using Melmevo.DataSource;

    /// <summary>
    /// Defines the type of averaging to apply.
    /// </summary>
    [DefaultValue(AveragingType.Normal)]
    public enum AveragingType
    {
        /// <summary>
        /// Data is not averaged.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.AveragingType_None), typeof(Properties.Resources))]
        None = 0,

        /// <summary>
        /// Weighted averaging mode. Not used.
        /// </summary>
        [HideFromUsers]
        [LocalizableDescription(nameof(Properties.Resources.AveragingType_Weighted), typeof(Properties.Resources))]
        Weighted = 1,

        /// <summary>
        /// Median averaging mode.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.AveragingType_Median), typeof(Properties.Resources))]
        Median = 2,

        /// <summary>
        /// Normal averaging mode.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.AveragingType_Normal), typeof(Properties.Resources))]
        Normal = 3
    }

    /// <summary>
    /// Defines lane down sampling modes.
    /// </summary>
    public enum DownsamplingMode
    {
        /// <summary>
        /// Default down sampling mode.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Gap detect mode.
        /// </summary>
        GapDetect = 1
    }

    /// <summary>
    /// Defines the lane measurement type of a lane group.
    /// </summary>
    [SuppressMessage("Design", "CA1008:Enumerators should have zero value", Justification = "The definitions are fixed bit patterns")]
    public enum LaneTypeDefinition : uint
    {
        /// <summary>
        /// Multi static point lane.
        /// </summary>
        MultiStaticPoint = 0x22222222,

        /// <summary>
        /// Simple lane.
        /// </summary>
        SimpleLane = 0x55555555,

        /// <summary>
        /// ACSF lane.
        /// </summary>
        ACSF = 0x88888888,

        /// <summary>
        /// Complex lane.
        /// </summary>
        ComplexLane = 0xAAAAAAAA,

        /// <summary>
        /// Vehicle separation polygon.
        /// </summary>
        VehicleSeparationPolygon = 0xCCCCCCCC,

        /// <summary>
        /// Unknown lane type.
        /// </summary>
        Unknown = 0xFFFFFFFF
    }
}
