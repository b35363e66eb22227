/*
 * Declares the shared enumerations of the plug-in base. In the first namespace they cover the
 * layout contexts and command tabs a plug-in targets in the host, reasons playback is refused,
 * plug-in groups, test condition modes and types, mean methods, since-modes and why a channel is
 * required. The second namespace adds the run-checking, condition-lifetime, result-category,
 * grid-column, aggregate and frequency-distribution modes used by multiple-runs tests. Several
 * members carry resource keys for localized descriptions. The data-contract enums serialize by
 * member name.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Melmevo.Core;
using Melmevo.Maths;
using Melmevo.MathsChannel;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Under [DataContract], a member serializes only if it has [EnumMember], and it is written by
    /// name. Renaming a member therefore breaks previously serialized data while reordering does
    /// not, and any new member needs the attribute too.
    /// </summary>
    [DataContract]
    public enum LayoutContext
    {
        /// <summary>
        /// Only TestResult through Video map to resource keys; Default, the splitters, Container
        /// and every later member have no LocalizableDescription.
        /// </summary>
        [EnumMember]
        Default,
        [EnumMember]
        [LocalizableDescription("LayOutContext_TestResult", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        TestResult,
        [EnumMember]
        [LocalizableDescription("LayOutContext_DashBoard", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Dashboard,
        [EnumMember]
        [LocalizableDescription("LayOutContext_Graph", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Graph,
        [EnumMember]
        [LocalizableDescription("LayOutContext_Map", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Map,
        [EnumMember]
        [LocalizableDescription("LayOutContext_Video", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Video,
        [EnumMember]
        HorizontalSplitter,
        [EnumMember]
        VerticalSplitter,
        [EnumMember]
        Container,
        // the contexts of the host's data and design views, and no context at all
        [EnumMember]
        None,
        [EnumMember]
        DataView,
        [EnumMember]
        DesignView,
        // the host's ribbon tabs, toolbars and layout areas that it asks for by context
        [EnumMember]
        TestSetup,
        [EnumMember]
        Layout,
        [EnumMember]
        ChartToolbar,
        [EnumMember]
        MapToolbar,
        [EnumMember]
        VideoButtons,
        [EnumMember]
        Data,
        [EnumMember]
        Time,
        [EnumMember]
        VideoData,
        [EnumMember]
        TimeAndMap,
        [EnumMember]
        GraphAndMap,
        // the states of an online test whose layout elements a plug-in shows or hides (the driver status monitoring plug-in)
        [EnumMember]
        NonRunState,
        [EnumMember]
        PreparingState,
        [EnumMember]
        RunningState,
        [EnumMember]
        RunCompleteState,
        [EnumMember]
        Offline
    }

    /// <summary>
    /// None is 0, so it is the value of an unset field of this type.
    /// </summary>
    public enum PlaybackRefusedReason
    {
        None,
        NoHostWindow,
        NoLogRate,
        NoRecordingSelected,
        NoDataToPlay,
        RecordingNoLongerLoaded
    }

    /// <summary>
    /// The values are distinct powers of two, so tabs can be OR-ed and still separated bit by bit:
    /// Chart | Video = 1 | 4 = 5. A new tab keeps this only with 32. Without [Flags], ToString on 5
    /// gives "5" rather than tab names, and no member is 0.
    /// </summary>
    public enum ePluginCommandTab
    {
        Chart = 1,
        Map = 2,
        Video = 4,
        TestSetup = 8,
        // the host's Home tab
        Home = 16,
    }

    /// <summary>
    /// None carries no group code, while every other member has its own PluginGroup string. Only
    /// BrakeTest, EuroNCAP and Mining also add a localized title from the resources.
    /// </summary>
    public enum PluginGroups
    {
        None,
        [PluginGroup("Z01"),
            LocalizableDescription("BrakeTestGroupTitle", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        BrakeTest,
        [PluginGroup("Z02"),
            LocalizableDescription("EuroNCAPGroupTitle", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        EuroNCAP,
        [PluginGroup("Z03"),
            LocalizableDescription("MiningGroupTitle", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Mining,
        [PluginGroup("Z04")]
        R79,
        [PluginGroup("Z05")]
        R139,
        [PluginGroup("Z06")]
        Dsm,
    }

    /// <summary>
    /// Average aggregates a region over runs; Individual keeps each session's own region.
    /// </summary>
    public enum RegionAggregate
    {
        Average,
        Individual
    }

    /// <summary>
    /// The description keys match the member names for At and Every, but Between uses
    /// LineConditionMode_Between.
    /// </summary>
    public enum TestConditionMode
    {
        [LocalizableDescription("At", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        At,
       

        [LocalizableDescription("Every", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Every,
       

        [LocalizableDescription("LineConditionMode_Between", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Between,

    }

    /// <summary>
    /// None is 0 and so the default. Every member's description key equals its own name.
    /// </summary>
    public enum TestConditionType
    {
        [LocalizableDescription("None", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        None,
      

        [LocalizableDescription("Speed", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Speed,

        [LocalizableDescription("Distance", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Distance,

        [LocalizableDescription("Time", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Time,

        /// <summary>
        ///  END_OF_ACCELERATION ONLY. for a deceleration test only
        /// </summary>
        [LocalizableDescription("EndOfAcceleration", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        EndOfAcceleration,

        // the acceleration test's ends (035): crossing a gate, and the vehicle rolling to a stop
        [LocalizableDescription("Gate", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Gate,

        [LocalizableDescription("RollingStop", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        RollingStop,

   }

    /// <summary>
    /// The two members name the standard means. For samples 10 and 30, the arithmetic mean is
    /// (10+30)/2 = 20 and the harmonic mean is 2/(1/10+1/30) = 15.
    /// </summary>
    public enum eMeanCalculationMethod
    {
        [LocalizableDescription("Arithmetic", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Arithmetic,

        [LocalizableDescription("Harmonic", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Harmonic
    }

    /// <summary>
    /// None is 0, so an unset value of this type is None.
    /// </summary>
    public enum eTimeAndDstanceSinceMode
    {
        None,
        SinceLastCompletedRun,
        SinceLastCompletedOrStarted,
        AlwaysFromBeginning
    }

    /// <summary>
    /// The values are plain sequential numbers without flags, so one value holds exactly one
    /// reason; Basic is 0 and the default.
    /// </summary>
    public enum eChannelRequiredReason
    {
        Basic,
        ForCalculatedChannels,
        ForMathsChannels,
        ForSmoothedChannel,
        UsedInChart,
        UsedInDashboard,
        UsedInTest,
        UsedInADAS,
        UsedForHeading,
        UsedInFrequencyDistribution,
        UsedInCalibration
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Only None, All and AllValid share numbers with OfflineTestRunsCheckingMode. Casting LastOne
    /// (3) gives AllValidInWholeSessionMode, and NotNeeded (4) names no offline member, so a cast
    /// between the two is faithful only for the first three.
    /// </summary>
    public enum OnlineTestRunsCheckingMode
    {
        None,
        All,
        AllValid,
        LastOne,
        // a plug-in that needs no checking of its online runs
        NotNeeded
    }

    public enum OfflineTestRunsCheckingMode
    {
        None,
        All,
        AllValid,
        AllValidInWholeSessionMode
    }

    /// <summary>
    /// WholeSession is 0 and so the default lifetime.
    /// </summary>
    public enum DynamicConditionLife
    {
        WholeSession,
        CurrentMainTest
    }

    public enum ResultCategoryMode
    {
        None,
        NotStarted,
        Started,
        Complete
    }

    /// <summary>
    /// Notes is the sole member, and as a data contract it serializes by name, so Notes is the only
    /// value the serializer accepts.
    /// </summary>
    [DataContract]
    public enum LineResultColumnContent
    {
        [EnumMember]
        Notes
    }

    /// <summary>
    /// Columns that show the test result properties in the grid column chooser. 
    /// </summary>
    [DataContract]
    public enum TestResultColumnContent
    {
        [EnumMember]
        TestTime,
        [EnumMember]
        DistanceTravelled,
        [EnumMember]
        StartSpeed,
        [EnumMember]
        EndSpeed,
        [EnumMember]
        AverageAcceleration,
        [EnumMember]
        Notes,
        // the kinds of cell that the coastdown tests' columns ask for
        [EnumMember]
        ColoredCell,
        [EnumMember]
        MultipleLineTextBox,
        [EnumMember]
        RawDecimal,
        [EnumMember]
        TimeSpan
    }

    /// <summary>
    /// Columns that show the Multiple Test Result average summary. 
    /// </summary>
    [DataContract]
    public enum eAggregateMode
    {
        /// <summary>
        /// Explicit values 0 to 7 pin each mode's number, so reordering the source keeps stored
        /// integers, and a new mode takes 8. Each description key is ColumnMode_ followed by the
        /// member name.
        /// </summary>
        [EnumMember]
        [LocalizableDescription("ColumnMode_Average", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Average = 0,
        [EnumMember]
        [LocalizableDescription("ColumnMode_Maximum", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Maximum = 1,
        [EnumMember]
        [LocalizableDescription("ColumnMode_Minimum", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Minimum = 2,
        [EnumMember]
        [LocalizableDescription("ColumnMode_Delta", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Delta = 3,
        [EnumMember]
        [LocalizableDescription("ColumnMode_StandardDeviation", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        StandardDeviation = 4,
        [EnumMember]
        [LocalizableDescription("ColumnMode_StartValue", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        StartValue = 5,
        [EnumMember]
        [LocalizableDescription("ColumnMode_EndValue", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        EndValue = 6,
        [EnumMember]
        [LocalizableDescription("ColumnMode_Value", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Value = 7,
    }

    /// <summary>
    /// Unlike eFrequencyDistributionType in the settings, neither member has a localized
    /// description.
    /// </summary>
    [DataContract]
    public enum eFrequencyDistributionMode
    {
        [EnumMember]
        Frequency,
        [EnumMember]
        Percentage
    }
}
