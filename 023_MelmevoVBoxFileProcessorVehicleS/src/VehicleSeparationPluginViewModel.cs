namespace Melmevo.VBoxFileProcessor.VehicleSeparationPlugin
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using Core;
    using Core.Win;
    using DataSource;
    using FileRoutines;
    using FileRoutines.MelmevoDataFile.File;
    using Libraries.Adas;
    using Microsoft.Win32;
    using PluginInterfaces;
    using Properties;
    using WPF.Controls;
    using Details = FileRoutines.MelmevoDataFile.File.Details;
    using MelmevoCommand = Core.MelmevoCommand;
    using StaticPoint = Libraries.Adas.StaticPoint;

    #endregion

    /// <summary>
    /// Under the DataContract only the fields marked DataMember are serialised: the settings, the
    /// target vehicle and the persisted selections. The channel-name fields, the incoming channel
    /// lists, the subject details and the static point are not stored and must be rebuilt or set
    /// again after loading.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAP", ProductName = "Vehicle Separation", RequiresRegistration = true)]
    [DataContract]
    public class VehicleSeparationPluginViewModel : VBoxFileProcessorPluginBase, IVehicleSeparation
    {
        /// <summary>
        /// Output channel name templates, filled by string.Format in UpdateOutgoingData. {0} is the
        /// subject notation, {1} the target notation and {2} is TargetNameInOutputChannels. Several
        /// templates leave out {0}, so the subject notation never appears in them. With "sv", "tg"
        /// and "1", LateralRangeChannelFormat gives "LatRsv-tg1", RangeChannelFormat gives
        /// "Range-tg1" and LateralDifferenceChannelFormat gives "LatRreftg1".
        /// </summary>
        private const string LateralDifferenceChannelFormat = "LatRref{1}{2}";
        private const string LateralRangeChannelFormat = "LatR{0}-{1}{2}";
        private const string LateralSpeedChannelFormat = "LatS{0}-{1}{2}";
        private const string LongitudinalRangeChannelFormat = "LngR{0}-{1}{2}";
        private const string LongitudinalSpeedChannelFormat = "LngS{0}-{1}{2}";
        private const string RangeChannelFormat = "Range-{1}{2}";
        private const string RelativeSpeedChannelFormat = "RelSpd-{1}{2}";
        /// <summary>
        /// Used instead of RelativeSpeedChannelFormat only when TargetNameInOutputChannels is null
        /// or empty. It takes the two notations as {0} and {1} with no separator, so "sv" and "tg"
        /// give "RelSpdsvtg".
        /// </summary>
        private const string RelativeSpeedChannelFormatForInterruption = "RelSpd{0}{1}";
        /// <summary>
        /// Target notation used when a static point, not a target vehicle, is the reference; unlike
        /// the vehicle notations, nothing here can override it.
        /// </summary>
        private const string StaticPointSeperationTargetNotation = "sp";
        private const string TargetHeadingChannelFormat = "Angle-{1}{2}";
        private const string TargetLateralRangeChannelFormat = "LatRtg-{1}{2}";
        private const string TargetLongitudinalAccelerationChannelFormat = "Accel-{1}{2}";
        private const string TargetLongitudinalRangeChannelFormat = "LngRtg-{1}{2}";
        private const string TargetSpeedChannelFormat = "Spd-{1}{2}";
        private const string TimeToCross2ChannelFormat = "T2C2{0}-{1}{2}";
        private const string TimeToCrossChannelFormat = "T2C{0}-{1}{2}";
        /// <summary>
        /// Fallbacks returned by VehicleSourceNotation and VehicleTargetNotation whenever their
        /// backing fields are null or empty.
        /// </summary>
        private const string VehicleSeperationSourceNotation = "sv";
        private const string VehicleSeperationTargetNotation = "tg";
        private const string YawRateChannelName = "YawRate";

        /// <summary>
        /// Heading-availability flags for the subject data, recomputed in UpdateOutgoingData. With
        /// several subject files both can be true at once, so one is not simply the negation of the
        /// other.
        /// </summary>
        private bool atleastOneSubjectHasNoTrueHeading;

        private bool atleastOneSubjectHasTrueHeading;

        private MelmevoCommand clearTargetVehicleFileCommand;

        /// <summary>
        /// A non-empty value makes a full Validate call report an error.
        /// </summary>
        private string duplicateChannelName;

        /// <summary>
        /// Display names of the standard and CAN channels offered by the incoming data. They are
        /// rebuilt only when UpdateOutgoingData gets non-null data with changedBySelf false, and
        /// stay null until then.
        /// </summary>
        private ReadOnlyCollection<string> incomingAdditionalChannels;

        private ReadOnlyCollection<string> incomingStandardChannels;

        /// <summary>
        /// Output channel names built in UpdateOutgoingData from the format constants. DoWork and
        /// both ProcessVehicleSeparation overloads look selections up by these names.
        /// UpdateOutgoingData must therefore have run with a target set before processing; until
        /// then the names are null and no selection matches them.
        /// </summary>
        private string lateralDifferenceChannel;

        private string lateralRangeChannel;

        private string lateralSpeedChannel;

        private MelmevoCommand loadTargetVehicleFileCommand;

        private string longitudinalRangeChannel;

        private string longitudinalSpeedChannel;

        /// <summary>
        /// The last subject details passed to UpdateOutgoingData, possibly null.
        /// HasYawRateChannelOnMainVehicle, MainVehicleMaxCutOffrate and CalculateTimeRange all read
        /// it.
        /// </summary>
        private Details mainVehicleIncomingData;

        /// <summary>
        /// Cut-off in hertz for the second-order Butterworth filter that DoWork applies to the
        /// subject YawRate channel. MainVehicleMaxCutOffrate gives the matching upper bound.
        /// </summary>
        [DataMember]
        private double mainVehicleYawRateFilterCutOffFrequency;

        /// <summary>
        /// Added to every subject YawRate value before filtering; a value of exactly zero skips the
        /// offset stage in DoWork.
        /// </summary>
        [DataMember]
        private double mainVehicleYawRateOffset;

        private string rangeChannel;

        private string relativeSpeedChannel;

        /// <summary>
        /// Handler exposed through SelectionsChanged. UpdateOutgoingData sets it to null while it
        /// rebuilds the channel selections and afterwards restores ChannelSelectionChanged.
        /// </summary>
        private Action selectionsChanged;

        /// <summary>
        /// Single subject measurement offset, used when VehicleMeasurementPoint is CenterOfGravity;
        /// the four corner distances are used for every other value.
        /// </summary>
        [DataMember]
        private double separationMeasurementPointX;

        [DataMember]
        private double separationMeasurementPointY;

        /// <summary>
        /// Comments section of the subject data, handed to each VehicleSeparation instance that the
        /// ProcessVehicleSeparation overloads create.
        /// </summary>
        private Section subjectVehicleComments;

        private string targetHeadingChannel;

        private string targetLateralRangeChannel;

        private string targetLngAccChannel;

        private string targetLongitudinalRangeChannel;

        private string targetSpeedChannel;

        /// <summary>
        /// At most one of targetStaticPoint and targetVehicle is set through the public setters,
        /// because each setter nulls the other. Only targetVehicle is serialised, and
        /// OnDeserialized drops it when its details were not restored.
        /// </summary>
        private StaticPoint targetStaticPoint;

        [DataMember]
        private Vehicle targetVehicle;

        /// <summary>
        /// Text "start - end" in minutes and seconds for a single subject file; it is empty for
        /// multi-file input or when a time is missing.
        /// </summary>
        private string timeRange;

        private string timeToCross2Channel;

        private string timeToCrossChannel;

        /// <summary>
        /// Chooses between the single centre-of-gravity offset and the four corner offsets, in both
        /// ProcessVehicleSeparation overloads.
        /// </summary>
        [DataMember]
        private VehicleMeasurementPoint vehicleMeasurementPoint;

        /// <summary>
        /// Persisted channel selections. UpdateOutgoingData replaces this field on every run,
        /// keeping entries whose names it still generates and clearing their persistence mark.
        /// </summary>
        [DataMember]
        private ChannelSelections vehicleSeparationChannels;

        /// <summary>
        /// Optional overrides for the channel-name notations; null or empty values fall back to the
        /// "sv" and "tg" constants.
        /// </summary>
        private string vehicleSourceNotation;
        private string vehicleTargetNotation;

        /// <summary>
        /// Subject corner distances from the measurement origin, in metres, used when the
        /// measurement point is not the centre of gravity. The 0.01 defaults already make the four
        /// corners distinct points before real dimensions are entered.
        /// </summary>
        [DataMember]
        private double distanceToBack = 0.01;

        [DataMember]
        private double distanceToFront = 0.01;

        [DataMember]
        private double distanceToLeft = 0.01;

        [DataMember]
        private double distanceToRight = 0.01;

        /// <summary>
        /// Speed threshold passed to each VehicleSeparation and to a newly loaded target vehicle.
        /// The setter also pushes a changed value into an existing target.
        /// </summary>
        [DataMember]
        private double minimumSpeedThreshold = 5;

        /// <summary>
        /// Smoothing distance for the subject, passed to each VehicleSeparation; the target vehicle
        /// supplies its own value for its side.
        /// </summary>
        [DataMember]
        private double smoothingDistance = 2.0;

        /// <summary>
        /// Fills {2} in the channel name templates. When it is null or empty, the relative-speed
        /// channel switches to RelativeSpeedChannelFormatForInterruption, and the other names just
        /// end at the target notation, e.g. "Range-tg".
        /// </summary>
        [DataMember]
        private string targetNameInOutputChannels = "1";

        /// <summary>
        /// Window-smoothing level for the subject's non-standard heading channel; 0 skips that
        /// stage in DoWork.
        /// </summary>
        [DataMember]
        private int trueHeadingSmoothingLevel = 5;

        /// <summary>
        /// Smoothing level that DoWork applies to the time-to-cross-2 output when that channel is
        /// selected and a target vehicle is set.
        /// </summary>
        [DataMember]
        private int ttc2SmootingLevel = 5;
        
        public bool AtleastOneSubjectHasNoTrueHeading
        {
            get => atleastOneSubjectHasNoTrueHeading;

            set
            {
                if (value != atleastOneSubjectHasNoTrueHeading)
                {
                    atleastOneSubjectHasNoTrueHeading = value;
                    OnPropertyChanged(nameof(AtleastOneSubjectHasNoTrueHeading));
                }
            }
        }

        public bool AtleastOneSubjectHasTrueHeading
        {
            get => atleastOneSubjectHasTrueHeading;

            set
            {
                if (value != atleastOneSubjectHasTrueHeading)
                {
                    atleastOneSubjectHasTrueHeading = value;
                    OnPropertyChanged(nameof(AtleastOneSubjectHasTrueHeading));
                }
            }
        }

        /// <summary>
        ///     Gets the plugin's category
        /// </summary>
        public override Category Category => Category.Make;

        /// <summary>
        /// When non-null, this replaces the persisted selections in VehicleSeparationChannels.
        /// Processing then reads these selections even though UpdateOutgoingData still rebuilds the
        /// persisted field.
        /// </summary>
        public ChannelSelections ChannelsAllowed { get; set; }

        /// <summary>
        /// Created on first access and cached. It can execute only while a target vehicle is
        /// loaded.
        /// </summary>
        public MelmevoCommand ClearTargetVehicleFileCommand
        {
            get
            {
                return clearTargetVehicleFileCommand ?? (clearTargetVehicleFileCommand =
                           new Core.Win.MelmevoCommand(ClearTargetVehicleFile, CanClearTargetVehicleFile));
            }
        }

        /// <summary>
        ///     Gets the description for this plugin
        /// </summary>
        public override string Description => VehicleSeparationResources.Description;

        public double DistanceToBack
        {
            get => distanceToBack;

            set
            {
                if (distanceToBack != value)
                {
                    distanceToBack = value;
                    OnPropertyChanged(nameof(DistanceToBack));
                }
            }
        }

        public double DistanceToFront
        {
            get => distanceToFront;

            set
            {
                if (distanceToFront != value)
                {
                    distanceToFront = value;
                    OnPropertyChanged(nameof(DistanceToFront));
                }
            }
        }

        public double DistanceToLeft
        {
            get => distanceToLeft;

            set
            {
                if (distanceToLeft != value)
                {
                    distanceToLeft = value;
                    OnPropertyChanged(nameof(DistanceToLeft));
                }
            }
        }

        public double DistanceToRight
        {
            get => distanceToRight;

            set
            {
                if (distanceToRight != value)
                {
                    distanceToRight = value;
                    OnPropertyChanged(nameof(DistanceToRight));
                }
            }
        }

        public VBoxFileProcessorPluginBase Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public string DuplicateChannelName
        {
            get => duplicateChannelName;

            set
            {
                duplicateChannelName = value;
                OnPropertyChanged(nameof(DuplicateChannelName));
            }
        }

        /// <summary>
        /// True only when subject details are known and list a CAN channel named exactly "YawRate".
        /// DoWork then runs the yaw-rate offset and filter stages, but only when the reference is a
        /// target vehicle.
        /// </summary>
        public bool HasYawRateChannelOnMainVehicle
        {
            get
            {
                if (mainVehicleIncomingData != null)
                {
                    return mainVehicleIncomingData.AvailableCanChannels.Any(c => c.Name == YawRateChannelName);
                }

                return false;
            }
        }

        public ReadOnlyCollection<string> IncomingAdditionalChannels => incomingAdditionalChannels;

        public ReadOnlyCollection<string> IncomingStandardChannels => incomingStandardChannels;

        /// <summary>
        /// Created on first access and cached; CanLoadTargetVehicleFile always allows it.
        /// </summary>
        public MelmevoCommand LoadTargetVehicleFileCommand
        {
            get
            {
                return loadTargetVehicleFileCommand ?? (loadTargetVehicleFileCommand =
                           new Core.Win.MelmevoCommand(LoadTargetVehicleFile, CanLoadTargetVehicleFile));
            }
        }

        /// <summary>
        /// Half the subject log rate, the Nyquist limit for the yaw-rate filter cut-off; a 100 Hz
        /// log gives 50 Hz. It is 0 before any subject data has arrived.
        /// </summary>
        public double MainVehicleMaxCutOffrate
        {
            get
            {
                if (mainVehicleIncomingData != null)
                {
                    return mainVehicleIncomingData.LogRateHz / 2.0;
                }

                return 0;
            }
        }

        public double MainVehicleYawRateFilterCutOffFrequency
        {
            get => mainVehicleYawRateFilterCutOffFrequency;

            set
            {
                if (mainVehicleYawRateFilterCutOffFrequency != value)
                {
                    mainVehicleYawRateFilterCutOffFrequency = value;
                    OnPropertyChanged(nameof(MainVehicleYawRateFilterCutOffFrequency));
                }
            }
        }

        public double MainVehicleYawRateOffset
        {
            get => mainVehicleYawRateOffset;

            set
            {
                if (mainVehicleYawRateOffset != value)
                {
                    mainVehicleYawRateOffset = value;
                    OnPropertyChanged(nameof(MainVehicleYawRateOffset));
                }
            }
        }

        public double MinimumSpeedThreshold
        {
            get => minimumSpeedThreshold;

            set
            {
                if (minimumSpeedThreshold != value)
                {
                    minimumSpeedThreshold = value;
                    OnPropertyChanged(nameof(MinimumSpeedThreshold));

                    // Keeps the target vehicle's threshold in step with this one, recomputes the
                    // target's time range and notifies TargetVehicle so bound views re-read it.
                    if (targetVehicle != null)
                    {
                        targetVehicle.MinimumSpeedThreshold = minimumSpeedThreshold;
                        CalculateTimeRange();
                        OnPropertyChanged(nameof(TargetVehicle));
                    }
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the input files used by this plugin need to be
        ///     stored at the same log rate or not.
        /// </summary>
        public override bool MultipleInputFilesNeedToHaveSameLogRate => true;

        /// <summary>
        /// When false, a Distance channel that DoWork had to calculate for the subject is removed
        /// again before the samples are returned. When true, that calculated channel stays in the
        /// output.
        /// </summary>
        public bool NotToRemoveDistanceChannelAnyway
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets the standard channels that are required as inputs for this plugin.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Height;

        /// <summary>
        /// Always raises PropertyChanged, including when UpdateOutgoingData clears the handler to
        /// null and when it restores it.
        /// </summary>
        public Action SelectionsChanged
        {
            get => selectionsChanged;

            set
            {
                selectionsChanged = value;
                OnPropertyChanged(nameof(SelectionsChanged));
            }
        }

        public double SeparationMeasurementPointX
        {
            get => separationMeasurementPointX;

            set
            {
                if (separationMeasurementPointX != value)
                {
                    separationMeasurementPointX = value;
                    OnPropertyChanged(nameof(SeparationMeasurementPointX));
                }
            }
        }

        public double SeparationMeasurementPointY
        {
            get => separationMeasurementPointY;

            set
            {
                if (separationMeasurementPointY != value)
                {
                    separationMeasurementPointY = value;
                    OnPropertyChanged(nameof(SeparationMeasurementPointY));
                }
            }
        }

        public double SmoothingDistance
        {
            get => smoothingDistance;
            set
            {
                if (smoothingDistance != value)
                {
                    smoothingDistance = value;
                    OnPropertyChanged(nameof(SmoothingDistance));
                }
            }
        }

        public int TTC2SmootingLevel
        {
            get => ttc2SmootingLevel;

            set
            {
                if (ttc2SmootingLevel != value)
                {
                    ttc2SmootingLevel = value;
                    OnPropertyChanged(nameof(TTC2SmootingLevel));
                }
            }
        }

        /// <summary>
        /// Has no change notification. A new value renames the output channels only once
        /// UpdateOutgoingData runs again.
        /// </summary>
        public string TargetNameInOutputChannels
        {
            get => targetNameInOutputChannels;
            set => targetNameInOutputChannels = value;
        }

        /// <summary>
        /// Assigning a static point discards any target vehicle; this setter raises neither
        /// PropertyChanged nor OutgoingDataChanged.
        /// </summary>
        public StaticPoint TargetStaticPoint
        {
            get => targetStaticPoint;
            set
            {
                targetVehicle = null;
                targetStaticPoint = value;
            }
        }

        /// <summary>
        /// Assigning a vehicle discards any static point. Unlike LoadTargetVehicleFile, this setter
        /// does not recompute the time range or notify.
        /// </summary>
        public Vehicle TargetVehicle
        {
            get => targetVehicle;

            set
            {
                targetStaticPoint = null;
                targetVehicle = value;
            }
        }

        public string TimeRange
        {
            get => timeRange;

            set
            {
                if (timeRange != value)
                {
                    timeRange = value;
                    OnPropertyChanged(nameof(TimeRange));
                }
            }
        }

        /// <summary>
        ///     Gets the title for this plugin
        /// </summary>
        public override string Title => VehicleSeparationResources.Title;

        public int TrueHeadingSmoothingLevel
        {
            get => trueHeadingSmoothingLevel;

            set
            {
                if (trueHeadingSmoothingLevel != value)
                {
                    trueHeadingSmoothingLevel = value;
                    OnPropertyChanged(nameof(TrueHeadingSmoothingLevel));
                }
            }
        }

        public VehicleMeasurementPoint VehicleMeasurementPoint
        {
            get => vehicleMeasurementPoint;

            set
            {
                if (vehicleMeasurementPoint != value)
                {
                    vehicleMeasurementPoint = value;
                    OnPropertyChanged(nameof(VehicleMeasurementPoint));
                }
            }
        }

        /// <summary>
        /// Maps every VehicleMeasurementPoint value to its localised text, and rebuilds the
        /// dictionary on each read.
        /// </summary>
        public Dictionary<VehicleMeasurementPoint, string> VehicleMeasurementPointDataSource =>
            Enum.GetValues(typeof(VehicleMeasurementPoint)).Cast<VehicleMeasurementPoint>().ToDictionary(c => c,
                                                                                                         c => c.LocalisedString());

        /// <summary>
        /// ChannelsAllowed takes precedence; the persisted selections are used only while it is
        /// null.
        /// </summary>
        public ChannelSelections VehicleSeparationChannels => ChannelsAllowed ?? vehicleSeparationChannels;

        /// <summary>
        /// Returns "sv" until a non-empty notation is set, and setting null or empty brings that
        /// fallback back.
        /// </summary>
        public string VehicleSourceNotation
        {
            get => string.IsNullOrEmpty(vehicleSourceNotation)
                       ? VehicleSeperationSourceNotation
                       : vehicleSourceNotation;
            set => vehicleSourceNotation = value;
        }

        public string VehicleTargetNotation
        {
            get => string.IsNullOrEmpty(vehicleTargetNotation)
                       ? VehicleSeperationTargetNotation
                       : vehicleTargetNotation;
            set => vehicleTargetNotation = value;
        }

        /// <summary>
        ///     Adds the vehicle separation channels to the subject vehicle samples.
        /// </summary>
        /// <param name="details">The details of the subject vehicle file.</param>
        /// <param name="data">The subject vehicle samples.</param>
        /// <param name="additionalFilesUsed">Additional file used object </param>
        /// <returns>The samples with the vehicle separation channels added.</returns>
        public override IEnumerable<Sample> DoWork(Details details,
                                                   IEnumerable<Sample> data,
                                                   AdditionalFileInformations additionalFilesUsed)
        {
            // With no reference of either kind the samples pass through untouched. This matches
            // UpdateOutgoingData, which advertises no separation channels in that case.
            if (targetVehicle == null && targetStaticPoint == null)
            {
                return data;
            }

            // Non-standard heading channel of the subject, or null when there is none. Whether it
            // is null is later passed to VehicleSeparation as the subject's true-heading flag.
            var subjectVehicleTrueHeadingChannel = details?.GetNonStandardHeadingChannel();

            IEnumerable<Sample> firstOperation = null;

            // The subject heading is smoothed in place, because ApplyWindowsSmoothFilter sets
            // Overwrite, before any separation is computed; a level of 0 leaves it as logged.
            if (subjectVehicleTrueHeadingChannel != null && trueHeadingSmoothingLevel != 0)
            {
                firstOperation = ApplyWindowsSmoothFilter(data,
                                                          new ChannelSelection(subjectVehicleTrueHeadingChannel.Name,
                                                                               subjectVehicleTrueHeadingChannel.Units),
                                                          details,
                                                          trueHeadingSmoothingLevel,
                                                          additionalFilesUsed);
            }
            else
            {
                firstOperation = data;
            }

            IEnumerable<Sample> firstOperation2, firstOperation3;

            // Yaw-rate conditioning runs only against a target vehicle; a static-point comparison
            // uses the subject yaw rate as logged. The offset is added before filtering, so the
            // filter runs on the offset signal.
            if (HasYawRateChannelOnMainVehicle && (targetVehicle != null))
            {
                IEnumerable<Sample> firstOperation5;

                if (MainVehicleYawRateOffset != 0)
                {
                    firstOperation5 = ApplyYawRateOffset(firstOperation);
                }
                else
                {
                    firstOperation5 = firstOperation;
                }

                // Second-order Butterworth on YawRate at MainVehicleYawRateFilterCutOffFrequency,
                // with the subject log rate as sample rate; it overwrites the channel.
                firstOperation2 = ApplyButterWorthFilterOnYawRate(firstOperation5, details, additionalFilesUsed);
            }
            else
            {
                firstOperation2 = firstOperation;
            }

            // Checked on the details, not on the samples. The result decides both whether a
            // Distance channel is calculated now and whether it is removed before returning.
            var subjectHasNoDistanceChannel = details.AvailableCanChannels.All(c => c.Name != "Distance");

            if (subjectHasNoDistanceChannel)
            {
                firstOperation3 = AddCalculatedDistanceChannel(firstOperation2, details, additionalFilesUsed);
            }
            else
            {
                firstOperation3 = firstOperation2;
            }

            IEnumerable<Sample> secondOperation;

            // Target-vehicle branch. The target's files are recorded first. Its samples then get
            // heading smoothing, a Distance channel if missing, a longitudinal acceleration
            // channel and its smoothing, before being time-aligned with the subject.
            if (targetVehicle != null)
            {
                // AddAdditionalFileInfo takes additionalFilesUsed by reference, so every later
                // stage receives whatever instance it leaves in the variable.
                foreach (var path in targetVehicle.FileFullNames)
                {
                    AddAdditionalFileInfo(ref additionalFilesUsed, path);
                }

                var targetVehicleData = targetVehicle.VehicleData;
                IEnumerable<Sample> subOperation;

                // The target's best heading channel is smoothed only when the target has true
                // heading and its own smoothing level is non-zero.
                if (targetVehicle.HasTrueHeading && targetVehicle.TrueHeadingSmoothingLevel != 0)
                {
                    var bestHeadingChannel = targetVehicle.BestHeadingChannel;
                    subOperation = ApplyWindowsSmoothFilter(targetVehicleData,
                                                            new ChannelSelection(bestHeadingChannel.Name,
                                                                                 bestHeadingChannel.Units),
                                                            targetVehicle.VehicleDetails,
                                                            targetVehicle.TrueHeadingSmoothingLevel,
                                                            additionalFilesUsed);
                }
                else
                {
                    subOperation = targetVehicleData;
                }

                // Local function that checks the target's details for a CAN channel named
                // Distance. A missing one is calculated, and it never reaches the output, because
                // only subject samples are yielded.
                bool check() { return targetVehicle.VehicleDetails.AvailableCanChannels.All(c => c.Name != "Distance"); }

                if (check())
                {
                    secondOperation = AddCalculatedDistanceChannel(subOperation,
                                                                   targetVehicle.VehicleDetails,
                                                                   additionalFilesUsed);
                }
                else
                {
                    secondOperation = subOperation;
                }

                IEnumerable<Sample> thirdOperation;

                // With advanced TTC2, the target's IMU offsets are added first and acceleration
                // comes from X_Accel corrected by integrated pitch rate. Otherwise it is
                // differentiated from GPS speed. Either way it is stored on the target samples
                // under targetLngAccChannel.
                if (targetVehicle.GenerateAdvancedTTC2)
                {
                    var processed = ApplyIMUOffset(secondOperation);
                    thirdOperation = ComputeLongitudinalAccelerationFromPitchAggle(processed);
                }
                else
                {
                    thirdOperation = ComputeLongitudinalAccelerationFromSpeed(secondOperation);
                }

                // Smooths that acceleration channel in place with the target's own level.
                // VehicleSeparation.GetData and the Accel output both later read the smoothed
                // value by this name.
                var fourthOperation = ApplyWindowsSmoothFilter(thirdOperation,
                                                               new ChannelSelection(targetLngAccChannel, "g"),
                                                               targetVehicle.VehicleDetails,
                                                               targetVehicle.LongAccSmoothingLevel,
                                                               additionalFilesUsed);

                // Time-aligns subject and target samples and writes the selected separation
                // channels into the subject samples; both heading flags are passed on to
                // VehicleSeparation.
                var fifthOperation = ProcessVehicleSeparation(firstOperation3,
                                                              fourthOperation,
                                                              subjectVehicleTrueHeadingChannel != null,
                                                              targetVehicle.HasTrueHeading);

                // TTC2 smoothing uses the subject details because the channel now lives on the
                // subject samples. It is skipped when the channel is not selected, since the
                // channel is then never written.
                if ((targetVehicle != null) &&
                    VehicleSeparationChannels.Any(c => c.Name == timeToCross2Channel && c.Selected))
                {
                    firstOperation3 = ApplyWindowsSmoothFilter(fifthOperation,
                                                               new ChannelSelection(timeToCross2Channel, "s"),
                                                               details,
                                                               TTC2SmootingLevel,
                                                               additionalFilesUsed);
                }
                else
                {
                    firstOperation3 = fifthOperation;
                }
            }
            else
            {
                // Static-point branch: no target files, yaw-rate or acceleration stages are
                // involved, only the subject samples and the point.
                firstOperation3 = ProcessVehicleSeparation(firstOperation3,
                                                           TargetStaticPoint,
                                                           subjectVehicleTrueHeadingChannel != null);
            }

            // Removes the Distance channel added above. RemoveDistanceChannel expects that channel
            // on every sample.
            if (subjectHasNoDistanceChannel && (NotToRemoveDistanceChannelAnyway == false))
            {
                firstOperation3 = RemoveDistanceChannel(firstOperation3);
            }

            return firstOperation3;
        }

        /// <summary>
        ///     Use to validate the target file for errors.
        /// </summary>
        /// <param name="propertyName">If empty, then full validation is requested</param>
        /// <returns>Empty string if no error found.</returns>
        public override string Validate(string propertyName)
        {
            // Only a full validation, requested with a null or empty property name, can fail; a
            // call for any named property returns an empty string.
            if (string.IsNullOrEmpty(propertyName))
            {
                if (!string.IsNullOrEmpty(DuplicateChannelName))
                {
                    return "NonDisplayedError";
                }

                // The target vehicle's indexer is queried with an empty name, and any non-empty
                // answer counts as a target error. The fixed marker text, not a user message, is
                // returned.
                if (targetVehicle != null && !string.IsNullOrEmpty(targetVehicle[string.Empty]))
                {
                    return "NonDisplayedError";
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     Overridden: Invoked after deserialization; drops a target vehicle without loaded details.
        /// </summary>
        /// <param name="context"></param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);

            // UpdateOutgoingData and DoWork dereference VehicleDetails of any non-null target, so
            // a target restored without details is dropped and the plugin acts as if none was
            // loaded.
            if (targetVehicle != null && targetVehicle.VehicleDetails == null)
            {
                targetVehicle = null;
            }
        }

        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            // The incoming channel lists are refreshed only when changedBySelf is false. For
            // several subject files the unions of their channels are offered; otherwise the single
            // file's channels are.
            if (!changedBySelf && incomingData != null)
            {
                var standardChannelOptions = Enum.GetValues(typeof(VBoxChannel));

                // A MultipleFileInfo in CustomObject marks input built from several subject files.
                var multipleFileInfo = incomingData.CustomObject as MultipleFileInfo;
                var availableStandardChannels = multipleFileInfo != null
                                                    ? multipleFileInfo.StandardChannelsUnion
                                                    : incomingData.AvailableChannels;
                var availableAdditionalChannels = multipleFileInfo != null
                                                      ? multipleFileInfo.AdditionalChannelsUnion
                                                      : new ReadOnlyCollection<Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel>(incomingData
                                                                                               .AvailableCanChannels);

                // Tests each VBoxChannel flag against the available bitmask and keeps the set ones
                // as localised names; a mask holding Time and Speed yields just those two names.
                var incomingStandardChannelList = standardChannelOptions.Cast<VBoxChannel>()
                                                                        .Where(channel =>
                                                                                   (availableStandardChannels & channel)
                                                                                   != 0)
                                                                        .Select(channel =>
                                                                                    GlobalisedEnumConverter
                                                                                        .ConvertToString(
                                                                                                         (Enum)channel))
                                                                        .ToList();
                var incomingAdditionalChannelList = availableAdditionalChannels
                                                    .Select(canChannel => canChannel.Name).ToList();
                incomingStandardChannels = new ReadOnlyCollection<string>(incomingStandardChannelList);
                incomingAdditionalChannels = new ReadOnlyCollection<string>(incomingAdditionalChannelList);
                OnPropertyChanged(nameof(IncomingStandardChannels));
                OnPropertyChanged(nameof(IncomingAdditionalChannels));
            }

            // A time range is shown only for a single subject file with both a start and an end
            // time; multi-file input always clears it.
            if (incomingData != null && !(incomingData.CustomObject is MultipleFileInfo))
            {
                if (incomingData.StartUtcTime.HasValue && incomingData.EndUtcTime.HasValue)
                {
                    TimeRange = incomingData.StartUtcTime.Value.ToString(TimeUnit.MinutesSeconds) + " - " + incomingData.EndUtcTime.Value.ToString(TimeUnit.MinutesSeconds);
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

            if (incomingData == null)
            {
                AtleastOneSubjectHasTrueHeading = false;
                AtleastOneSubjectHasNoTrueHeading = false;
            }
            else
            {
                // For several files, any heading channel in the union sets the "has" flag. The
                // "has no" flag is set when none of the four heading channel names appears in the
                // intersection, the channels common to every file.
                if (incomingData.CustomObject is MultipleFileInfo multipleFileInfo)
                {
                    AtleastOneSubjectHasTrueHeading = multipleFileInfo.AdditionalChannelsUnion.Any(c =>
                                                                                                       c.Name
                                                                                                       == ChannelNames
                                                                                                              .TrueHeading ||
                                                                                                       c.Name ==
                                                                                                       ChannelNames
                                                                                                           .TrueHeading2 ||
                                                                                                       c.Name ==
                                                                                                       ChannelNames
                                                                                                           .RobotHead ||
                                                                                                       c.Name ==
                                                                                                       ChannelNames
                                                                                                           .HeadingImu2);

                    AtleastOneSubjectHasNoTrueHeading = multipleFileInfo.AdditionalChannelsIntersection.All(c =>
                                                                                                                c.Name !=
                                                                                                                ChannelNames
                                                                                                                   .TrueHeading &&
                                                                                                                c.Name !=
                                                                                                                ChannelNames
                                                                                                                   .TrueHeading2 &&
                                                                                                                c.Name !=
                                                                                                                ChannelNames
                                                                                                                   .RobotHead &&
                                                                                                                c.Name !=
                                                                                                                ChannelNames
                                                                                                                   .HeadingImu2);
                }
                else
                {
                    // For a single file the two flags are always opposites.
                    AtleastOneSubjectHasTrueHeading = incomingData.HasNonStandardHeadingChannel();
                    AtleastOneSubjectHasNoTrueHeading = !AtleastOneSubjectHasTrueHeading;
                }
            }

            // Stored before CalculateTimeRange, which reads it, and before the yaw-rate and
            // cut-off properties are notified at the end.
            mainVehicleIncomingData = incomingData;
            CalculateTimeRange();
            subjectVehicleComments = incomingData?.Comments;
            // Clearing the handler while the selections are rebuilt keeps whatever invokes
            // SelectionsChanged from reaching ChannelSelectionChanged, and so OutgoingDataChanged,
            // partway through this method. The finally block restores it even if an exception
            // escapes.
            SelectionsChanged = null;

            try
            {
                // Reuses the persisted selections when there are any, so the user's Selected
                // states and alternate names carry over; otherwise it starts from an empty
                // collection.
                var localChannelSelections = vehicleSeparationChannels == null || vehicleSeparationChannels.Count == 0
                                                 ? new ChannelSelections()
                                                 : vehicleSeparationChannels;
                
                var subjectId = VehicleSourceNotation;
                string targetId = null;

                if (targetVehicle != null)
                {
                    targetId = VehicleTargetNotation;
                }
                else if (targetStaticPoint != null)
                {
                    targetId = StaticPointSeperationTargetNotation;
                }

                // With no target of either kind every selection is removed, so no separation
                // channel is advertised or later written.
                if (string.IsNullOrEmpty(targetId))
                {
                    while (localChannelSelections.Count > 0)
                    {
                        localChannelSelections.RemoveAt(0);
                    }
                }
                else
                {
                    // Each name is formatted with the invariant culture and merged: an existing
                    // selection of that name keeps its settings, and a new one is added already
                    // selected. Notations "sv" and "tg" with target name "1" give "Range-tg1"
                    // here.
                    rangeChannel = string.Format(CultureInfo.InvariantCulture,
                                                 RangeChannelFormat,
                                                 subjectId,
                                                 targetId,
                                                 TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, rangeChannel, "m");

                    longitudinalRangeChannel = string.Format(CultureInfo.InvariantCulture,
                                                             LongitudinalRangeChannelFormat,
                                                             subjectId,
                                                             targetId,
                                                             TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, longitudinalRangeChannel, "m");

                    lateralRangeChannel = string.Format(CultureInfo.InvariantCulture,
                                                        LateralRangeChannelFormat,
                                                        subjectId,
                                                        targetId,
                                                        TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, lateralRangeChannel, "m");

                    lateralDifferenceChannel = string.Format(CultureInfo.InvariantCulture,
                                                             LateralDifferenceChannelFormat,
                                                             subjectId,
                                                             targetId,
                                                             TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, lateralDifferenceChannel, "m");

                    timeToCrossChannel = string.Format(CultureInfo.InvariantCulture,
                                                       TimeToCrossChannelFormat,
                                                       subjectId,
                                                       targetId,
                                                       TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, timeToCrossChannel, "s");

                    timeToCross2Channel = string.Format(CultureInfo.InvariantCulture,
                                                        TimeToCross2ChannelFormat,
                                                        subjectId,
                                                        targetId,
                                                        TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, timeToCross2Channel, "s");

                    // The relative-speed name depends on the target suffix: "1" gives
                    // "RelSpd-tg1", while an empty suffix gives "RelSpdsvtg" from the alternate
                    // template.
                    if (!string.IsNullOrEmpty(TargetNameInOutputChannels))
                    {
                        relativeSpeedChannel = string.Format(CultureInfo.InvariantCulture,
                                                             RelativeSpeedChannelFormat,
                                                             subjectId,
                                                             targetId,
                                                             TargetNameInOutputChannels);
                        AddVehicleSeparationChannel(localChannelSelections, relativeSpeedChannel, "km/h");
                    }
                    else
                    {
                        relativeSpeedChannel = string.Format(CultureInfo.InvariantCulture,
                                                             RelativeSpeedChannelFormatForInterruption,
                                                             subjectId,
                                                             targetId);
                        AddVehicleSeparationChannel(localChannelSelections, relativeSpeedChannel, "km/h");
                    }

                    targetLongitudinalRangeChannel = string.Format(CultureInfo.InvariantCulture,
                                                                   TargetLongitudinalRangeChannelFormat,
                                                                   subjectId,
                                                                   targetId,
                                                                   TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, targetLongitudinalRangeChannel, "m");

                    targetLateralRangeChannel = string.Format(CultureInfo.InvariantCulture,
                                                              TargetLateralRangeChannelFormat,
                                                              subjectId,
                                                              targetId,
                                                              TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, targetLateralRangeChannel, "m");

                    // The target heading channel is offered only for a target vehicle whose
                    // details include the standard Heading channel, and never for a static point.
                    if (targetVehicle != null && ((targetVehicle.VehicleDetails.AvailableChannels & VBoxChannel.Heading) != 0))
                    {
                        targetHeadingChannel = string.Format(CultureInfo.InvariantCulture,
                                                             TargetHeadingChannelFormat,
                                                             subjectId,
                                                             targetId,
                                                             TargetNameInOutputChannels);
                        AddVehicleSeparationChannel(localChannelSelections, targetHeadingChannel, "degree");
                    }

                    targetSpeedChannel = string.Format(CultureInfo.InvariantCulture,
                                                       TargetSpeedChannelFormat,
                                                       subjectId,
                                                       targetId,
                                                       TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, targetSpeedChannel, "km/h");

                    targetLngAccChannel = string.Format(CultureInfo.InvariantCulture,
                                                        TargetLongitudinalAccelerationChannelFormat,
                                                        subjectId,
                                                        targetId,
                                                        TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, targetLngAccChannel, "g");

                    longitudinalSpeedChannel = string.Format(CultureInfo.InvariantCulture,
                                                             LongitudinalSpeedChannelFormat,
                                                             subjectId,
                                                             targetId,
                                                             TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, longitudinalSpeedChannel, "km/h");

                    lateralSpeedChannel = string.Format(CultureInfo.InvariantCulture,
                                                        LateralSpeedChannelFormat,
                                                        subjectId,
                                                        targetId,
                                                        TargetNameInOutputChannels);
                    AddVehicleSeparationChannel(localChannelSelections, lateralSpeedChannel, "km/h");
                }

                // The merged list is wrapped in a new ChannelSelections, stored in the persisted
                // field and announced through VehicleSeparationChannels.
                vehicleSeparationChannels = new ChannelSelections(localChannelSelections);
                OnPropertyChanged(nameof(VehicleSeparationChannels));

                // AddVehicleSeparationChannel clears IsComingFromPersistence on every name it
                // produces, so an entry still carrying that mark was not produced in this run and
                // is skipped. Unselected entries and entries needing an alternate name that lack
                // one are skipped too.
                foreach (var selection in vehicleSeparationChannels)
                {
                    if (selection.IsComingFromPersistence || !selection.Selected)
                    {
                        continue;
                    }

                    if (selection.MustAcceptAlternateName && string.IsNullOrEmpty(selection.AlternateName))
                    {
                        continue;
                    }

                    // The outgoing details are the incoming object itself, with each surviving
                    // selection appended by DisplayName and units.
                    incomingData.AvailableCanChannels.Add(new Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel(selection.DisplayName, selection.Units));
                }

                OnPropertyChanged(nameof(MainVehicleMaxCutOffrate));
                OnPropertyChanged(nameof(HasYawRateChannelOnMainVehicle));
                return incomingData;
            }
            finally
            {
                SelectionsChanged = ChannelSelectionChanged;
            }
        }

        /// <summary>
        ///     Adds the calculated distance.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="incomingData">The incoming data.</param>
        /// <param name="additionalFilesUsed">The additional files used.</param>
        /// <returns>The sample with the calculated distance.</returns>
        private IEnumerable<Sample> AddCalculatedDistanceChannel(IEnumerable<Sample> data,
                                                                 Details incomingData,
                                                                 AdditionalFileInformations additionalFilesUsed)
        {
            // Borrows the plugin that provides standard calculated channels for these details,
            // switches on its Distance channel if it lists one, and runs that plugin over the
            // samples.
            var calculatedChannelsPlugin = GetAnotherPlugin<IStandardCalculatedChannels>(incomingData);

            var distanceChannel = calculatedChannelsPlugin.CalculatedChannels.FirstOrDefault(c => c.Name == "Distance");

            if (distanceChannel != null)
            {
                distanceChannel.Selected = true;
            }

            // The interface is cast back to VBoxFileProcessorPluginBase to reach DoWork; a
            // provider that does not derive from that base makes the cast throw
            // InvalidCastException.
            return ((VBoxFileProcessorPluginBase)calculatedChannelsPlugin).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Merges one output name into the selection list. A new name is added already selected
        /// with the given unit. An existing entry keeps its Selected state, units and alternate
        /// name, and only loses its persistence mark. Names compare exactly, so changing the target
        /// suffix adds fresh entries.
        /// </summary>
        private void AddVehicleSeparationChannel(ChannelSelections target, string name, string unit)
        {
            var channel = target.Where(c => c.Name == name).FirstOrDefault();

            if (channel == null)
            {
                channel = new ChannelSelection(name, unit) {Selected = true};
                target.Add(channel);
            }
            else
            {
                channel.IsComingFromPersistence = false;
            }
        }

        /// <summary>
        /// Configures a borrowed Butterworth plugin as a second-order filter on YawRate at the
        /// chosen cut-off, with the subject log rate as sample rate. It overwrites the channel
        /// instead of adding a filtered copy.
        /// </summary>
        private IEnumerable<Sample> ApplyButterWorthFilterOnYawRate(IEnumerable<Sample> data,
                                                                    Details incomingData,
                                                                    AdditionalFileInformations additionalFilesUsed)
        {
            var processingPlugin = GetAnotherPlugin<IButterworthPlugin>(incomingData);
            processingPlugin.CutoffFrequency = MainVehicleYawRateFilterCutOffFrequency;
            processingPlugin.SampleRate = incomingData.LogRateHz;
            processingPlugin.FilterOrder = 2;
            processingPlugin.FilterChannel = new ChannelSelection(YawRateChannelName, "s");
            processingPlugin.Overwrite = true;

            return ((VBoxFileProcessorPluginBase)processingPlugin).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Adds the target vehicle's pitch-rate, X-acceleration and yaw-rate offsets to each
        /// sample, in place, as it is enumerated. PitchRate, X_Accel and YawRate must exist on
        /// every sample, or First throws InvalidOperationException.
        /// </summary>
        private IEnumerable<Sample> ApplyIMUOffset(IEnumerable<Sample> data)
        {
            foreach (var sample in data)
            {
                var pitchRateChannel = sample.CanChannels.Channels.First(c => c.Name == "PitchRate");
                var xAccChannel = sample.CanChannels.Channels.First(c => c.Name == "X_Accel");
                var yawRateChannel = sample.CanChannels.Channels.First(c => c.Name == YawRateChannelName);

                pitchRateChannel.Value += targetVehicle.PitchRateOffset;
                xAccChannel.Value += targetVehicle.XAccelOffset;
                yawRateChannel.Value += targetVehicle.YawRateOffset;

                yield return sample;
            }
        }

        /// <summary>
        /// Runs a borrowed window-smoothing plugin on one channel at the given level. Overwrite
        /// replaces that channel's values instead of adding a smoothed channel. It is used for
        /// heading, acceleration and TTC2 alike.
        /// </summary>
        private IEnumerable<Sample> ApplyWindowsSmoothFilter(IEnumerable<Sample> data,
                                                             ChannelSelection channelToFilter,
                                                             Details incomingData,
                                                             int smoothingLevel,
                                                             AdditionalFileInformations additionalFilesUsed)
        {
            var smoothPlugin = GetAnotherPlugin<IWindowSmoothPlugin>(incomingData);
            smoothPlugin.SmoothLevel = smoothingLevel;
            smoothPlugin.SmoothChannel = channelToFilter;
            smoothPlugin.Overwrite = true;
            return ((VBoxFileProcessorPluginBase)smoothPlugin).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Adds MainVehicleYawRateOffset to YawRate on each sample as it passes, e.g. 1.2 logged
        /// with offset -0.2 becomes 1.0. Every sample must carry a YawRate channel.
        /// </summary>
        private IEnumerable<Sample> ApplyYawRateOffset(IEnumerable<Sample> data)
        {
            foreach (var sample in data)
            {
                var yawRateChannelFiltered =
                    sample.CanChannels.Channels.First(c => c.Name == YawRateChannelName);
                yawRateChannelFiltered.Value += MainVehicleYawRateOffset;

                yield return sample;
            }
        }

        /// <summary>
        /// Does nothing until both subject details and a target vehicle exist. It then passes the
        /// subject start and end times, per file or single, plus the subject log rate, to the
        /// target's SetTimeRange.
        /// </summary>
        private void CalculateTimeRange()
        {
            if (mainVehicleIncomingData != null && targetVehicle != null)
            {
                var multipleFileInfo = mainVehicleIncomingData.CustomObject as MultipleFileInfo;

                // Single-file input is wrapped in one-element lists, so SetTimeRange gets the same
                // shape either way.
                var subject_StartTimes = multipleFileInfo != null
                                             ? multipleFileInfo.FileInfos.Select(f => f.StartTime).ToList().AsReadOnly()
                                             : new ReadOnlyCollection<TimeSeconds?>(
                                                 new List<TimeSeconds?>
                                                     {mainVehicleIncomingData.StartUtcTime});
                var subject_EndTimes = multipleFileInfo != null
                                           ? multipleFileInfo.FileInfos.Select(f => f.EndTime).ToList().AsReadOnly()
                                           : new ReadOnlyCollection<TimeSeconds?>(new List<TimeSeconds?>
                                                                                      {mainVehicleIncomingData.EndUtcTime});

                targetVehicle.SetTimeRange(subject_StartTimes, subject_EndTimes, mainVehicleIncomingData.LogRateHz);
            }
        }

        /// <summary>
        /// Clearing is possible only while a target vehicle is loaded.
        /// </summary>
        private bool CanClearTargetVehicleFile(object parameter) { return targetVehicle != null; }

        private bool CanLoadTargetVehicleFile(object parameter) { return true; }

        private void ChannelSelectionChanged() { OutgoingDataChanged(); }

        /// <summary>
        /// Drops the target vehicle and leaves any static point as it is, then notifies
        /// TargetVehicle and calls OutgoingDataChanged.
        /// </summary>
        private void ClearTargetVehicleFile(object parameter)
        {
            targetVehicle = null;
            OnPropertyChanged(nameof(TargetVehicle));
            OutgoingDataChanged();
        }

        /// <summary>
        /// Builds target longitudinal acceleration in g as X_Accel minus the sine of a pitch angle
        /// integrated from PitchRate over roughly the last 0.3 s. Only X_Accel below -0.2 is worked
        /// out, and any other value gives 0. The result is added or overwritten under
        /// targetLngAccChannel.
        /// </summary>
        private IEnumerable<Sample> ComputeLongitudinalAccelerationFromPitchAggle(IEnumerable<Sample> data)
        {
            // Parallel lists of the time and pitch-rate channels of recent samples. Index i in one
            // matches index i in the other, so they are always added to and pruned together.
            var previousUtcTimeChannelsTillPoint3Seconds = new List<MelmevoChannel>();
            var previousPitchRateChannelsTillPoint3Seconds = new List<MelmevoChannel>();

            foreach (var sample in data)
            {
                var utcTimeChannel =
                    sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                var xAccChannel = sample.CanChannels.Channels.First(c => c.Name == "X_Accel");
                var pitchRateChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == "PitchRate");

                double ComputeLngAcc()
                {
                    // The window is used only when X_Accel is below -0.2; at exactly -0.2 or above
                    // the result is 0.
                    if (xAccChannel.Value < -0.2)
                    {
                        double sumMultiplicationResult = 0;
                        // Rectangle-rule integral: each stored pitch rate is multiplied by the
                        // time until the next stored sample, and the newest by the time until the
                        // current sample. Rates of 2 at 10.0, 10.1 and 10.2 with the current
                        // sample at 10.3 sum to 0.6, used as degrees.
                        for (var i = 0; i < previousUtcTimeChannelsTillPoint3Seconds.Count; i++)
                        {
                            var nextTime = i + 1 < previousUtcTimeChannelsTillPoint3Seconds.Count
                                               ? previousUtcTimeChannelsTillPoint3Seconds[i + 1].Value
                                               : utcTimeChannel.Value;
                            sumMultiplicationResult += previousPitchRateChannelsTillPoint3Seconds[i].Value
                                                       * (nextTime - previousUtcTimeChannelsTillPoint3Seconds[i].Value);
                        }

                        // Degrees are converted to radians for Math.Sin. Continuing the example,
                        // sin(0.6°) is about 0.0105, so an X_Accel of -0.5 gives about -0.5105.
                        return xAccChannel.Value - Math.Sin(Maths.DegreeToRadian(sumMultiplicationResult));
                    }

                    return 0;
                }

                var result = ComputeLngAcc();
                // The current sample joins the window only after its own result, so its pitch rate
                // is not integrated into itself.
                previousUtcTimeChannelsTillPoint3Seconds.Add(utcTimeChannel);
                previousPitchRateChannelsTillPoint3Seconds.Add(pitchRateChannel);

                // Walks backwards so RemoveAt does not shift entries still to be checked. Entries
                // more than 0.3 s older than this sample are dropped: at 10.3 an entry at 9.9 goes
                // and one at 10.1 stays.
                for (var i = previousUtcTimeChannelsTillPoint3Seconds.Count - 1; i >= 0; i--)
                {
                    if (utcTimeChannel.Value - previousUtcTimeChannelsTillPoint3Seconds[i].Value > 0.3)
                    {
                        previousUtcTimeChannelsTillPoint3Seconds.RemoveAt(i);
                        previousPitchRateChannelsTillPoint3Seconds.RemoveAt(i);
                    }
                }

                // An existing channel of this name is overwritten rather than duplicated when the
                // samples already carry one.
                var longitudinalAccChannel =
                    sample.CanChannels.Channels.FirstOrDefault(c => string.Equals(c.Name, targetLngAccChannel));

                if (longitudinalAccChannel == null)
                {
                    sample.CanChannels.Channels.Add(new MelmevoChannel(targetLngAccChannel, result, "g"));
                }
                else
                {
                    longitudinalAccChannel.Value = result;
                }

                yield return sample;
            }
        }

        /// <summary>
        /// Differentiates GPS speed between consecutive samples into g and stores it under
        /// targetLngAccChannel; the first sample has no predecessor and gets 0.
        /// </summary>
        private IEnumerable<Sample> ComputeLongitudinalAccelerationFromSpeed(IEnumerable<Sample> data)
        {
            MelmevoChannel previousSpeedChannel = null;
            MelmevoChannel previousUtcTimeChannel = null;

            foreach (var sample in data)
            {
                var utcTimeChannel =
                    sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                var speedChannel = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed);

                double accelerationResult;

                // Speed in km/h is divided by 3.6 to get m/s, then by the time step: 36 to 39.6
                // km/h over 0.1 s gives 1 m/s over 0.1 s, which is 10 m/s². Equal consecutive
                // times give a zero divisor, which double arithmetic turns into infinity or NaN
                // instead of an exception.
                if (previousSpeedChannel != null && previousUtcTimeChannel != null)
                {
                    accelerationResult = (speedChannel.Value - previousSpeedChannel.Value)
                                         / 3.6
                                         / (utcTimeChannel.Value - previousUtcTimeChannel.Value);
                }
                else
                {
                    accelerationResult = 0;
                }

                // Converts m/s² into g by dividing by the library's g constant.
                accelerationResult = accelerationResult / AccelerationConstants.GToMetresPerSecondSquared;
                previousSpeedChannel = speedChannel;
                previousUtcTimeChannel = utcTimeChannel;
                var longitudinalAccChannel =
                    sample.CanChannels.Channels.FirstOrDefault(c => string.Equals(c.Name, targetLngAccChannel));

                if (longitudinalAccChannel == null)
                {
                    sample.CanChannels.Channels.Add(new MelmevoChannel(targetLngAccChannel,
                                                                         accelerationResult,
                                                                         "g"));
                }
                else
                {
                    longitudinalAccChannel.Value = accelerationResult;
                }

                yield return sample;
            }
        }

        /// <summary>
        /// Opens a multi-select file dialog and loads the chosen files as one target vehicle;
        /// cancelling loads nothing.
        /// </summary>
        private void LoadTargetVehicleFile(object parameter)
        {
            var openFileDialog = new OpenFileDialog();
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(VehicleSeparationResources.AllFilesFilter);
            // The three filter resources are joined with '|', the separator the Win32
            // OpenFileDialog filter syntax uses between entries.
            stringBuilder.Append('|');
            stringBuilder.Append(FileRoutines.Resources.VboFilter);
            stringBuilder.Append('|');
            stringBuilder.Append(FileRoutines.Resources.DbnFilter);
            openFileDialog.Filter = stringBuilder.ToString();
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog().Value)
            {
                LoadTargetVehicleFile(openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// Replaces any existing target with a new Vehicle built with the current speed threshold.
        /// It recomputes the time range against the subject data and then notifies.
        /// </summary>
        private void LoadTargetVehicleFile(string[] fileName)
        {
            targetVehicle = new Vehicle(minimumSpeedThreshold);

            foreach (var file in fileName)
            {
                // Files load one after another on the calling thread, in array order, all into the
                // same target vehicle.
                targetVehicle.LoadFileSynchronously(file);
            }

            CalculateTimeRange();
            OnPropertyChanged(nameof(TargetVehicle));
            OutgoingDataChanged();
        }

        /// <summary>
        /// Loads one file as the target without showing a dialog.
        /// </summary>
        public void TestLoadTargetVehicleFile(string filename)
        {
            LoadTargetVehicleFile(new[] {filename});
        }

        /// <summary>
        ///     Processes the informations from incoming VBOX file and adds vehicle seperation channels
        /// </summary>
        /// <param name="data">The incoming VBOX samples</param>
        /// <param name="targetdata">The static target point</param>
        /// <param name="subjectVehicleHasTrueHeading">Whether the subject vehicle has a true heading channel</param>
        /// <returns>The processed vehicle separation samples</returns>
        private IEnumerable<Sample> ProcessVehicleSeparation(IEnumerable<Sample> data,
                                                             StaticPoint targetdata,
                                                             bool subjectVehicleHasTrueHeading)
        {
            // One VehicleSeparation per enumeration, created with no target comments, target true
            // heading false and 0 as the fifth argument, where the vehicle overload passes the
            // heading lock or null.
            var vehicleSeperationInfo = new VehicleSeparation(subjectVehicleComments, null,
                                                              subjectVehicleHasTrueHeading, false,
                                                              0d,
                                                              smoothingDistance, minimumSpeedThreshold);

            // Offsets here are (lateral, longitudinal) pairs, going by the distance names: x is
            // positive to the right and y positive forward. Corners run front-left, front-right,
            // rear-right, rear-left; left 0.9 and front 3.5 give (-0.9, 3.5) first.
            List<Point> subjectOffsets;
            if (vehicleMeasurementPoint == VehicleMeasurementPoint.CenterOfGravity)
            {
                subjectOffsets = new List<Point>
                                     {
                                         new Point(separationMeasurementPointX,
                                                   separationMeasurementPointY)
                                     };
            }
            else
            {
                subjectOffsets = new List<Point>
                                     {
                                         new Point(-DistanceToLeft, DistanceToFront),
                                         new Point(DistanceToRight, DistanceToFront),
                                         new Point(DistanceToRight, -DistanceToBack),
                                         new Point(-DistanceToLeft, -DistanceToBack)
                                     };
            }

            // For each subject sample the results are computed once, and each selected output is
            // then added or overwritten under its EffectiveName. Selections are matched by Name,
            // so an alternate name changes where a value is written but not which selection is
            // looked up.
            foreach (var sample in data)
            {
                var results = vehicleSeperationInfo.GetData(sample, subjectOffsets, targetdata);

                var rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == rangeChannel);

                MelmevoChannel selectedChannel;

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Range.Range,
                                                            "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.Range;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == longitudinalRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Range.LongitudinalRange,
                                                            "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.LongitudinalRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == lateralRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Range.LateralRange,
                                                            "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.LateralRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == lateralDifferenceChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Range.LateralDifference,
                                                            "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.LateralDifference;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == timeToCrossChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.TimeToCross.TimeToCross,
                                                            "s"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TimeToCross.TimeToCross;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == timeToCross2Channel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.TimeToCross.TimeToCross2,
                                                            "s"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TimeToCross.TimeToCross2;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == relativeSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Speed.RelativeSpeed,
                                                            "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Speed.RelativeSpeed;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetLongitudinalRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.TargetRange.LongitudinalRange,
                                                            "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TargetRange.LongitudinalRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetLateralRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.TargetRange.LateralRange,
                                                            "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TargetRange.LateralRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == longitudinalSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Speed.LongitudinalSpeed,
                                                            "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Speed.LongitudinalSpeed;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == lateralSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                                                                     c.Name ==
                                                                                     rangeChannelSelection
                                                                                         .EffectiveName);

                    if (selectedChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(
                                                            rangeChannelSelection.EffectiveName,
                                                            results.Speed.LateralSpeed,
                                                            "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Speed.LateralSpeed;
                    }
                }

                // Samples are yielded as modified in place; outputs that are not selected are
                // simply absent from them.
                yield return sample;
            }
        }

        /// <summary>
        ///     Processes the informations from incoming VBOX file and target VBOX file.
        /// </summary>
        /// <param name="data">The incoming VBOX sample.</param>
        /// <param name="targetdata">Target VBOX sample.</param>
        /// <param name="subjectVehicleHasTrueHeading">Whether the subject vehicle has a true heading channel</param>
        /// <param name="targetVehicleHasTrueHeading">Whether the target vehicle has a true heading channel</param>
        private IEnumerable<Sample> ProcessVehicleSeparation(IEnumerable<Sample> data,
                                                             IEnumerable<Sample> targetdata,
                                                             bool subjectVehicleHasTrueHeading,
                                                             bool targetVehicleHasTrueHeading)
        {
            // Pairs subject and target samples by time. Only the subject sample of each pair is
            // yielded. A pair's Target can be null, and the target-derived outputs below then
            // write 0.
            var timeAlignedData = HelperFunctions.GetTimeAlignedData(data, targetdata, true);
            // The target's heading lock is passed only when the target has one; otherwise null.
            var vehicleSeperationInfo =
                new VehicleSeparation(subjectVehicleComments, targetVehicle.Comments,
                                      subjectVehicleHasTrueHeading, targetVehicleHasTrueHeading,
                                      !targetVehicle.HasHeadingLock ? (double?)null : targetVehicle.HeadingLock,
                                      smoothingDistance, minimumSpeedThreshold);

            List<Point> subjectOffsets;
            List<Point> targetOffsets;
            // Here offsets are (longitudinal, lateral) pairs, forward first and right second, the
            // opposite order to the static-point overload. Subject and target corners both run
            // front-left, front-right, rear-right, rear-left, so front 3.5 and left 0.9 give (3.5,
            // -0.9).
            if (vehicleMeasurementPoint == VehicleMeasurementPoint.CenterOfGravity)
            {
                subjectOffsets = new List<Point>
                                     {
                                         new Point(separationMeasurementPointX,
                                                   separationMeasurementPointY)
                                     };
                targetOffsets = new List<Point>
                                    {
                                        new Point(targetVehicle.XOffset, targetVehicle.YOffset)
                                    };
            }
            else
            {
                subjectOffsets = new List<Point>
                                     {
                                         new Point(DistanceToFront, -DistanceToLeft),
                                         new Point(DistanceToFront, DistanceToRight),
                                         new Point(-DistanceToBack, DistanceToRight),
                                         new Point(-DistanceToBack, -DistanceToLeft)
                                     };
                targetOffsets = new List<Point>
                                    {
                                        new Point(targetVehicle.DistanceToFront, -targetVehicle.DistanceToLeft),
                                        new Point(targetVehicle.DistanceToFront, targetVehicle.DistanceToRight),
                                        new Point(-targetVehicle.DistanceToBack, targetVehicle.DistanceToRight),
                                        new Point(-targetVehicle.DistanceToBack, -targetVehicle.DistanceToLeft)
                                    };
            }

            foreach (var result in timeAlignedData)
            {
                // Besides both offset lists, it passes the target's own smoothing distance and
                // speed threshold and the name under which the target samples carry their smoothed
                // acceleration.
                var results = vehicleSeperationInfo.GetData(result.Subject, subjectOffsets,
                                                            result.Target, targetOffsets,
                                                            targetLngAccChannel,
                                                            targetVehicle.SmoothingDistance,
                                                            targetVehicle.MinimumSpeedThreshold);

                // Each output block follows the same pattern: look the selection up by Name, skip
                // it when absent or unselected, then add or overwrite the subject channel under
                // EffectiveName.
                var rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == rangeChannel);

                MelmevoChannel selectedChannel;

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Range.Range,
                                                                    "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.Range;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == longitudinalRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Range.LongitudinalRange,
                                                                    "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.LongitudinalRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == lateralRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Range.LateralRange,
                                                                    "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.LateralRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == lateralDifferenceChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Range.LateralDifference,
                                                                    "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Range.LateralDifference;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == timeToCrossChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.TimeToCross.TimeToCross,
                                                                    "s"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TimeToCross.TimeToCross;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == timeToCross2Channel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.TimeToCross.TimeToCross2,
                                                                    "s"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TimeToCross.TimeToCross2;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == relativeSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Speed.RelativeSpeed,
                                                                    "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Speed.RelativeSpeed;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetLongitudinalRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.TargetRange.LongitudinalRange,
                                                                    "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TargetRange.LongitudinalRange;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetLateralRangeChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.TargetRange.LateralRange,
                                                                    "m"));
                    }
                    else
                    {
                        selectedChannel.Value = results.TargetRange.LateralRange;
                    }
                }

                // This output exists only when UpdateOutgoingData named it, which needs a target
                // with a standard Heading channel.
                if (!string.IsNullOrEmpty(targetHeadingChannel))
                {
                    rangeChannelSelection =
                        VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetHeadingChannel);

                    if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                    {
                        var targetHeading = 0d;
                        // Target heading relative to the subject: the target's heading, or its
                        // heading lock when set, minus the subject's standard heading. It stays 0
                        // when either heading is missing or no target sample was aligned.
                        if (result.Target != null)
                        {
                            double? headingAlongCarriageWay_t2;
                            if (targetVehicle.HasHeadingLock)
                            {
                                headingAlongCarriageWay_t2 = targetVehicle.HeadingLock;
                            }
                            else
                            {
                                var trueHeadingT2Channel =
                                    result.Target.StandardChannels.Channels.FirstOrDefault(c =>
                                                                                               c.StandardChannel ==
                                                                                               VBoxChannel.Heading);

                                headingAlongCarriageWay_t2 = trueHeadingT2Channel != null
                                                                 ? trueHeadingT2Channel.Value
                                                                 : (double?)null;
                            }

                            var trueHeadingT1Channel =
                                result.Subject.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel
                                                                                             == VBoxChannel.Heading);

                            if (headingAlongCarriageWay_t2.HasValue && trueHeadingT1Channel != null)
                            {
                                targetHeading = headingAlongCarriageWay_t2.Value
                                                - trueHeadingT1Channel.Value;

                                // Wraps the difference into -180 to 180: target 10 with subject
                                // 350 gives -340, then +20; target 350 with subject 10 gives 340,
                                // then -20. A difference of exactly ±180 is kept.
                                if (targetHeading > 180)
                                {
                                    targetHeading = targetHeading - 360;
                                }
                                else if (targetHeading < -180)
                                {
                                    targetHeading += 360;
                                }
                            }
                        }

                        selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                                 c.Name ==
                                                                                                 rangeChannelSelection
                                                                                                     .EffectiveName);

                        if (selectedChannel == null)
                        {
                            result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                        rangeChannelSelection
                                                                            .EffectiveName,
                                                                        targetHeading,
                                                                        "degree"));
                        }
                        else
                        {
                            selectedChannel.Value = targetHeading;
                        }
                    }
                }

                // Copies target speed from the aligned target sample's standard Speed channel, or
                // 0 when there is none.
                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    var targetSpeed = 0d;
                    if (result.Target != null)
                    {
                        var speedChannel =
                            result.Target.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel
                                                                                       == VBoxChannel.Speed);

                        if (speedChannel != null)
                        {
                            targetSpeed = speedChannel.Value;
                        }
                    }

                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    targetSpeed,
                                                                    "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = targetSpeed;
                    }
                }

                // Copies the smoothed acceleration that earlier stages stored on the target
                // samples under this same name into the subject sample; it is 0 when the target
                // sample or its channel is missing.
                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == targetLngAccChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    var targetAccel = 0d;
                    if (result.Target != null)
                    {
                        var targetAccChannel =
                            result.Target.CanChannels.Channels.FirstOrDefault(c => c.Name
                                                                                  == targetLngAccChannel);

                        if (targetAccChannel != null)
                        {
                            targetAccel = targetAccChannel.Value;
                        }
                    }

                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    targetAccel,
                                                                    "g"));
                    }
                    else
                    {
                        selectedChannel.Value = targetAccel;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == longitudinalSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Speed.LongitudinalSpeed,
                                                                    "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Speed.LongitudinalSpeed;
                    }
                }

                rangeChannelSelection =
                    VehicleSeparationChannels.FirstOrDefault(c => c.Name == lateralSpeedChannel);

                if (rangeChannelSelection != null && rangeChannelSelection.Selected)
                {
                    selectedChannel = result.Subject.CanChannels.Channels.FirstOrDefault(c =>
                                                                                             c.Name ==
                                                                                             rangeChannelSelection
                                                                                                 .EffectiveName);

                    if (selectedChannel == null)
                    {
                        result.Subject.CanChannels.Channels.Add(new MelmevoChannel(
                                                                    rangeChannelSelection.EffectiveName,
                                                                    results.Speed.LateralSpeed,
                                                                    "km/h"));
                    }
                    else
                    {
                        selectedChannel.Value = results.Speed.LateralSpeed;
                    }
                }

                // Only subject samples leave this stage, so everything added to target samples
                // goes no further.
                yield return result.Subject;
            }
        }

        /// <summary>
        ///     Removes the distance channel from each sample.
        /// </summary>
        /// <param name="samples">Sample to be read</param>
        /// <returns>The sample values</returns>
        private IEnumerable<Sample> RemoveDistanceChannel(IEnumerable<Sample> samples)
        {
            foreach (var sample in samples)
            {
                // First throws InvalidOperationException when a sample lacks Distance, so this
                // stage must only follow AddCalculatedDistanceChannel on the same samples.
                var distanceChannel = sample.CanChannels.Channels.First(c => c.Name == "Distance");
                sample.CanChannels.Channels.Remove(distanceChannel);

                yield return sample;
            }
        }
    }
}
