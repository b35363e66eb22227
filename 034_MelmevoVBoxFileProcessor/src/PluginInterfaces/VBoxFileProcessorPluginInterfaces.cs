using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.Licensing;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using StaticPoint = Melmevo.Libraries.Adas.StaticPoint;

namespace Melmevo.VBoxFileProcessor.PluginInterfaces
{
    /// <summary>
    /// Marked non-CLS-compliant because the interface exposes library types that are not
    /// CLS-compliant.
    /// </summary>
    [CLSCompliant(false)]
    public interface IWindowSmoothPlugin
    {
        /// <summary>
        /// The channel selection names the source data; with Overwrite false the result goes to
        /// OutputChannel instead.
        /// </summary>
        [Category("Properties")]
        [Description("SmoothChannel")]
        ChannelSelection SmoothChannel { get; set; }

        [Category("Properties")]
        [Description("Overwrite")]
        bool Overwrite { get; set; }

        [Category("Properties")]
        [Description("OutputChannel")]
        string OutputChannel { get; set; }

        /// <summary>
        /// Window size for the smoothing pass; the interface sets no range, so implementations must
        /// reject zero or negative levels themselves.
        /// </summary>
        [Category("Properties")]
        [Description("SmoothLevel")]
        int SmoothLevel { get; set; }

        /// <summary>
        /// When true, heading values are smoothed as a bearing, so a window spanning the 0/360 wrap
        /// is handled as angles rather than averaged as plain numbers.
        /// </summary>
        [Category("Properties")]
        [Description("TrueHeadingCalculationsAsBearing")]
        bool TrueHeadingCalculationsAsBearing { get; set; }
    }
    /// <summary>
    /// Filter settings for one channel; CutoffFrequency and SampleRate must be in the same unit for
    /// the normalised cutoff to be right.
    /// </summary>
    [CLSCompliant(false)]
    public interface IButterworthPlugin
    {
        [Category("Properties")]
        [Description("FilterChannel")]
        ChannelSelection FilterChannel { get; set; }

        /// <summary>
        /// Order sets the filter steepness; higher orders need more coefficients and settle more
        /// slowly at the ends of the data.
        /// </summary>
        [Category("Properties")]
        [Description("FilterOrder")]
        int FilterOrder { get; set; }

        /// <summary>
        /// The cutoff must stay below half of SampleRate, for example below 50 at a 100 sample
        /// rate, or the digital filter design has no valid solution.
        /// </summary>
        [Category("Properties")]
        [Description("CutoffFrequency")]
        double CutoffFrequency { get; set; }

        [Category("Properties")]
        [Description("OutputChannel")]
        string OutputChannel { get; set; }

        [Category("Properties")]
        [Description("Overwrite")]
        bool Overwrite { get; set; }

        /// <summary>
        /// Held as a double so fractional logging rates are kept exactly as entered.
        /// </summary>
        [Category("Properties")]
        [Description("SampleRate")]
        double SampleRate { get; set; }
    }

    /// <summary>
    /// Interface to support the VBox file processor plugin which can provide export facility to Csv file.
    /// </summary>
    public interface ICsvExport
    {
        /// <summary>
        /// The property name differs from the Description key "CustomExportWithCsvOut", so lookups
        /// by description text will not match the member name.
        /// </summary>
        [Category("Data Structure")]
        [Description("CustomExportWithCsvOut")]
        bool CsvExport { get; set; }
    }

    /// <summary>
    /// Converts a channel from InboundSampleRate to OutboundSampleRate; for example, 100 inbound to
    /// 10 outbound combines each 10 input samples into one output sample according to
    /// AveragingType.
    /// </summary>
    [CLSCompliant(false)]
    public interface IDownsamplePlugin
    {
        /// <summary>
        /// Sample rate expected for the output channels (Converted channel)
        /// </summary>
        [Category("Properties")]
        [Description("OutboundSampleRate")]
        int OutboundSampleRate { get; set; }

        /// <summary>
        /// Sample rate that is expected on the input channels of this plugin
        /// </summary>
        [Category("Properties")]
        [Description("InboundSampleRate")]
        int InboundSampleRate { get; set; }

        /// <summary>
        /// Specifies the averaging type.option(direct, average, Mid-point)
        /// </summary>
        [Category("Properties")]
        [Description("AveragingType")]
        AveragingType AveragingType { get; set; }
    }

    /// <summary>
    /// Interface for implementing a plugin that uses the Lane class.
    /// </summary>
    [CLSCompliant(false)]
    public interface ILaneDeparture
    {
        /// <summary>
        /// Gets or sets the Lane object
        /// </summary>
        [Category("Properties")]
        [Description("Lane")]
        [ExpandableObject]
        Lane Lane { get; set; }

        /// <summary>
        /// Gets or sets the Stop Line object
        /// </summary>
        [Category("Properties")]
        [Description("StopLine")]
        [ExpandableObject]
        Lane StopLine { get; set; }

        /// <summary>
        /// Gets or sets the Left Measurement Point X value
        /// </summary>
        [Category("Properties")]
        [Description("LeftMeasurementPointX")]
        double LeftMeasurementPointX { get; set; }

        /// <summary>
        /// Gets or sets the Left Measurement Point Y value
        /// </summary>
        [Category("Properties")]
        [Description("LeftMeasurementPointY")]
        double LeftMeasurementPointY { get; set; }

        /// <summary>
        /// Gets or sets the Right Measurement Point X value
        /// </summary>
        [Category("Properties")]
        [Description("RightMeasurementPointX")]
        double RightMeasurementPointX { get; set; }

        /// <summary>
        /// Gets or sets the Right Measurement Point Y value
        /// </summary>
        [Category("Properties")]
        [Description("RightMeasurementPointY")]
        double RightMeasurementPointY { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Front value
        /// </summary>
        [Category("Properties")]
        [DisplayName(@"Distance To Front (m)")]
        [Description("DistanceToFront")]
        [PropertyOrder(100)]
        double DistanceToFront { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Back value
        /// </summary>
        [Category("Properties")]
        [DisplayName(@"Distance To Back (m)")]
        [Description("DistanceToBack")]
        [PropertyOrder(101)]
        double DistanceToBack { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Left value
        /// </summary>
        [Category("Properties")]
        [DisplayName(@"Distance To Left (m)")]
        [Description("DistanceToLeft")]
        [PropertyOrder(102)]
        double DistanceToLeft { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Right value
        /// </summary>
        [Category("Properties")]
        [DisplayName(@"Distance To Right (m)")]
        [Description("DistanceToRight")]
        [PropertyOrder(103)]
        double DistanceToRight { get; set; }

        /// <summary>
        /// Gets or sets the Distance Calculation Mode.
        /// </summary>
        [Category("Properties")]
        [DisplayName(@"Lane Separation Calculation Mode")]
        [Description("CalculationMode")]
        LaneSeperationCalculationMode CalculationMode { get; set; }

        /// <summary>
        /// Gets or sets the Stop Line Distance Calculation Mode.
        /// </summary>
        [Category("Lane Radar Stop Line Settings")]
        [DisplayName(@"Lane Radar Separation Calculation Mode")]
        [Description("StopLineCalculationMode")]
        [PropertyOrder(105)]
        StopLineSeparationCalculationMode StopLineCalculationMode { get; set; }

        /// <summary>
        /// Gets or sets the Channels Allowed value
        /// </summary>
        [DisplayName(@"Source Channels")]
        [Description("ChannelsAllowed")]
        [Category("Source Channels")]
        ChannelSelections ChannelsAllowed { get; set; }

        /// <summary>
        /// Gets or sets the plugin OverWrite behaviour.
        /// </summary>
        [Category("Properties")]
        [DisplayName(@"Overwrite Existing Channels Only When Distance Is Less")]
        [Description("OverWriteExistingChannelsOnlyWhenDistanceIsLess")]
        bool OverWriteExistingChannelsOnlyWhenDistanceIsLess { get; set; }

        /// <summary>
        /// Gets or sets the Distance Smoothing Length in meters.
        /// </summary>
        [Category(@"Smoothing")]
        [DisplayName(@"Smoothing Distance (m)")]
        [Description("SmoothingDistance")]
        double SmoothingDistance { get; set; }

        /// <summary>
        /// Gets or sets the Minimum Speed Threshold in kph.
        /// </summary>
        [Category(@"Calculations")]
        [DisplayName(@"Minimum Speed Threshold (kph)")]
        [Description("MinimumSpeedThreshold")]
        double MinimumSpeedThreshold { get; set; }

        /// <summary>
        /// No Description attribute here, unlike the other properties, so the property grid shows
        /// only the display name for this entry.
        /// </summary>
        [Category(@"Heading")]
        [DisplayName(@"True Heading Smoothing Level")]
        int TrueHeadingSmoothingLevel { get; set; }

        /// <summary>
        /// Provides the Strategy with a VBoxFileProcessor Plugin MEF instance so that
        /// direct access can be made to that Objects channels and events.
        /// </summary>
        VBoxFileProcessorPluginBase Parent { get; set; }
    }

    /// <summary>
    /// Interface for implementing a plugin that uses the Point class.
    /// </summary> 
    [CLSCompliant(false)]
    public interface IVehicleSeparation
    {
        /// <summary>
        /// Gets or sets the Vehicle object
        /// </summary>
        [Category("Target Vehicle")]
        [Description("TargetVehicle")]
        [DisplayName(@"Configuration")]
        [PropertyOrder(94)]
        [ExpandableObject]
        Vehicle TargetVehicle { get; set; }

        /// <summary>
        /// Gets or sets the static point.
        /// </summary>
        [Category("Target Static Point")]
        [Description("TargetStaticPoint")]
        [DisplayName(@"Configuration")]
        [PropertyOrder(98)]
        [ExpandableObject]
        StaticPoint TargetStaticPoint { get; set; }

        /// <summary>
        /// Gets or sets the Point of the Source Vehicle
        /// </summary>
        [Category("Source Vehicle")]
        [Description("VehicleMeasurementPoint")]
        [DisplayName(@"Configuration")]
        [ExpandableObject]
        VehicleMeasurementPoint VehicleMeasurementPoint { get; set; }

        /// <summary>
        /// Gets or sets the SeparationMeasurementPointX value
        /// </summary>
        [Category("Distance Output Settings")]
        [Description("SeparationMeasurementPointX")]
        [DisplayName(@"Separation Measurement Point X (m)")]
        double SeparationMeasurementPointX { get; set; }

        /// <summary>
        /// Gets or sets the SeparationMeasurementPointY value
        /// </summary>
        [Category("Distance Output Settings")]
        [Description("SeparationMeasurementPointY")]
        [DisplayName(@"Separation Measurement Point Y (m)")]
        double SeparationMeasurementPointY { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Front value
        /// </summary>
        [Category(@"Distance Output Settings")]
        [DisplayName(@"Distance To Front (m)")]
        [Description("DistanceToFront")]
        double DistanceToFront { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Back value
        /// </summary>
        [Category(@"Distance Output Settings")]
        [DisplayName(@"Distance To Back (m)")]
        [Description("DistanceToBack")]
        double DistanceToBack { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Left value
        /// </summary>
        [Category(@"Distance Output Settings")]
        [DisplayName(@"Distance To Left (m)")]
        [Description("DistanceToLeft")]
        double DistanceToLeft { get; set; }

        /// <summary>
        /// Gets or sets the Distance To Right value
        /// </summary>
        [Category(@"Distance Output Settings")]
        [DisplayName(@"Distance To Right (m)")]
        [Description("DistanceToRight")]
        double DistanceToRight { get; set; }

        /// <summary>
        /// Gets or sets the Channels Allowed value
        /// </summary>
        [DisplayName(@"Source Channels")]
        [Description("ChannelsAllowed")]
        [Category("Source Channels")]
        ChannelSelections ChannelsAllowed { get; set; }

        /// <summary>
        /// Gets or sets the Target Name in Output Channels.
        /// </summary>
        [DisplayName(@"Target Name in Output Channels")]
        [Description("TargetNameInOutputChannels")]
        [PropertyOrder(110)]
        string TargetNameInOutputChannels { get; set; }

        /// <summary>
        /// Gets or sets the Vehicle Notation
        /// </summary>
        [Category("Target Notation")]
        [Description("VehicleTargetNotation")]
        string VehicleTargetNotation { get; set; }

        /// <summary>
        /// Gets or sets the Vehicle Notation
        /// </summary>
        [Category("Source Notation")]
        [Description("VehicleSourceNotation")]
        string VehicleSourceNotation { get; set; }

        /// <summary>
        /// Gets or sets the Distance Smoothing Length in meters.
        /// </summary>
        [Category(@"Smoothing")]
        [DisplayName(@"Smoothing Distance (m)")]
        [Description("SmoothingDistance")]
        double SmoothingDistance { get; set; }

        /// <summary>
        /// Gets or sets the Minimum Speed Threshold in kph.
        /// </summary>
        [Category(@"Calculations")]
        [DisplayName(@"Minimum Speed Threshold(kph)")]
        [Description("MinimumSpeedThreshold")]
        double MinimumSpeedThreshold { get; set; }

        /// <summary>
        /// Gets or sets the NotToRemoveDistanceChannelAnyway.
        /// </summary>
        [Category(@"Calculations")]
        [DisplayName(@"Not To Remove Distance Channel Anyway")]
        [Description("OverRideMinimumSpeedThreshold")]
        [PropertyOrder(210)]
        bool NotToRemoveDistanceChannelAnyway { get; set; }

        /// <summary>
        /// No Description attribute here either; the level sets how much heading is smoothed before
        /// separation is calculated.
        /// </summary>
        [Category(@"Heading")]
        [DisplayName(@"True Heading Smoothing Level")]
        int TrueHeadingSmoothingLevel { get; set; }

        /// <summary>
        /// Provides the Strategy with a VBoxFileProcessor Plugin MEF instance so that
        /// direct access can be made to that Objects channels and events.
        /// </summary>
        VBoxFileProcessorPluginBase Parent { get; set; }
    }

    /// <summary>
    /// Exposes a read-only selection list, so callers change which channels are selected through
    /// the list, not by replacing it.
    /// </summary>
    [CLSCompliant(false)]
    public interface IStandardCalculatedChannels
    {
        /// <summary>
        /// Gets the Channels selection list
        /// </summary>
        [Category("Source Channels")]
        [Description("CalculatedChannels")]
        ChannelSelections CalculatedChannels { get; }
    }
}
