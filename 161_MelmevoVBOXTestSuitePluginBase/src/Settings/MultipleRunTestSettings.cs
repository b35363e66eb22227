/*
 * Defines setting enums for the multiple-runs tests: the geometry type of a region, whether a
 * centreline heading reference is automatic or manual, and which quantity a frequency distribution
 * accumulates. The last two are data contracts whose members serialize by name and carry localized
 * descriptions.
 */
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.Charts;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    #region Constants

    /// <summary>
    /// Rectangle is 0, so an unset value of this type is Rectangle, not Default, which is 1.
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// We currently only recognise receiver dynamic region in a drag & drop manner
        /// </summary>
        Rectangle,
        Default,
        Polyline,
    }


    [DataContract]
    public enum eCentrelineHeadingReferenceMode
    {
        [EnumMember]
        [LocalizableDescription("CentrelineHeadingReferenceMode_Automatic", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Automatic,

        [EnumMember]
        [LocalizableDescription("CentrelineHeadingReferenceMode_Manual", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Manual
    }

    /// <summary>
    /// Explicit values 0 to 4 keep stored numbers stable if members are reordered. Under
    /// [DataContract], each member still needs [EnumMember] to serialize, and it is written by
    /// name.
    /// </summary>
    [DataContract]
    public enum eFrequencyDistributionType
    {
        [EnumMember]
        [LocalizableDescription("TotalTimeSpent", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        TimeSpent = 0,

        [EnumMember]
        [LocalizableDescription("TotalDistanceTravelled", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        DistanceTravelled = 1,

        [EnumMember]
        [LocalizableDescription("CountOfSamples", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        Count = 2,

        [EnumMember]
        [LocalizableDescription("AtTimeInterval", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        AtTimeInterval = 3,

        [EnumMember]
        [LocalizableDescription("AtDistanceInterval", typeof(global::Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        AtDistanceInterval = 4
    }

    #endregion
}
