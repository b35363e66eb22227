/*
 * Computes separation channels between a subject vehicle, a target vehicle and an interruption
 * vehicle by chaining three vehicle-separation plugins and merging their results into the subject
 * samples. UpdateOutgoingData refreshes the incoming channel lists and heading flags and passes
 * the subject time window to the loaded vehicles. It also rebuilds the persisted output channel
 * selections, which only get entries once both other vehicles are loaded and ready. DoWork then
 * configures sv-tg, sv-in and tg-in separation runs limited to those selections, aligns the tg-in
 * results in time with the subject stream and copies each selected channel across. The load and
 * clear commands replace the two vehicle fields and call OutgoingDataChanged so the output is
 * recomputed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.Libraries.Adas;
using Melmevo.VBoxFileProcessor.InterruptionPlugin.Properties;
using Melmevo.VBoxFileProcessor.PluginInterfaces;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.InterruptionPlugin
{
    /// <summary>
    /// The interruption view model.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAR", ProductName = "Interruption", RequiresRegistration = false)]
    [DataContract]
    public class InterruptionPluginViewModel : VBoxFileProcessorPluginBase
    {
        #region Private members
        /// <summary>
        /// The heading channel name.
        /// </summary>
        private const string HeadingChannel = "Angle-{0}";

        /// <summary>
        /// The interruption notation.
        /// </summary>
        private const string InterruptionNotation = "in";

        /// <summary>
        /// The lateral range channel name.
        /// </summary>
        private const string LateralRangeChannel = "LatR{0}-{1}";

        /// <summary>
        /// The lateral speed channel name.
        /// </summary>
        private const string LateralSpeedChannel = "LatS{0}-{1}";

        /// <summary>
        /// The longitudinal acceleration channel name.
        /// </summary>
        private const string LongAccChannel = "Accel-{0}";

        /// <summary>
        /// The longitudinal range channel name.
        /// </summary>
        private const string LongitudinalRangeChannel = "LngR{0}-{1}";

        /// <summary>
        /// The longitudinal speed channel name.
        /// </summary>
        private const string LongitudinalSpeedChannel = "LngS{0}-{1}";

        /// <summary>
        /// The relative speed channel name.
        /// </summary>
        private const string RelativeSpeedChannel = "RelSpd{0}{1}";

        /// <summary>
        /// The source notation.
        /// </summary>
        private const string SourceNotation = "sv";

        /// <summary>
        /// The speed channel name.
        /// </summary>
        private const string SpeedChannel = "Spd-{0}";

        /// <summary>
        /// The target notation.
        /// </summary>
        private const string TargetNotation = "tg";

        /// <summary>
        /// The time to cross 2 channel name.
        /// </summary>
        private const string TimeToCross2Channel = "T2C2{0}-{1}";
        
        /// <summary>
        /// The time to cross channel name.
        /// </summary>
        private const string TimeToCrossChannel = "T2C{0}-{1}";

        /// <summary>
        /// The clear interruption vehicle file command.
        /// </summary>
        private MelmevoCommand clearInterruptionVehicleFileCommand;

        /// <summary>
        /// The clear target vehicle file command.
        /// </summary>
        private MelmevoCommand clearTargetVehicleFileCommand;

        /// <summary>
        /// The distance to back value.
        /// </summary>
        [DataMember]
        private double distanceToBack = 0.01;

        /// <summary>
        /// The distance to front value.
        /// </summary>
        [DataMember]
        private double distanceToFront = 0.01;

        /// <summary>
        /// The distance to left value.
        /// </summary>
        [DataMember]
        private double distanceToLeft = 0.01;

        /// <summary>
        /// The distance to right value.
        /// </summary>
        [DataMember]
        private double distanceToRight = 0.01;

        /// <summary>
        /// The duplicate channel name.
        /// </summary>
        private string duplicateChannelName;

        /// <summary>
        /// The incoming additional channels.
        /// </summary>
        private ReadOnlyCollection<string> incomingAdditionalChannels;

        /// <summary>
        /// The incoming standard channels.
        /// </summary>
        private ReadOnlyCollection<string> incomingStandardChannels;

        /// <summary>
        /// The interruption channels.
        /// </summary>
        [DataMember]
        private ChannelSelections interruptionChannels;

        /// <summary>
        /// The interruption heading channel.
        /// </summary>
        private string interruptionHeadingChannel;

        /// <summary>
        /// The interruption long acc channel.
        /// </summary>
        private string interruptionLongAccChannel;

        /// <summary>
        /// The interruption speed channel.
        /// </summary>
        private string interruptionSpeedChannel;

        /// <summary>
        /// The interruption relative speed channel.
        /// </summary>
        private string interruptionRelativeSpeedChannel;

        /// <summary>
        /// The interruption vehicle.
        /// </summary>
        [DataMember]
        private Vehicle interruptionVehicle;

        /// <summary>
        /// The load interruption vehicle file command.
        /// </summary>
        private MelmevoCommand loadInterruptionVehicleFileCommand;

        /// <summary>
        /// The load target vehicle file command.
        /// </summary>
        private MelmevoCommand loadTargetVehicleFileCommand;

        /// <summary>
        /// The main vehicle incoming data.
        /// </summary>
        private MelmevoDataFile.File.Details mainVehicleIncomingData;

        /// <summary>
        /// The minimum speed threshold value.
        /// </summary>
        [DataMember]
        private double minimumSpeedThreshold = 5;

        /// <summary>
        /// The selections changed action.
        /// </summary>
        private Action selectionsChanged;

        /// <summary>
        /// The separation measurement point x.
        /// </summary>
        [DataMember]
        private double separationMeasurementPointX;

        /// <summary>
        /// The separation measurement point y.
        /// </summary>
        [DataMember]
        private double separationMeasurementPointY;

        /// <summary>
        /// The smoothing distance value.
        /// </summary>
        [DataMember]
        private double smoothingDistance = 2;

        /// <summary>
        /// The subject vehicle comments.
        /// </summary>
        private MelmevoDataFile.File.Section subjectVehicleComments;

        /// <summary>
        /// The target long acc channel.
        /// </summary>
        private string targetLongAccChannel;

        /// <summary>
        /// The target speed channel.
        /// </summary>
        private string targetSpeedChannel;

        /// <summary>
        /// The target vehicle.
        /// </summary>
        [DataMember]
        private Vehicle targetVehicle;

        /// <summary>
        /// The time range.
        /// </summary>
        private string timeRange;

        /// <summary>
        /// True heading smoothing level value.
        /// </summary>
        [DataMember]
        private int trueHeadingSmoothingLevel = 5;

        /// <summary>
        /// The vehicle measurement point.
        /// </summary>
        [DataMember]
        private VehicleMeasurementPoint vehicleMeasurementPoint;
       
        /// <summary>
        /// Set by UpdateOutgoingData: true when the additional channels of any subject file include
        /// one of four true-heading channel names, and false when there is no incoming data.
        /// </summary>
        private bool atleastOneSubjectHasTrueHeading;

        /// <summary>
        /// Set by UpdateOutgoingData: true when none of the four heading names is in the
        /// intersection of the subject files' additional channels. For a single file it is the
        /// negation of the other flag, and with no incoming data it is false.
        /// </summary>
        private bool atleastOneSubjectHasNoTrueHeading;

        #endregion

        #region Public properties
        /// <summary>
        /// Gets the category.
        /// </summary>
        public override Category Category
        {
            get
            {
                return Category.Analytic;
            }
        }

        /// <summary>
        /// Gets the clear interruption vehicle file command.
        /// </summary>
        public MelmevoCommand ClearInterruptionVehicleFileCommand
        {
            get
            {
                // Created on first access and then cached, so every read returns the same command
                // instance. CanClearInterruptionVehicleFile enables it only while an interruption
                // vehicle is loaded.
                return clearInterruptionVehicleFileCommand ?? (clearInterruptionVehicleFileCommand = new Melmevo.Core.Win.MelmevoCommand(ClearInterruptionVehicleFile, CanClearInterruptionVehicleFile));
            }
        }

        /// <summary>
        /// Gets the clear target vehicle file command.
        /// </summary>
        public MelmevoCommand ClearTargetVehicleFileCommand
        {
            get
            {
                // Cached like the interruption command and enabled only while targetVehicle is
                // non-null. Executing it drops the target vehicle and calls OutgoingDataChanged.
                return clearTargetVehicleFileCommand ?? (clearTargetVehicleFileCommand = new Melmevo.Core.Win.MelmevoCommand(ClearTargetVehicleFile, CanClearTargetVehicleFile));
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        /// <summary>
        /// Gets or sets the distance to back.
        /// </summary>
        public double DistanceToBack
        {
            get
            {
                return distanceToBack;
            }

            set
            {
                // Compared before assigning, so setting an equal value raises no PropertyChanged.
                // DoWork passes the value as the subject's rear extent to the sv-tg and sv-in runs
                // only; the tg-in run uses the target vehicle's own DistanceToBack.
                if (distanceToBack != value)
                {
                    distanceToBack = value;
                    OnPropertyChanged("DistanceToBack");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to front.
        /// </summary>
        public double DistanceToFront
        {
            get
            {
                return distanceToFront;
            }

            set
            {
                // Passed to the two runs that use the subject as source. The tg-in run takes the
                // front extent from the target vehicle.
                if (distanceToFront != value)
                {
                    distanceToFront = value;
                    OnPropertyChanged("DistanceToFront");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to left.
        /// </summary>
        public double DistanceToLeft
        {
            get
            {
                return distanceToLeft;
            }

            set
            {
                // Notified only on change, and used like the other subject extents in the first
                // two separation runs.
                if (distanceToLeft != value)
                {
                    distanceToLeft = value;
                    OnPropertyChanged("DistanceToLeft");
                }
            }
        }

        /// <summary>
        /// Right-hand extent of the subject. Like the other three distances it defaults to 0.01, is
        /// persisted, and reaches only the sv-tg and sv-in runs.
        /// </summary>
        public double DistanceToRight
        {
            get
            {
                return distanceToRight;
            }

            set
            {
                if (distanceToRight != value)
                {
                    distanceToRight = value;
                    OnPropertyChanged("DistanceToRight");
                }
            }
        }

        /// <summary>
        /// Gets or sets the duplicate channel name.
        /// </summary>
        public string DuplicateChannelName
        {
            get
            {
                return duplicateChannelName;
            }

            set
            {
                // Assigned and notified unconditionally, even when the value is unchanged. Any
                // non-empty value makes whole-object Validate report an error.
                duplicateChannelName = value;
                OnPropertyChanged("DuplicateChannelName");
            }
        }

        /// <summary>
        /// Gets the incoming additional channels.
        /// </summary>
        public ReadOnlyCollection<string> IncomingAdditionalChannels
        {
            get
            {
                // Null until UpdateOutgoingData first runs with non-null data that this plugin did
                // not change itself. A new collection is built there each time.
                return incomingAdditionalChannels;
            }
        }

        /// <summary>
        /// Gets the incoming standard channels.
        /// </summary>
        public ReadOnlyCollection<string> IncomingStandardChannels
        {
            get
            {
                // Filled by UpdateOutgoingData from the VBoxChannel flags present in the incoming
                // data, or in the union across files for multiple-file input.
                return incomingStandardChannels;
            }
        }

        /// <summary>
        /// Gets the interruption channels.
        /// </summary>
        public ChannelSelections InterruptionChannels
        {
            get
            {
                // Persisted selections. UpdateOutgoingData replaces the instance with a new copy
                // on every call, so a holder of the old collection must re-read after the
                // InterruptionChannels change notification.
                return interruptionChannels;
            }
        }

        /// <summary>
        /// Gets or sets the interruption vehicle.
        /// </summary>
        public Vehicle InterruptionVehicle
        {
            get
            {
                return interruptionVehicle;
            }

            set
            {
               // Plain assignment with no PropertyChanged, CalculateTimeRange or
               // OutgoingDataChanged call, unlike LoadInterruptionVehicleFile and
               // ClearInterruptionVehicleFile.
               interruptionVehicle = value;
            }
        }

        /// <summary>
        /// Gets the load interruption vehicle file command.
        /// </summary>
        public MelmevoCommand LoadInterruptionVehicleFileCommand
        {
            get
            {
                // Always executable. Executing it shows a file dialog and, on confirmation,
                // replaces the interruption vehicle with one built from the chosen files.
                return loadInterruptionVehicleFileCommand ?? (loadInterruptionVehicleFileCommand = new Melmevo.Core.Win.MelmevoCommand(LoadInterruptionVehicleFile, CanLoadInterruptionVehicleFile));
            }
        }

        /// <summary>
        /// Gets the load target vehicle file command.
        /// </summary>
        public MelmevoCommand LoadTargetVehicleFileCommand
        {
            get
            {
                // Same pattern as the interruption load command, but for the target vehicle.
                return loadTargetVehicleFileCommand ?? (loadTargetVehicleFileCommand = new Melmevo.Core.Win.MelmevoCommand(LoadTargetVehicleFile, CanLoadTargetVehicleFile));
            }
        }

        /// <summary>
        /// Gets or sets the minimum speed threshold value.
        /// </summary>
        public double MinimumSpeedThreshold
        {
            get
            {
                return minimumSpeedThreshold;
            }

            set
            {
                // Notified only on change. The value is handed to each Vehicle when
                // LoadTargetVehicleFile or LoadInterruptionVehicleFile creates it, so a later
                // change does not reach an already loaded vehicle through this setter. DoWork
                // passes it to all three separation runs.
                if (minimumSpeedThreshold != value)
                {
                    minimumSpeedThreshold = value;
                    OnPropertyChanged("MinimumSpeedThreshold");
                }
            }
        }

        /// <summary>
        /// Gets if it is false tha may be interpoled in other plugins in Main Processor.
        /// </summary>
        public override bool MultipleInputFilesNeedToHaveSameLogRate
        {
            get
            {
                // Returns true: all subject input files must share one log rate.
                // CalculateTimeRange passes a single LogRateHz to the vehicles.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the selections changed action.
        /// </summary>
        public Action SelectionsChanged
        {
            get
            {
                return selectionsChanged;
            }

            set
            {
                // UpdateOutgoingData sets this to null while it rebuilds the selections and
                // restores ChannelSelectionChanged in its finally block. During the rebuild, the
                // handler that calls OutgoingDataChanged is therefore not available through this
                // property.
                selectionsChanged = value;
                OnPropertyChanged("SelectionsChanged");
            }
        }

        /// <summary>
        /// Gets or sets the separation measurement point x.
        /// </summary>
        public double SeparationMeasurementPointX
        {
            get
            {
                return separationMeasurementPointX;
            }

            set
            {
                // Passed as the separation measurement point X to the sv-tg and sv-in runs only.
                // The tg-in run uses the target vehicle's XOffset instead.
                if (separationMeasurementPointX != value)
                {
                    separationMeasurementPointX = value;
                    OnPropertyChanged("SeparationMeasurementPointX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the separation measurement point y.
        /// </summary>
        public double SeparationMeasurementPointY
        {
            get
            {
                return separationMeasurementPointY;
            }

            set
            {
                // Y counterpart of the point above. It is replaced by the target vehicle's YOffset
                // in the tg-in run.
                if (separationMeasurementPointY != value)
                {
                    separationMeasurementPointY = value;
                    OnPropertyChanged("SeparationMeasurementPointY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the smoothing distance value.
        /// </summary>
        public double SmoothingDistance
        {
            get
            {
                return smoothingDistance;
            }

            set
            {
                // Passed unchanged to all three separation runs. It defaults to 2 and is
                // persisted.
                if (smoothingDistance != value)
                {
                    smoothingDistance = value;
                    OnPropertyChanged("SmoothingDistance");
                }
            }
        }

        /// <summary>
        /// Gets or sets the target vehicle.
        /// </summary>
        public Vehicle TargetVehicle
        {
            get
            {
                return targetVehicle;
            }

            set
            {
                // Plain assignment with no notification and no time range update, unlike
                // LoadTargetVehicleFile and ClearTargetVehicleFile.
                targetVehicle = value;
            }
        }

        /// <summary>
        /// Gets or sets the time range.
        /// </summary>
        public string TimeRange
        {
            get
            {
                return timeRange;
            }

            set
            {
                // UpdateOutgoingData sets this to the subject's start and end times in hundredths
                // of seconds, joined by " - ". It is empty for multiple-file input, missing times
                // or no data.
                if (timeRange != value)
                {
                    timeRange = value;
                    OnPropertyChanged("TimeRange");
                }
            }
        }

        /// <summary>
        /// Reports whether any subject input carries a true-heading channel. The setter notifies
        /// only on change.
        /// </summary>
        public bool AtleastOneSubjectHasTrueHeading
        {
            get
            {
                return atleastOneSubjectHasTrueHeading;
            }

            set
            {
                if (value != atleastOneSubjectHasTrueHeading)
                {
                    atleastOneSubjectHasTrueHeading = value;
                    OnPropertyChanged("AtleastOneSubjectHasTrueHeading");
                }
            }
        }

        /// <summary>
        /// Reports whether the subject input lacks a true-heading channel, as computed in
        /// UpdateOutgoingData. The setter notifies only on change.
        /// </summary>
        public bool AtleastOneSubjectHasNoTrueHeading
        {
            get
            {
                return atleastOneSubjectHasNoTrueHeading;
            }

            set
            {
                if (value != atleastOneSubjectHasNoTrueHeading)
                {
                    atleastOneSubjectHasNoTrueHeading = value;
                    OnPropertyChanged("AtleastOneSubjectHasNoTrueHeading");
                }
            }
        }
        /// <summary>
        /// Gets or sets the true heading smoothing level value.
        /// </summary>
        public int TrueHeadingSmoothingLevel
        {
            get
            {
                return trueHeadingSmoothingLevel;
            }

            set
            {
                // Passed to all three separation runs. It defaults to 5 and is persisted.
                if (trueHeadingSmoothingLevel != value)
                {
                    trueHeadingSmoothingLevel = value;
                    OnPropertyChanged("TrueHeadingSmoothingLevel");
                }
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        /// <summary>
        /// Gets or sets the vehicle measurement point.
        /// </summary>
        public VehicleMeasurementPoint VehicleMeasurementPoint
        {
            get
            {
                return vehicleMeasurementPoint;
            }

            set
            {
                // Shared by all three separation runs, including tg-in, which otherwise takes its
                // geometry from the target vehicle.
                if (vehicleMeasurementPoint != value)
                {
                    vehicleMeasurementPoint = value;
                    OnPropertyChanged("VehicleMeasurementPoint");
                }
            }
        }

        /// <summary>
        /// Gets the vehicle measurement point data source.
        /// </summary>
        public Dictionary<VehicleMeasurementPoint, string> VehicleMeasurementPointDataSource
        {
            get
            {
                // Builds a new dictionary on every read, mapping each VehicleMeasurementPoint
                // value to its LocalisedString text. The keys follow the order Enum.GetValues
                // returns.
                return Enum.GetValues(typeof(VehicleMeasurementPoint)).Cast<VehicleMeasurementPoint>().ToDictionary(c => c, c => c.LocalisedString());
            }
        }

        /// <summary>
        /// Gets a value indicating whether all plugins in plugins connected must be same manufacturer to work.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get
            {
                // Returns true whatever the plugin's state.
                return true;
            }
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Does the work.
        /// </summary>
        /// <param name="details">
        /// The file Details.
        /// </param>
        /// <param name="data">
        /// The file data.
        /// </param>
        /// <param name="additionalFilesUsed">
        /// Additional files used with set file details and data.
        /// </param>
        /// <returns>
        /// The data after it has been processed.
        /// </returns>
        public override IEnumerable<Sample> DoWork(MelmevoDataFile.File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Checked on the incoming details before any run, because every separation run is told
            // to keep its Distance channel. At the end this flag decides whether that channel is
            // removed from each output sample, so Distance stays in the output only if the input
            // had it.
            bool distanceChannelNotExistsAlready = details.AvailableCanChannels.All(c => c.Name != "Distance");

            // First run, subject (sv) against target (tg). It may write only selections whose
            // names contain "sv-tg", such as "LngRsv-tg", plus the target speed and acceleration
            // channels "Spd-tg" and "Accel-tg", whose names lack that pattern.
            var vehicleSeperationPluginSbjInterruption = GetAnotherPlugin<IVehicleSeparation>(details);
            vehicleSeperationPluginSbjInterruption.ChannelsAllowed = new ChannelSelections(interruptionChannels.Where(c => c.Name.Contains(SourceNotation + '-' + TargetNotation) || c.Name == targetSpeedChannel || c.Name == targetLongAccChannel));
            // Every run receives this plugin as Parent, both notations, and an empty
            // TargetNameInOutputChannels.
            vehicleSeperationPluginSbjInterruption.Parent = this;
            vehicleSeperationPluginSbjInterruption.TargetVehicle = targetVehicle;
            vehicleSeperationPluginSbjInterruption.VehicleTargetNotation = TargetNotation;
            vehicleSeperationPluginSbjInterruption.VehicleSourceNotation = SourceNotation;
            vehicleSeperationPluginSbjInterruption.TargetNameInOutputChannels = string.Empty;
            // For the subject-sourced runs, the extents and measurement point come from this
            // plugin's own settings.
            vehicleSeperationPluginSbjInterruption.DistanceToBack = DistanceToBack;
            vehicleSeperationPluginSbjInterruption.DistanceToFront = DistanceToFront;
            vehicleSeperationPluginSbjInterruption.DistanceToLeft = DistanceToLeft;
            vehicleSeperationPluginSbjInterruption.DistanceToRight = DistanceToRight;
            vehicleSeperationPluginSbjInterruption.SeparationMeasurementPointX = SeparationMeasurementPointX;
            vehicleSeperationPluginSbjInterruption.SeparationMeasurementPointY = SeparationMeasurementPointY;
            vehicleSeperationPluginSbjInterruption.VehicleMeasurementPoint = VehicleMeasurementPoint;
            vehicleSeperationPluginSbjInterruption.SmoothingDistance = smoothingDistance;
            vehicleSeperationPluginSbjInterruption.MinimumSpeedThreshold = minimumSpeedThreshold;
            vehicleSeperationPluginSbjInterruption.TrueHeadingSmoothingLevel = trueHeadingSmoothingLevel;
            // Keeps the Distance channel in this run's output; see distanceChannelNotExistsAlready
            // for when it is removed again.
            vehicleSeperationPluginSbjInterruption.NotToRemoveDistanceChannelAnyway = true;
            ((VBoxFileProcessorPluginBase)vehicleSeperationPluginSbjInterruption).CheckIncomingData(details, false);
            // The output of this run becomes the input of the second run, so the subject stream
            // collects both sets of channels.
            var resultsSbjInterruption = ((VBoxFileProcessorPluginBase)vehicleSeperationPluginSbjInterruption).DoWork(details, data, additionalFilesUsed);

            // Second run, subject against interruption (in). "RelSpd{0}{1}" gives "RelSpdsvin",
            // which has no dash and so does not contain "sv-in". That is why the relative speed
            // name is listed explicitly, together with the speed, acceleration and heading names.
            var vehicleSeperationPluginSbjTarget = GetAnotherPlugin<IVehicleSeparation>(details);
            vehicleSeperationPluginSbjTarget.ChannelsAllowed = new ChannelSelections(interruptionChannels.Where(c => c.Name.Contains(SourceNotation + '-' + InterruptionNotation) || c.Name == interruptionSpeedChannel || c.Name == interruptionLongAccChannel || c.Name == interruptionHeadingChannel || c.Name == interruptionRelativeSpeedChannel));
            vehicleSeperationPluginSbjTarget.Parent = this;
            // The interruption vehicle is the target of this run, and the subject stays the
            // source.
            vehicleSeperationPluginSbjTarget.TargetVehicle = interruptionVehicle;
            vehicleSeperationPluginSbjTarget.VehicleTargetNotation = InterruptionNotation;
            vehicleSeperationPluginSbjTarget.VehicleSourceNotation = SourceNotation;
            vehicleSeperationPluginSbjTarget.TargetNameInOutputChannels = string.Empty;
            vehicleSeperationPluginSbjTarget.DistanceToBack = DistanceToBack;
            vehicleSeperationPluginSbjTarget.DistanceToFront = DistanceToFront;
            vehicleSeperationPluginSbjTarget.DistanceToLeft = DistanceToLeft;
            vehicleSeperationPluginSbjTarget.DistanceToRight = DistanceToRight;
            vehicleSeperationPluginSbjTarget.SeparationMeasurementPointX = SeparationMeasurementPointX;
            vehicleSeperationPluginSbjTarget.SeparationMeasurementPointY = SeparationMeasurementPointY;
            vehicleSeperationPluginSbjTarget.VehicleMeasurementPoint = VehicleMeasurementPoint;
            vehicleSeperationPluginSbjTarget.SmoothingDistance = smoothingDistance;
            vehicleSeperationPluginSbjTarget.MinimumSpeedThreshold = minimumSpeedThreshold;
            vehicleSeperationPluginSbjTarget.TrueHeadingSmoothingLevel = trueHeadingSmoothingLevel;
            vehicleSeperationPluginSbjTarget.NotToRemoveDistanceChannelAnyway = true;
            ((VBoxFileProcessorPluginBase)vehicleSeperationPluginSbjTarget).CheckIncomingData(details, false);
            // Chained onto the first run's stream, so resultsSbjInterruption now holds the subject
            // samples with the sv-tg and sv-in channels.
            resultsSbjInterruption = ((VBoxFileProcessorPluginBase)vehicleSeperationPluginSbjTarget).DoWork(details, resultsSbjInterruption, additionalFilesUsed);

            // Third run, with the target as source and the interruption vehicle as target. Only
            // names containing "tg-in" pass, for example "LngRtg-in" and "T2Ctg-in".
            var vehicleSeperationPluginTargetInterruption = GetAnotherPlugin<IVehicleSeparation>(details);
            vehicleSeperationPluginTargetInterruption.ChannelsAllowed = new ChannelSelections(interruptionChannels.Where(c => c.Name.Contains(TargetNotation + '-' + InterruptionNotation)));
            vehicleSeperationPluginTargetInterruption.Parent = this;
            vehicleSeperationPluginTargetInterruption.TargetVehicle = interruptionVehicle;
            vehicleSeperationPluginTargetInterruption.VehicleTargetNotation = InterruptionNotation;
            vehicleSeperationPluginTargetInterruption.VehicleSourceNotation = TargetNotation;
            vehicleSeperationPluginTargetInterruption.TargetNameInOutputChannels = string.Empty;
            // Here the target vehicle is the source, so its own extents and X/Y offsets replace
            // the subject settings used by the first two runs.
            vehicleSeperationPluginTargetInterruption.DistanceToBack = targetVehicle.DistanceToBack;
            vehicleSeperationPluginTargetInterruption.DistanceToFront = targetVehicle.DistanceToFront;
            vehicleSeperationPluginTargetInterruption.DistanceToLeft = targetVehicle.DistanceToLeft;
            vehicleSeperationPluginTargetInterruption.DistanceToRight = targetVehicle.DistanceToRight;
            vehicleSeperationPluginTargetInterruption.SeparationMeasurementPointX = targetVehicle.XOffset;
            vehicleSeperationPluginTargetInterruption.SeparationMeasurementPointY = targetVehicle.YOffset;
            // The measurement point choice, smoothing distance, speed threshold and heading
            // smoothing still come from this plugin.
            vehicleSeperationPluginTargetInterruption.VehicleMeasurementPoint = VehicleMeasurementPoint;
            vehicleSeperationPluginTargetInterruption.SmoothingDistance = smoothingDistance;
            vehicleSeperationPluginTargetInterruption.MinimumSpeedThreshold = minimumSpeedThreshold;
            vehicleSeperationPluginTargetInterruption.TrueHeadingSmoothingLevel = trueHeadingSmoothingLevel;
            vehicleSeperationPluginTargetInterruption.NotToRemoveDistanceChannelAnyway = true;
            ((VBoxFileProcessorPluginBase)vehicleSeperationPluginTargetInterruption).CheckIncomingData(targetVehicle.VehicleDetails, false);
            var resultsTargetInterruption = ((VBoxFileProcessorPluginBase)vehicleSeperationPluginTargetInterruption).DoWork(targetVehicle.VehicleDetails, targetVehicle.VehicleData, additionalFilesUsed);
            // Pairs the subject samples with the target-sourced results by time. Each pair exposes
            // Subject and a Target that may be null.
            var aligned = HelperFunctions.GetTimeAlignedData(resultsSbjInterruption, resultsTargetInterruption, true);

            foreach (TimeAlignedData item in aligned)
            {
                // Only the third run's allowed channels are copied here; the first two runs
                // already wrote theirs into the subject samples.
                foreach (var channel in vehicleSeperationPluginTargetInterruption.ChannelsAllowed)
                {
                    // Unselected channels are skipped, so they are neither added to nor
                    // overwritten in the subject sample.
                    if (channel.Selected)
                    {
                        // Defaults to 0 when no target sample was paired with this time or the
                        // sample lacks the channel. For example, a subject sample with a null
                        // Target still gets "LngRtg-in" with value 0 if that selection is on.
                        double value = 0;
                        if (item.Target != null)
                        {
                            var chnl = item.Target.CanChannels.Channels.FirstOrDefault(c => c.Name == channel.Name);
                            if (chnl != null)
                            {
                                value = chnl.Value;
                            }
                        }

                        // Looked up by exact name. An existing channel gets the new value and the
                        // selection's units; otherwise a new channel is appended to the subject
                        // sample.
                        var cC = item.Subject.CanChannels.Channels.FirstOrDefault(c => c.Name == channel.Name);
                        if (cC == null)
                        {
                            cC = new MelmevoChannel(channel.Name, value, channel.Units);
                            item.Subject.CanChannels.Channels.Add(cC);
                        }
                        else
                        {
                            cC.Value = value;
                            cC.Units = channel.Units;
                        }
                    }
                }

                // Removes the Distance channel the runs were told to keep, when the incoming
                // details had none. First requires such a channel to be present in each subject
                // sample at this point.
                if (distanceChannelNotExistsAlready)
                {
                    item.Subject.CanChannels.Channels.Remove(item.Subject.CanChannels.Channels.First(c => c.Name == "Distance"));
                }

                // Because this method is an iterator, the whole body, including the plugin setup
                // above, runs only when the caller starts enumerating, and samples are produced
                // one at a time.
                yield return item.Subject;
            }
        }

        /// <summary>
        /// Validates the specified property.
        /// </summary>
        /// <param name="propertyName">
        /// The property to validate.
        /// </param>
        /// <returns>
        /// The validation.
        /// </returns>
        public override string Validate(string propertyName)
        {
            // Only whole-object validation, with a null or empty property name, can fail. Requests
            // for any named property always get an empty string.
            if (string.IsNullOrEmpty(propertyName))
            {
                // Any recorded duplicate channel name blocks the plugin.
                if (!string.IsNullOrEmpty(DuplicateChannelName))
                {
                    // The same error text is returned for every failing case below.
                    return "NonDisplayedError";
                }

                // A target vehicle is required. The vehicle's indexer, read with an empty key,
                // returning non-empty text marks it as invalid.
                if (targetVehicle == null || !string.IsNullOrEmpty(targetVehicle[string.Empty]))
                {
                    return "NonDisplayedError";
                }

                // The interruption vehicle is optional at this point: null passes, but a loaded
                // vehicle reporting an error fails.
                if (interruptionVehicle != null && !string.IsNullOrEmpty(interruptionVehicle[string.Empty]))
                {
                    return "NonDisplayedError";
                }
            }

            // An empty string means valid.
            return string.Empty;
        }
        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void OnDeserialized(StreamingContext context)
        {
            // The base handling runs first. Then any vehicle whose VehicleDetails was not restored
            // is discarded.
            base.OnDeserialized(context);
            // DoWork and UpdateOutgoingData read VehicleDetails, so a persisted vehicle without
            // details is reset to null and must be loaded again.
            if (targetVehicle?.VehicleDetails == null)
            {
                targetVehicle = null;
            }

            if (interruptionVehicle?.VehicleDetails == null)
            {
                interruptionVehicle = null;
            }
        }
        
        /// <summary>
        /// Refreshes the channel lists, heading flags and time range, then rebuilds the output
        /// channel selections. It appends the selected ones to incomingData.AvailableCanChannels
        /// and returns the same details instance.
        /// </summary>
        protected override Melmevo.FileRoutines.MelmevoDataFile.File.Details UpdateOutgoingData(Melmevo.FileRoutines.MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            // The incoming channel lists are rebuilt only when the change did not come from this
            // plugin; when changedBySelf is true they keep their previous contents.
            if (!changedBySelf && incomingData != null)
            {
                Array enumValues = Enum.GetValues(typeof(VBoxChannel));
                MultipleFileInfo multiple = incomingData.CustomObject as MultipleFileInfo;
                // With multiple input files the union over all files is used, so a channel is
                // listed if any file has it.
                VBoxChannel availableStandardChannels = multiple != null ? multiple.StandardChannelsUnion : incomingData.AvailableChannels;
                ReadOnlyCollection<CanChannel> availableCanChannels = multiple != null ? multiple.AdditionalChannelsUnion : new ReadOnlyCollection<CanChannel>(incomingData.AvailableCanChannels);

                // Keeps each VBoxChannel flag whose bit is set in the mask and converts it to its
                // display string. For example, a mask with two flags set gives two names.
                List<string> availableVBoxChannels = enumValues.Cast<VBoxChannel>().Where(channel => (availableStandardChannels & channel) != 0).Select(channel => GlobalisedEnumConverter.ConvertToString(channel)).ToList();
                List<string> names = availableCanChannels.Select(canChannel => canChannel.Name).ToList();

                incomingStandardChannels = new ReadOnlyCollection<string>(availableVBoxChannels);
                incomingAdditionalChannels = new ReadOnlyCollection<string>(names);

                // Both lists are announced so bound views refresh.
                OnPropertyChanged("IncomingStandardChannels");
                OnPropertyChanged("IncomingAdditionalChannels");
            }

            if (incomingData != null)
            {
                if (incomingData.CustomObject is MultipleFileInfo)
                {
                    // Any of the four heading names anywhere in the union sets this flag.
                    AtleastOneSubjectHasTrueHeading = (incomingData.CustomObject as MultipleFileInfo).AdditionalChannelsUnion.Any(c => c.Name == ChannelNames.TrueHeading || c.Name == ChannelNames.TrueHeading2 || c.Name == ChannelNames.RobotHead || c.Name == ChannelNames.HeadingImu2);
                    // Uses the intersection: true only when none of the four heading names is
                    // common to every file.
                    AtleastOneSubjectHasNoTrueHeading = (incomingData.CustomObject as MultipleFileInfo).AdditionalChannelsIntersection.All(c => c.Name != ChannelNames.TrueHeading && c.Name != ChannelNames.TrueHeading2 && c.Name != ChannelNames.RobotHead && c.Name != ChannelNames.HeadingImu2);
                }
                else
                {
                    // For a single file the two flags are exact opposites.
                    AtleastOneSubjectHasTrueHeading = incomingData.HasNonStandardHeadingChannel();
                    AtleastOneSubjectHasNoTrueHeading = !AtleastOneSubjectHasTrueHeading;
                }
            }
            else
            {
                // With no input, both flags are cleared.
                AtleastOneSubjectHasTrueHeading = false;
                AtleastOneSubjectHasNoTrueHeading = false;
            }

            // The time range text is built only for single-file input where both the start and the
            // end time are present.
            if (incomingData != null && !(incomingData.CustomObject is MultipleFileInfo))
            {
                if (incomingData.StartUtcTime != null && incomingData.EndUtcTime != null)
                {
                    // Both times are printed with TimeUnit.HundredthsSeconds and joined by " - ".
                    TimeRange = incomingData.StartUtcTime.Value.ToString(TimeUnit.HundredthsSeconds) + " - " + incomingData.EndUtcTime.Value.ToString(TimeUnit.HundredthsSeconds);
                }
                else
                {
                    TimeRange = string.Empty;
                }
            }
            else
            {
                TimeRange = string.Empty;
            }

            // Must be stored before CalculateTimeRange, which reads mainVehicleIncomingData to
            // pass the subject time window to the vehicles.
            mainVehicleIncomingData = incomingData;
            CalculateTimeRange();
     
            subjectVehicleComments = incomingData?.Comments;

            // The handler is detached for the rebuild and restored in finally, even if an
            // exception escapes.
            SelectionsChanged = null;
            try
            {
                // Reuses the persisted selection collection when it has entries, so earlier
                // Selected choices survive. AddChannel only adds names that are not there yet.
                ChannelSelections newSelection = InterruptionChannels == null || InterruptionChannels.Count == 0 ? new ChannelSelections() : InterruptionChannels;
                // The channel name fields are cleared here and set again only when both vehicles
                // are ready; otherwise DoWork compares against null names.
                interruptionHeadingChannel = null;
                interruptionLongAccChannel = null;
                interruptionSpeedChannel = null;
                targetLongAccChannel = null;
                targetSpeedChannel = null;

                // Output channels are defined only when both vehicles are loaded and report Ready.
                if (targetVehicle != null && interruptionVehicle != null && targetVehicle.Ready && interruptionVehicle.Ready)
                {
                    // For example, "LngR{0}-{1}" with "tg" and "in" gives "LngRtg-in", which the
                    // third run produces.
                    string lngr = string.Format(LongitudinalRangeChannel, TargetNotation, InterruptionNotation);
                    AddChannel(newSelection, lngr, "m");

                    // "LngRsv-in" comes from the second run and "LngRsv-tg" from the first.
                    string lngrS = string.Format(LongitudinalRangeChannel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, lngrS, "m");

                    string lngrST = string.Format(LongitudinalRangeChannel, SourceNotation, TargetNotation);
                    AddChannel(newSelection, lngrST, "m");

                    // Names such as "Spd-tg" and "Accel-tg" are kept in fields because DoWork
                    // lists them explicitly in the run filters.
                    targetSpeedChannel = string.Format(SpeedChannel, TargetNotation);
                    AddChannel(newSelection, targetSpeedChannel, "km/h");

                    targetLongAccChannel = string.Format(LongAccChannel, TargetNotation);
                    AddChannel(newSelection, targetLongAccChannel, "g");

                    interruptionSpeedChannel = string.Format(SpeedChannel, InterruptionNotation);
                    AddChannel(newSelection, interruptionSpeedChannel, "km/h");

                    interruptionLongAccChannel = string.Format(LongAccChannel, InterruptionNotation);
                    AddChannel(newSelection, interruptionLongAccChannel, "g");

                    string latRS = string.Format(LateralRangeChannel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, latRS, "m");

                    interruptionRelativeSpeedChannel = string.Format(RelativeSpeedChannel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, interruptionRelativeSpeedChannel, "km/h");

                    string lngsST = string.Format(LongitudinalSpeedChannel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, lngsST, "km/h");

                    string latSS = string.Format(LateralSpeedChannel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, latSS, "km/h");

                    // "T2Ctg-in" is written by the third run; "T2Csv-in" and "T2C2sv-in" by the
                    // second.
                    string t2cT = string.Format(TimeToCrossChannel, TargetNotation, InterruptionNotation);
                    AddChannel(newSelection, t2cT, "s");

                    string t2cS = string.Format(TimeToCrossChannel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, t2cS, "s");
                    
                    string t2c2 = string.Format(TimeToCross2Channel, SourceNotation, InterruptionNotation);
                    AddChannel(newSelection, t2c2, "s");

                    // "Angle-in" is offered only when the interruption vehicle's standard channels
                    // include Heading.
                    if ((interruptionVehicle.VehicleDetails.AvailableChannels & VBoxChannel.Heading) != 0)
                    {
                        interruptionHeadingChannel = string.Format(HeadingChannel, InterruptionNotation);
                        AddChannel(newSelection, interruptionHeadingChannel, "degree");
                    }
                }
                else
                {
                    // When the vehicles are not ready, every entry, persisted or not, is removed
                    // from the front until the collection is empty.
                    while (newSelection.Count > 0)
                    {
                        newSelection.RemoveAt(0);
                    }
                }

                // Stored as a new collection copied from the working one, replacing the persisted
                // instance, and then announced.
                interruptionChannels = new ChannelSelections(newSelection);
                OnPropertyChanged("InterruptionChannels");

                // Announces downstream, as a CAN channel named by DisplayName, each selected
                // channel that AddChannel added or refreshed in this pass. Entries that AddChannel
                // did not touch keep their IsComingFromPersistence value.
                foreach (var channel in InterruptionChannels)
                {
                    if (!channel.IsComingFromPersistence)
                    {
                        if (channel.Selected)
                        {
                            // A channel that requires an alternate name is skipped until one is
                            // given.
                            if (!channel.MustAcceptAlternateName || !string.IsNullOrEmpty(channel.AlternateName))
                            {
                                incomingData.AvailableCanChannels.Add(new CanChannel(channel.DisplayName, channel.Units));
                            }
                        }
                    }
                }

                // Returns the details instance it received, now carrying the added channels.
                return incomingData;
            }
            finally
            {
                // Restores the handler that forwards selection edits to OutgoingDataChanged.
                SelectionsChanged = ChannelSelectionChanged;
            }
        }

        /// <summary>
        /// Adds the channel.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="unit">
        /// The unit.
        /// </param>
        private void AddChannel(ChannelSelections target, string name, string unit)
        {
            // Matches by exact name. A new name is added already selected. An existing entry keeps
            // its Selected state and units and is only marked as not from persistence, which lets
            // UpdateOutgoingData announce it.
            ChannelSelection chnl = target.Where(c => c.Name == name).FirstOrDefault();
            if (chnl == null)
            {
                chnl = new ChannelSelection(name, unit) { Selected = true };
                target.Add(chnl);
            }
            else
            {
                chnl.IsComingFromPersistence = false;
            }
        } 

        /// <summary>
        /// Calculates the time range.
        /// </summary>
        private void CalculateTimeRange()
        {
            // Needs both the subject data and a target vehicle. Without a target, the interruption
            // vehicle gets no time range either.
            if (mainVehicleIncomingData != null && targetVehicle != null)
            {
                MultipleFileInfo multiple = mainVehicleIncomingData.CustomObject as MultipleFileInfo;
                // One start time per subject file: single-file input gives a one-element list, and
                // MultipleFileInfo gives one entry per FileInfos item. For example, three files
                // give three starts and three ends.
                var minSubject = multiple == null ? new ReadOnlyCollection<TimeSeconds?>(new List<TimeSeconds?> { mainVehicleIncomingData.StartUtcTime }) : new ReadOnlyCollection<TimeSeconds?>(multiple.FileInfos.Select(f => f.StartTime).ToList());
                var maxSubject = multiple == null ? new ReadOnlyCollection<TimeSeconds?>(new List<TimeSeconds?> { mainVehicleIncomingData.EndUtcTime }) : new ReadOnlyCollection<TimeSeconds?>(multiple.FileInfos.Select(f => f.EndTime).ToList());
                if (targetVehicle != null)
                {
	                // Both vehicles receive the same lists and the subject's log rate.
	                targetVehicle.SetTimeRange(minSubject, maxSubject, mainVehicleIncomingData.LogRateHz);
                }

	            if (interruptionVehicle != null)
	            {
		            interruptionVehicle.SetTimeRange(minSubject, maxSubject, mainVehicleIncomingData.LogRateHz);
	            }
            }
        }

        /// <summary>
        /// Determines whether this instance [can clear interruption vehicle file] the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        ///   <c>true</c> if this instance [can clear interruption vehicle file] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanClearInterruptionVehicleFile(object parameter)
        {
            // Enables the clear command only while an interruption vehicle is loaded.
            return interruptionVehicle != null;
        }

        /// <summary>
        /// Determines whether this instance [can clear target vehicle file] the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        ///   <c>true</c> if this instance [can clear target vehicle file] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanClearTargetVehicleFile(object parameter)
        {
            // Enables the clear command only while a target vehicle is loaded.
            return targetVehicle != null;
        }

        /// <summary>
        /// Determines whether this instance [can load interruption vehicle file] the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        ///   <c>true</c> if this instance [can load interruption vehicle file] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanLoadInterruptionVehicleFile(object parameter)
        {
            // Loading is always allowed and replaces any vehicle already loaded.
            return true;
        }

        /// <summary>
        /// Determines whether this instance [can load target vehicle file] the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        ///   <c>true</c> if this instance [can load target vehicle file] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanLoadTargetVehicleFile(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Event to handle channel selection changes.
        /// </summary>
        private void ChannelSelectionChanged()
        {
            // Forwards a selection change to OutgoingDataChanged so the output is recomputed.
            OutgoingDataChanged();
        }

        /// <summary>
        /// Clears the interruption vehicle file.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void ClearInterruptionVehicleFile(object parameter)
        {
            // Drops the vehicle, announces the change and calls OutgoingDataChanged.
            // CalculateTimeRange is not called, since there is no vehicle to receive a range.
            interruptionVehicle = null;
            OnPropertyChanged("InterruptionVehicle");
            OutgoingDataChanged();
        }

        /// <summary>
        /// Clears the target vehicle file.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void ClearTargetVehicleFile(object parameter)
        {
            // Same sequence as clearing the interruption vehicle. Whole-object Validate fails
            // while the target is null.
            targetVehicle = null;
            OnPropertyChanged("TargetVehicle");
            OutgoingDataChanged();
        }

        /// <summary>
        /// Loads the interruption vehicle file.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void LoadInterruptionVehicleFile(object parameter)
        {
            // The filter joins three resource filter strings with '|', and several files may be
            // chosen.
            var ofd = new OpenFileDialog();
            var fileExtensions = new System.Text.StringBuilder();
            fileExtensions.Append(Properties.Resources.AllFilesFilter);
            fileExtensions.Append('|');
            fileExtensions.Append(FileRoutines.Properties.Resources.VboFilter);
            fileExtensions.Append('|');
            fileExtensions.Append(FileRoutines.Properties.Resources.DbnFilter);
            ofd.Filter = fileExtensions.ToString();
            ofd.Multiselect = true;

            // ShowDialog returns a nullable bool. Only true continues, and a cancel leaves the
            // current vehicle unchanged.
            if (ofd.ShowDialog().Value)
            {
                this.LoadInterruptionVehicleFile(ofd.FileNames);
            }
        }

        /// <summary>
        /// Replaces the interruption vehicle with a new one built using the current minimum speed
        /// threshold, so earlier files are discarded. Each file is loaded synchronously into it in
        /// array order.
        /// </summary>
        private void LoadInterruptionVehicleFile(string[] fileName)
        {
            this.interruptionVehicle = new Vehicle(minimumSpeedThreshold);
            foreach (var item in fileName)
            {
                this.interruptionVehicle.LoadFileSynchronously(item);
            }

            // Order matters: CalculateTimeRange needs the new vehicle already assigned, and
            // OutgoingDataChanged comes last so the rebuild sees the loaded data and its time
            // range.
            OnPropertyChanged("InterruptionVehicle");
            CalculateTimeRange();
            OutgoingDataChanged();
        }

        /// <summary>
        /// Loads the target vehicle file.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void LoadTargetVehicleFile(object parameter)
        {
            // Builds the same three-part filter as the interruption dialog, with multiple
            // selection enabled.
            var ofd = new OpenFileDialog();
            var fileExtensions = new System.Text.StringBuilder();
            fileExtensions.Append(Properties.Resources.AllFilesFilter);
            fileExtensions.Append('|');
            fileExtensions.Append(FileRoutines.Properties.Resources.VboFilter);
            fileExtensions.Append('|');
            fileExtensions.Append(FileRoutines.Properties.Resources.DbnFilter);
            ofd.Filter = fileExtensions.ToString();
            ofd.Multiselect = true;
            // Only a confirmed dialog replaces the target vehicle.
            if (ofd.ShowDialog().Value)
            {
                this.LoadTargetVehicleFile(ofd.FileNames);
            }
        }

        /// <summary>
        /// Mirrors the interruption loader: it creates a new Vehicle with the current threshold and
        /// loads each file synchronously in array order.
        /// </summary>
        private void LoadTargetVehicleFile(string[] fileName)
        {
            this.targetVehicle = new Vehicle(minimumSpeedThreshold);
            foreach (var item in fileName)
            {
                this.targetVehicle.LoadFileSynchronously(item);
            }

            // Announces the change, sets the time range and then calls OutgoingDataChanged, in
            // that order.
            OnPropertyChanged("TargetVehicle");
            CalculateTimeRange();
            OutgoingDataChanged();
        }

        /// <summary>
        /// Loads a single target file without a dialog, through the same path as the command.
        /// </summary>
        public void TestLoadTargetVehicleFile(string filename)
        {
            LoadTargetVehicleFile(new string[] { filename });
        }

        /// <summary>
        /// Loads a single interruption file without a dialog, through the same path as the command.
        /// </summary>
        public void TestLoadInterruptionVehicleFile(string filename)
        {
            LoadInterruptionVehicleFile(new string[] { filename });
        }
        #endregion
    }
}
