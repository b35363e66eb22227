namespace Melmevo.VBoxFileProcessor.LaneDeparturePlugin
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.Libraries.Adas;
    using Melmevo.VBoxFileProcessor.LaneDeparturePlugin.Properties;
    using Melmevo.VBoxFileProcessor.PluginInterfaces;
    using Melmevo.WPF.Controls;
    using static Melmevo.FileRoutines.SampleExtensions;

    /// <summary>
    /// Lane Departure plugin.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAN", ProductName = "Lane Departure", RequiresRegistration = false)]
    [DataContract]
    public class LaneDeparturePluginViewModel : VBoxFileProcessorPluginBase, ILaneDeparture
    {
        /// <summary>
        /// The Angle Left channel name.
        /// </summary>
        private const string AngleChannelLeft = "Angle_Lt";

        /// <summary>
        /// The Angle Right channel name.
        /// </summary>
        private const string AngleChannelRight = "Angle_Rt";

        /// <summary>
        /// The Angle Stop Line channel name.
        /// </summary>
        private const string AngleChannelStop = "Angle_St";

        /// <summary>
        /// The Distance Left channel name.
        /// </summary>
        private const string DistanceChannelLeft = "Range_Lt";

        /// <summary>
        /// The DistanceChannelName.
        /// </summary>
        private const string DistanceChannelName = "Distance";

        /// <summary>
        /// The Distance Right channel name.
        /// </summary>
        private const string DistanceChannelRight = "Range_Rt";

        /// <summary>
        /// The Distance Stop Line channel name.
        /// </summary>
        private const string DistanceChannelStop = "Range_St";

        /// <summary>
        /// The Lateral Speed Left channel name.
        /// </summary>
        private const string LateralSpeedChannelLeft = "LatSpd_Lt";

        /// <summary>
        /// The Lateral Speed Right channel name.
        /// </summary>
        private const string LateralSpeedChannelRight = "LatSpd_Rt";

        /// <summary>
        /// The Lateral Speed Line Stop channel name.
        /// </summary>
        private const string LateralSpeedChannelStop = "LatSpd_St";

        /// <summary>
        /// The Time To Cross Left channel name.
        /// </summary>
        private const string TimeToCrossChannelLeft = "TTC_Lt";

        /// <summary>
        /// The Time To Cross Right channel name.
        /// </summary>
        private const string TimeToCrossChannelRight = "TTC_Rt";

        /// <summary>
        /// The Time To Cross Stop Line channel name.
        /// </summary>
        private const string TimeToCrossChannelStop = "TTC_St";

        /// <summary>
        /// The atleastOneSubjectHasNoTrueHeadingChannel holds the at least one subject that does not require heading (if true heading in file, it will return false.
        /// If no true heading channel exists it will return true).
        /// </summary>
        private bool atleastOneSubjectHasNoTrueHeading = false;

        /// <summary>
        /// The atleastOneSubjectHasTrueHeading holds whether or not at least one subject file has true heading.
        /// </summary>
        private bool atleastOneSubjectHasTrueHeading = false;

        /// <summary>
        /// The calculation mode.
        /// </summary>
        [DataMember]
        private LaneSeperationCalculationMode calculationMode = LaneSeperationCalculationMode.FrontCentre;

        /// <summary>
        /// The clear lane file command.
        /// </summary>
        private MelmevoCommand clearLaneFileCommand;

        /// <summary>
        /// The incoming additional channels.
        /// </summary>
        private ReadOnlyCollection<string> incomingAdditionalChannels;

        /// <summary>
        /// The incoming standard channels.
        /// </summary>
        private ReadOnlyCollection<string> incomingStandardChannels;

        /// <summary>
        /// Distance (in metres) to the nearest point on the back of the vehicle as measured from the measurement point.
        /// </summary>
        [DataMember]
        private double distanceToBack = 0.01;

        /// <summary>
        /// Distance (in metres) to the nearest point on the front of the vehicle as measured from the measurement point.
        /// </summary>
        [DataMember]
        private double distanceToFront = 0.01;

        /// <summary>
        /// Distance (in metres) to the nearest point on the left of the vehicle as measured from the measurement point.
        /// </summary>
        [DataMember]
        private double distanceToLeft = 0.01;

        /// <summary>
        /// Distance (in metres) to the nearest point on the right of the vehicle as measured from the measurement point.
        /// </summary>
        [DataMember]
        private double distanceToRight = 0.01;

        /// <summary>
        /// The lane1.
        /// </summary>
        [DataMember]
        private Lane lane1;

        /// <summary>
        /// The Lane 2.
        /// </summary>
        [DataMember]
        private Lane lane2;

        /// <summary>
        /// The lane departure channel;
        /// </summary>
        [DataMember]
        private ChannelSelections laneDepartureChannels;

        /// <summary>
        /// The left measurement point x offset in meters.
        /// </summary>
        [DataMember]
        private double leftMeasurementPointX;

        /// <summary>
        /// The left measurement point y offset in meters.
        /// </summary>
        [DataMember]
        private double leftMeasurementPointY;

        /// <summary>
        /// The load lane file command.
        /// </summary>
        private MelmevoCommand loadLaneFileCommand;

        /// <summary>
        /// The duplcate channel name.
        /// </summary>
        private string duplicateChannelName = string.Empty;

        /// <summary>
        /// The lanes.
        /// </summary>
        private List<DrawingBoardPolyline> lanes = new List<DrawingBoardPolyline>();

        /// <summary>
        /// The minimum speed threshold used for gps filtering.
        /// </summary>
        [DataMember]
        private double minimumSpeedThreshold = 5.0;

        /// <summary>
        /// The right measurement point x offset in meters.
        /// </summary>
        [DataMember]
        private double rightMeasurementPointX;

        /// <summary>
        /// The right measurement point y offset in meters.
        /// </summary>
        [DataMember]
        private double rightMeasurementPointY;

        /// <summary>
        /// Gets or sets the action to call when the channel is selected or unselected.
        /// </summary>
        private Action selectionsChanged;

        /// <summary>
        /// The smoothing window in metres.
        /// </summary>
        [DataMember]
        private double smoothingDistance = 2.0;

        /// <summary>
        /// The stop line.
        /// </summary>
        private Lane stopLine;

        /// <summary>
        /// The stopline calc mode.
        /// </summary>
        private StopLineSeparationCalculationMode stopLineCalculationMode;

        /// <summary>
        /// The true heading smoothing level.
        /// </summary>
        [DataMember]
        private int trueHeadingSmoothingLevel = 0;

        /// <summary>
        /// The heading of the first GPS sample in the file.
        /// </summary>
        private Heading? vehicleFirstHeading = null;

        /// <summary>
        /// The height of the first GPS sample in the file.
        /// </summary>
        private DistanceMetres? vehicleFirstHeight = null;

        /// <summary>
        /// The latitude of the first GPS sample in the file.
        /// </summary>
        private LatitudeMinutes? vehicleFirstLatitude = null;

        /// <summary>
        /// The longitude of the first GPS sample in the file.
        /// </summary>
        private LongitudeMinutes? vehicleFirstLongitude = null;

        /// <summary>
        /// Defines the side of the vehicle.
        /// </summary>
        private enum Side
        {
            /// <summary>
            /// Left side of the vehicle.
            /// </summary>
            Left = 0,

            /// <summary>
            /// Right side of the vehicle.
            /// </summary>
            Right = 1
        }

        /// <summary>
        /// Gets or sets whether atleast one of the subject files does not have a true heading channel.
        /// </summary>
        public bool AtleastOneSubjectHasNoTrueHeading
        {
            get { return this.atleastOneSubjectHasNoTrueHeading; }
            set 
            {
                if (value != this.atleastOneSubjectHasNoTrueHeading)
                {
                    this.atleastOneSubjectHasNoTrueHeading = value;
                    this.OnPropertyChanged("AtleastOneSubjectHasNoTrueHeading");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether atleast one of the subject files has a true heading channel.
        /// </summary>
        public bool AtleastOneSubjectHasTrueHeading
        {
            get { return this.atleastOneSubjectHasTrueHeading; }
            set 
            {
                if (value != this.atleastOneSubjectHasTrueHeading)
                {
                    this.atleastOneSubjectHasTrueHeading = value;
                    this.OnPropertyChanged("AtleastOneSubjectHasTrueHeading");
                }
            }
        }

        /// <summary>
        /// Gets or sets Calculation mode.
        /// </summary>
        public LaneSeperationCalculationMode CalculationMode
        {
            get
            {
                return this.calculationMode;
            }

            set
            {
                if (this.calculationMode != value)
                {
                    this.calculationMode = value;
                    this.OnPropertyChanged("CalculationMode");
                    this.OnPropertyChanged("SubjectVehicleMeasurementPoint");
                }
            }
        }

        /// <summary>
        /// Gets the range of values for the CalculationMode.
        /// </summary>
        public Dictionary<LaneSeperationCalculationMode, string> CalculationModeDataSource
        {
            get
            {
                return LaneSeperationCalculationMode.GetValues(typeof(LaneSeperationCalculationMode)).Cast<LaneSeperationCalculationMode>().Where(c => c != LaneSeperationCalculationMode.Centre).Select(c => c).ToDictionary(c => c, c => c.LocalisedString());
            }
        }

        /// <summary>
        /// Gets the category for the plugin.
        /// </summary>
        public override Category Category => Category.Automotive;

        /// <summary>
        /// Gets or sets the channels to use in place of this plugin's own channel selections.
        /// </summary>
        public ChannelSelections ChannelsAllowed { get; set; }

        /// <summary>
        /// Gets the clear lane file command.
        /// </summary>
        public MelmevoCommand ClearLaneFileCommand =>
         this.clearLaneFileCommand =
                     this.clearLaneFileCommand ?? new Melmevo.Core.Win.MelmevoCommand(this.ClearLaneFile, this.CanClearLaneFile);

        /// <summary>
        /// Gets the description of the plugin.
        /// </summary>
        public override string Description => LaneDepartureResources.Description;

        /// <summary>
        /// Gets or sets Distance to Back.
        /// </summary>
        public double DistanceToBack
        {
            get
            {
                return this.distanceToBack;
            }

            set
            {
                if (this.distanceToBack != value)
                {
                    this.distanceToBack = value;
                    this.OnPropertyChanged("DistanceToBack");
                }
            }
        }

        /// <summary>
        /// Gets or sets Distance to Front.
        /// </summary>
        public double DistanceToFront
        {
            get
            {
                return this.distanceToFront;
            }

            set
            {
                if (this.distanceToFront != value)
                {
                    this.distanceToFront = value;
                    this.OnPropertyChanged("DistanceToFront");
                }
            }
        }

        /// <summary>
        /// Gets or sets Distance to Left.
        /// </summary>
        public double DistanceToLeft
        {
            get
            {
                return this.distanceToLeft;
            }

            set
            {
                if (this.distanceToLeft != value)
                {
                    this.distanceToLeft = value;
                    this.OnPropertyChanged("DistanceToLeft");
                }
            }
        }

        /// <summary>
        /// Gets or sets Distance to Right.
        /// </summary>
        public double DistanceToRight
        {
            get
            {
                return this.distanceToRight;
            }

            set
            {
                if (this.distanceToRight != value)
                {
                    this.distanceToRight = value;
                    this.OnPropertyChanged("DistanceToRight");
                }
            }
        }

        /// <summary>
        /// Gets or sets the duplicate name of a channel.
        /// </summary>
        public string DuplicateChannelName
        {
            get
            {
                return this.duplicateChannelName;
            }

            set
            {
                this.duplicateChannelName = value;
                this.OnPropertyChanged("DuplicateChannelName");
            }
        }

        /// <summary>
        /// Gets incoming additional channels.
        /// </summary>
        public ReadOnlyCollection<string> IncomingAdditionalChannels => this.incomingAdditionalChannels;

        /// <summary>
        /// Gets incoming standard channels.
        /// </summary>
        public ReadOnlyCollection<string> IncomingStandardChannels => this.incomingStandardChannels;

        /// <summary>
        /// Gets or sets Lane.
        /// </summary>
        public Lane Lane
        {
            get
            {
                return this.Lane1;
            }

            set
            {
                this.lane1 = value;
                this.OnPropertyChanged("Lane1");
            }
        }

        /// <summary>
        /// Gets Lane 1.
        /// </summary>
        public Lane Lane1 => this.lane1;

        /// <summary>
        /// Gets Lane 2.
        /// </summary>
        public Lane Lane2 => this.lane2;

        /// <summary>
        /// Gets the channel selections.
        /// </summary>
        public ChannelSelections LaneDepartureChannels => this.ChannelsAllowed ?? this.laneDepartureChannels;

        /// <summary>
        /// Gets the lanes.
        /// </summary>
        public List<DrawingBoardPolyline> Lanes => this.lanes;

        /// <summary>
        /// Gets or sets Left measurement point X.
        /// </summary>
        public double LeftMeasurementPointX
        {
            get
            {
                return this.leftMeasurementPointX;
            }

            set
            {
                if (this.leftMeasurementPointX != value)
                {
                    this.leftMeasurementPointX = value;
                    this.OnPropertyChanged("LeftMeasurementPointX");
                }
            }
        }

        /// <summary>
        /// Gets or sets Left measurement point Y.
        /// </summary>
        public double LeftMeasurementPointY
        {
            get
            {
                return this.leftMeasurementPointY;
            }

            set
            {
                if (this.leftMeasurementPointY != value)
                {
                    this.leftMeasurementPointY = value;
                    this.OnPropertyChanged("LeftMeasurementPointY");
                }
            }
        }

        /// <summary>
        /// Gets the load lane file command.
        /// </summary>
        public MelmevoCommand LoadLaneFileCommand =>
            this.loadLaneFileCommand =
                this.loadLaneFileCommand ?? new Melmevo.Core.Win.MelmevoCommand(this.LoadLaneFile, this.CanLoadLaneFile);

        /// <summary>
        /// Gets or sets MinimumSpeedThreshold.
        /// </summary>
        public double MinimumSpeedThreshold
        {
            get
            {
                return this.minimumSpeedThreshold;
            }

            set
            {
                if (this.minimumSpeedThreshold != value)
                {
                    this.minimumSpeedThreshold = value;
                    this.OnPropertyChanged("MinimumSpeedThreshold");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to overwrite existing channels only when the calculated distance is less.
        /// This is a bool whose purpose is in UI that has a single lane departure gui used for multiple output channels rather than outputting two sets of output channels
        /// in multiple file as opposed to single file processing.
        /// </summary>
        public bool OverWriteExistingChannelsOnlyWhenDistanceIsLess
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets refresh the Drawing Board Command.
        /// </summary>
        public MelmevoCommand RefreshDrawingBoardCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets all channels required by the plugin.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Height | VBoxChannel.Speed;

        /// <summary>
        /// Gets or sets Right measurement point X.
        /// </summary>
        public double RightMeasurementPointX
        {
            get
            {
                return this.rightMeasurementPointX;
            }

            set
            {
                if (this.rightMeasurementPointX != value)
                {
                    this.rightMeasurementPointX = value;
                    this.OnPropertyChanged("RightMeasurementPointX");
                }
            }
        }

        /// <summary>
        /// Gets or sets Right measurement point Y.
        /// </summary>
        public double RightMeasurementPointY
        {
            get
            {
                return this.rightMeasurementPointY;
            }

            set
            {
                if (this.rightMeasurementPointY != value)
                {
                    this.rightMeasurementPointY = value;
                    this.OnPropertyChanged("RightMeasurementPointY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the action to call when the channel is selected or unselected.
        /// </summary>
        public Action SelectionsChanged
        {
            get
            {
                return this.selectionsChanged;
            }

            set
            {
                this.selectionsChanged = value;
                this.OnPropertyChanged("SelectionsChanged");
            }
        }

        /// <summary>
        /// Gets or sets SmoothingDistance.
        /// </summary>
        public double SmoothingDistance
        {
            get
            {
                return this.smoothingDistance;
            }

            set
            {
                if (this.smoothingDistance != value)
                {
                    this.smoothingDistance = value;
                    this.OnPropertyChanged("SmoothingDistance");
                }
            }
        }

        /// <summary>
        /// Gets or sets a stop line to use.
        /// </summary>
        public Lane StopLine
        {
            get
            {
                return this.stopLine;
            }

            set
            {
                this.stopLine = value;
            }
        }

        /// <summary>
        /// Gets or sets the stop line calculation mode.
        /// </summary>
        public StopLineSeparationCalculationMode StopLineCalculationMode
        {
            get
            {
                return this.stopLineCalculationMode;
            }

            set
            {
                if (this.stopLineCalculationMode != value)
                {
                    this.stopLineCalculationMode = value;
                    this.OnPropertyChanged("StopLineCalculationMode");
                }
            }
        }

        /// <summary>
        /// Gets the measurement point that the Subject vehicle is positions for the calculation of Distance/angle to the stop line.
        /// Side effects should be ok here.
        /// </summary>
        public VehicleMeasurementPoint SubjectVehicleMeasurementPoint
        {
            get
            {
                if (this.calculationMode == LaneSeperationCalculationMode.Silhouette)
                {
                    return VehicleMeasurementPoint.Silhouette;
                }
                else
                {
                    return VehicleMeasurementPoint.Point;
                }
            }
        }

        /// <summary>
        /// Gets the title of the plugin.
        /// </summary>
        public override string Title => LaneDepartureResources.Title;

        /// <summary>
        /// Gets or sets the true heading smoothing level.
        /// </summary>
        public int TrueHeadingSmoothingLevel
        {
            get
            {
                return this.trueHeadingSmoothingLevel;
            }

            set
            {
                if (this.trueHeadingSmoothingLevel != value)
                {
                    this.trueHeadingSmoothingLevel = value;
                    this.OnPropertyChanged("TrueHeadingSmoothingLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets Parent.
        /// </summary>
        public VBoxFileProcessorPluginBase Parent { get; set; }

        /// <summary>
        /// Gets a value indicating whether the plugin requires registration to work.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration => true;

        /// <summary>
        /// Gets a value indicating whether used by other plugin.
        /// </summary>
        private bool UsedByOtherPlugin => this.ChannelsAllowed != null;

        /// <summary>
        /// Adds the calculated channels for a lane.
        /// </summary>
        /// <param name="details">The incoming details object.</param>
        /// <param name="data">The incoming data.</param>
        /// <param name="additionalFilesUsed">The additional files used property to be filled in by any plugin that uses additional file information.</param>
        /// <returns>The data.</returns>
        public override IEnumerable<Sample> DoWork(Melmevo.FileRoutines.MelmevoDataFile.File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // A lane without a Definition is skipped, and Reference.Value is read only for lanes
            // that have one.
            LaneDeparture laneDeparture1 = this.lane1 == null || this.lane1.Definition == null ? null : new LaneDeparture(this.lane1.Reference.Value, new ReadOnlyCollection<Melmevo.Geodetics.LocalTangentPlane>(this.lane1.Points), LaneType.Lane, this.smoothingDistance, this.minimumSpeedThreshold);
            LaneDeparture laneDeparture2 = this.lane2 == null || this.lane2.Definition == null ? null : new LaneDeparture(this.lane2.Reference.Value, new ReadOnlyCollection<Melmevo.Geodetics.LocalTangentPlane>(this.lane2.Points), LaneType.Lane, this.smoothingDistance, this.minimumSpeedThreshold);
            LaneDeparture laneDeparture3 = this.stopLine == null || this.stopLine.Definition == null ? null : new LaneDeparture(this.stopLine.Reference.Value, new ReadOnlyCollection<Melmevo.Geodetics.LocalTangentPlane>(this.stopLine.Points), LaneType.StopLine, this.smoothingDistance, this.minimumSpeedThreshold);

            if (laneDeparture1 != null)
            {
                this.AddAdditionalFileInfo(ref additionalFilesUsed, this.lane1.FileFullName);
            }

            if (laneDeparture2 != null)
            {
                this.AddAdditionalFileInfo(ref additionalFilesUsed, this.lane2.FileFullName);
            }

            if (laneDeparture3 != null)
            {
                this.AddAdditionalFileInfo(ref additionalFilesUsed, this.stopLine.FileFullName);
            }

            List<System.Windows.Point> polygonOffsets = null;

            if (this.SubjectVehicleMeasurementPoint == VehicleMeasurementPoint.Silhouette)
            {
                // The corners run front-left, front-right, back-right, back-left, with x forward
                // and left offsets negative. The same order is used for the stop-line
                // MaxProtrusion polygon.
                polygonOffsets = new List<System.Windows.Point>()
                {
                    new System.Windows.Point(this.DistanceToFront, -this.DistanceToLeft),
                    new System.Windows.Point(this.DistanceToFront, this.DistanceToRight),
                    new System.Windows.Point(-this.DistanceToBack, this.DistanceToRight),
                    new System.Windows.Point(-this.DistanceToBack, -this.DistanceToLeft)
                };
            }

            // A file is treated as missing Distance only when no additional channel has that exact
            // name; the check is case-sensitive.
            bool distanceChannelMissing = details.AvailableCanChannels.All(c => c.Name != DistanceChannelName);

            var nonStandardTrueHead = details.GetNonStandardHeadingChannel();
            IEnumerable<Sample> sampleData;
            // Smoothing level 0 means the true heading is used as logged, with no filter run.
            if (nonStandardTrueHead != null && this.trueHeadingSmoothingLevel != 0)
            {
                sampleData = this.ApplyWindowsSmoothFilter(data, new ChannelSelection(nonStandardTrueHead.Name, nonStandardTrueHead.Units), details, this.trueHeadingSmoothingLevel, additionalFilesUsed);
            }
            else
            {
                sampleData = data;
            }

            IEnumerable<Sample> sampleData1 = distanceChannelMissing
                ? this.AddCalculatedDistanceChannel(sampleData, details, additionalFilesUsed)
                : sampleData;

            foreach (Sample sample in sampleData1)
            {
                double? heading = sample.GetNonStandardHeadingValue();
                // RequiredStandardChannel does not list Heading: a file without one gives NaN here,
                // and the lane heading comes from the true heading or the positions instead.
                double standardHeading = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Heading)?.Value ?? double.NaN;
                MelmevoChannel selectedLatitude = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Latitude);
                MelmevoChannel selectedLongitudeMinutes = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Longitude);
                MelmevoChannel selectedHeight = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Height);
                MelmevoChannel speed = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed);

                // When the file had no Distance channel, AddCalculatedDistanceChannel has added
                // one upstream, so this First only succeeds because that step ran before the loop.
                MelmevoChannel distanceChannel = sample.CanChannels.Channels.First(c => c.Name == DistanceChannelName);

                Melmevo.Geodetics.LocalTangentPlane subjectLocation;
                List<System.Windows.Point> polygon;

                // When a stop line is loaded, lanes 1 and 2 are ignored for every sample.
                if (laneDeparture3 != null)
                {
                    // Latitude and longitude channels hold minutes, so dividing by 60 gives
                    // degrees; for example, 3120 minutes becomes 52 degrees.
                    Melmevo.Geodetics.Geodetic subjectLatLongHeight = Melmevo.Geodetics.Geodetic.FromDegrees(selectedLatitude.Value / 60d, selectedLongitudeMinutes.Value / 60d, selectedHeight.Value);
                    Melmevo.Geodetics.Ecef subjectEcef = subjectLatLongHeight.ToEcef();
                    Melmevo.Geodetics.Geodetic referenceLatLongHeight = this.StopLine.Reference.Value;
                    Melmevo.Geodetics.Ecef referenceEcef = this.stopLine.Reference.Value.ToEcef();
                    // The position is expressed in the local tangent plane of the line's own
                    // reference, so it shares a frame with the line points passed to
                    // LaneDeparture.
                    subjectLocation = subjectEcef.ToNed(ref referenceLatLongHeight, ref referenceEcef);

                    polygon = null;
                    switch (this.stopLineCalculationMode)
                    {
                        case StopLineSeparationCalculationMode.Centre:
                            // This writes the persisted calculationMode field from inside DoWork,
                            // so after a stop-line run the lane mode stays Centre or Silhouette
                            // for later runs and for SubjectVehicleMeasurementPoint.
                            this.calculationMode = LaneSeperationCalculationMode.Centre;
                            // The point sits midway between the left and right edges, measured
                            // across the vehicle. For example, DistanceToLeft 0.9 and
                            // DistanceToRight 0.8 give (-0.9 + 0.8) / 2 = -0.05 m.
                            double subjectHalfWidth = (-this.DistanceToLeft + this.DistanceToRight) / 2;
                            polygon = new List<System.Windows.Point>() { new System.Windows.Point(this.DistanceToFront, subjectHalfWidth) };
                            break;

                        case StopLineSeparationCalculationMode.MaxProtrusion:
                            this.calculationMode = LaneSeperationCalculationMode.Silhouette;
                            polygon = new List<System.Windows.Point>()
                            {
                                new System.Windows.Point(this.DistanceToFront, -this.DistanceToLeft),
                                new System.Windows.Point(this.DistanceToFront, this.DistanceToRight),
                                new System.Windows.Point(-this.DistanceToBack, this.DistanceToRight),
                                new System.Windows.Point(-this.DistanceToBack, -this.DistanceToLeft)
                            };

                            break;
                        // Any other stop-line mode leaves polygon null for GetData.
                        default:
                            break;
                    }

                    // FrontCentre is passed to the calculation as Silhouette; any other mode,
                    // including the Centre or Silhouette set by the switch above, is passed
                    // through unchanged.
                    ILaneDepartureResult stopLine = laneDeparture3.GetData(subjectLocation, polygon, speed.Value, distanceChannel.Value, heading, standardHeading, this.calculationMode == LaneSeperationCalculationMode.FrontCentre ? LaneSeperationCalculationMode.Silhouette : this.CalculationMode);
                    foreach (ChannelSelection channelToCreate in this.LaneDepartureChannels)
                    {                       
                        if (channelToCreate.Selected)
                        {
                            double? value = null;
                            if (channelToCreate.Name == DistanceChannelStop)
                            {
                                value = stopLine.Distance;
                            }
                            else if (channelToCreate.Name == AngleChannelStop)
                            {
                                value = stopLine.Angle;
                            }
                            else if (channelToCreate.Name == LateralSpeedChannelStop)
                            {
                                value = stopLine.LateralSpeed;
                            }
                            else if (channelToCreate.Name == TimeToCrossChannelStop)
                            {
                                value = stopLine.TimeToCross;
                            }

                            MelmevoChannel channel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == channelToCreate.EffectiveName);
                            if (channel == null)
                            {
                                channel = new MelmevoChannel(channelToCreate.EffectiveName, value.HasValue ? value.Value : 0, channelToCreate.Units);
                                sample.CanChannels.Channels.Add(channel);
                            }
                            else if (this.OverWriteExistingChannelsOnlyWhenDistanceIsLess)
                            {
                                // Overwrite rule, overwrite previous value regardless of lane identification, last in data set takes priority
                                // unless value was previously 0
                                if (value.HasValue)
                                { 
                                    // This compares against the stored Range_St channel by its
                                    // base name, not by EffectiveName, so a renamed distance
                                    // channel is not found and nothing gets overwritten.
                                    MelmevoChannel distanceToStop = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == DistanceChannelStop);
                                    if (distanceToStop != null)
                                    {
                                        if (distanceToStop.Value == 0)
                                        {
                                            MelmevoChannel angleToStop = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == AngleChannelStop);
                                            if (angleToStop == null || angleToStop.Value == 0)
                                            {
                                                channel.Value = value.Value;
                                            }
                                        }
                                        else if (stopLine.Distance <= distanceToStop.Value)
                                        {
                                            channel.Value = value.Value;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                channel.Value = value.HasValue ? value.Value : 0;
                            }
                        }
                    }
                }
                else if (laneDeparture1 != null || laneDeparture2 != null)
                {
                    ILaneDepartureResult leftLane1 = null;
                    ILaneDepartureResult rightLane1 = null;
                    ILaneDepartureResult leftLane2 = null;
                    ILaneDepartureResult rightLane2 = null;

                    if (laneDeparture1 != null)
                    {
                        Melmevo.Geodetics.Geodetic subjectLatLongHeight = Melmevo.Geodetics.Geodetic.FromDegrees(selectedLatitude.Value / 60d, selectedLongitudeMinutes.Value / 60d, selectedHeight.Value);
                        Melmevo.Geodetics.Ecef subjectEcef = subjectLatLongHeight.ToEcef();
                        Melmevo.Geodetics.Geodetic referenceLatLongHeight = this.Lane1.Reference.Value;
                        Melmevo.Geodetics.Ecef referenceEcef = this.Lane1.Reference.Value.ToEcef();
                        subjectLocation = subjectEcef.ToNed(ref referenceLatLongHeight, ref referenceEcef);

                        if (this.SubjectVehicleMeasurementPoint == VehicleMeasurementPoint.Point)
                        {
                            leftLane1 = laneDeparture1.GetData(subjectLocation, new System.Windows.Point(this.LeftMeasurementPointX, this.LeftMeasurementPointY), new System.Windows.Point(this.RightMeasurementPointX, this.RightMeasurementPointY), speed.Value, distanceChannel.Value, heading, standardHeading, this.calculationMode == LaneSeperationCalculationMode.FrontCentre ? LaneSeperationCalculationMode.Silhouette : this.CalculationMode, out rightLane1);
                        }
                        else
                        {
                            leftLane1 = laneDeparture1.GetData(subjectLocation, polygonOffsets, speed.Value, distanceChannel.Value, heading, standardHeading, this.calculationMode == LaneSeperationCalculationMode.FrontCentre ? LaneSeperationCalculationMode.Silhouette : this.CalculationMode);
                        }
                    }

                    if (laneDeparture2 != null)
                    {
                        Melmevo.Geodetics.Geodetic subjectLatLongHeight = Melmevo.Geodetics.Geodetic.FromDegrees(selectedLatitude.Value / 60d, selectedLongitudeMinutes.Value / 60d, selectedHeight.Value);                        
                        Melmevo.Geodetics.Ecef subjectEcef = subjectLatLongHeight.ToEcef();                        
                        Melmevo.Geodetics.Geodetic referenceLatLongHeight = this.Lane2.Reference.Value;                        
                        Melmevo.Geodetics.Ecef referenceEcef = this.Lane2.Reference.Value.ToEcef();
                        subjectLocation = subjectEcef.ToNed(ref referenceLatLongHeight, ref referenceEcef);

                        if (this.SubjectVehicleMeasurementPoint == VehicleMeasurementPoint.Point)
                        {
                            leftLane2 = laneDeparture2.GetData(subjectLocation, new System.Windows.Point(this.leftMeasurementPointX, this.LeftMeasurementPointY), new System.Windows.Point(this.rightMeasurementPointX, this.rightMeasurementPointY), speed.Value, distanceChannel.Value, heading, standardHeading, this.calculationMode == LaneSeperationCalculationMode.FrontCentre ? LaneSeperationCalculationMode.Silhouette : this.CalculationMode, out rightLane2);
                        }
                        else
                        {
                            // This call, unlike the others, passes calculationMode as it stands,
                            // with no FrontCentre-to-Silhouette mapping.
                            leftLane2 = laneDeparture2.GetData(subjectLocation, polygonOffsets, speed.Value, distanceChannel.Value, heading, standardHeading, this.calculationMode);
                        }
                    }
                    
                    ILaneDepartureResult left = this.GetNearestLane(leftLane1, leftLane2, LaneSide.Left);
                    // The point mode gives separate right results through the out parameters. The
                    // silhouette mode gives only one result per lane, so the right side is picked
                    // from those same results.
                    ILaneDepartureResult right = (rightLane1 != null || rightLane2 != null) ? this.GetNearestLane(rightLane1, rightLane2, LaneSide.Right) : this.GetNearestLane(leftLane1, leftLane2, LaneSide.Right);
                    foreach (ChannelSelection channelToCreate in this.LaneDepartureChannels)
                    {                        
                        if (channelToCreate.Selected)
                        {
                            double? value = null;

                            // side stays Left for any selected channel name not matched below, so
                            // the overwrite branch then works on the left result.
                            LaneSide side = LaneSide.Left;
                            if (channelToCreate.Name == DistanceChannelLeft)
                            {
                                if (left != null)
                                {
                                    side = LaneSide.Left;
                                    value = left.Distance;
                                    // Distances on the left are made negative. The value 1000 is
                                    // always stored as -1000 on the left, and Range_Rt keeps
                                    // +1000, so a reading of 1000 is never flipped there.
                                    if (left.Side == LaneSide.Left || value == 1000)
                                    {
                                        value = -value;
                                    }
                                }
                            }
                            else if (channelToCreate.Name == DistanceChannelRight)
                            {
                                if (right != null)
                                { 
                                    side = LaneSide.Right;
                                    value = right.Distance;
                                    if (right.Side == LaneSide.Left && value != 1000)
                                    {
                                        value = -value;
                                    }                                    
                                }
                            }
                            else if (channelToCreate.Name == AngleChannelLeft)
                            {
                                if (left != null)
                                {
                                    side = LaneSide.Left;
                                    value = left.Angle;
                                }
                            }
                            else if (channelToCreate.Name == AngleChannelRight)
                            {
                                if (right != null)
                                {
                                    side = LaneSide.Right;
                                    value = right.Angle;
                                }
                            }
                            else if (channelToCreate.Name == LateralSpeedChannelLeft)
                            {
                                if (left != null)
                                {
                                    side = LaneSide.Left;
                                    value = left.LateralSpeed;
                                }
                            }
                            else if (channelToCreate.Name == LateralSpeedChannelRight)
                            {
                                if (right != null)
                                {
                                    side = LaneSide.Right;
                                    value = right.LateralSpeed;
                                }
                            }
                            else if (channelToCreate.Name == TimeToCrossChannelLeft)
                            {
                                if (left != null)
                                {
                                    side = LaneSide.Left;
                                    value = left.TimeToCross;
                                }
                            }
                            else if (channelToCreate.Name == TimeToCrossChannelRight)
                            {
                                if (right != null)
                                {
                                    side = LaneSide.Right;
                                    value = right.TimeToCross;
                                }
                            }

                            MelmevoChannel channel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == channelToCreate.EffectiveName);
                            if (channel == null)
                            {
                                channel = new MelmevoChannel(channelToCreate.EffectiveName, value.HasValue ? value.Value : 0, channelToCreate.Units);
                                sample.CanChannels.Channels.Add(channel);
                            }
                            else if (this.OverWriteExistingChannelsOnlyWhenDistanceIsLess)
                            {                                
                                if (value.HasValue)
                                {
                                    if (side == LaneSide.Left)
                                    {
                                        // When side is Left, left was not null, because value only
                                        // gets set after the null check. So this dereference
                                        // depends on value.HasValue having been tested first.
                                        double distance = left.Distance;

                                        //// Make Left side negative.
                                        if (left.Side == LaneSide.Left)
                                        {
                                            distance = -distance;
                                        }

                                        MelmevoChannel distanceToNearestLane = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == DistanceChannelLeft);
                                        // A result of magnitude 1000 never overwrites a stored
                                        // value in this mode.
                                        if (distanceToNearestLane != null && Math.Abs(distance) != 1000)
                                        {
                                            if (distanceToNearestLane.Value == 0)
                                            {
                                                MelmevoChannel angleToNearestLane = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == AngleChannelLeft);

                                                if (angleToNearestLane == null || angleToNearestLane.Value == 0)
                                                {
                                                    channel.Value = value.Value;
                                                }
                                            }
                                            else if (distanceToNearestLane.Value > 0 && distance < 0) // Priority Rule On Left lane departure
                                            {
                                                channel.Value = value.Value;
                                            }
                                            else if (Math.Sign(distanceToNearestLane.Value) == Math.Sign(distance) && Math.Abs(distance) <= Math.Abs(distanceToNearestLane.Value))
                                            {
                                                channel.Value = value.Value;
                                            }
                                        }
                                    }
                                    else if (side == LaneSide.Right)
                                    {
                                        double distance = right.Distance;

                                        //// Make Left side negative.
                                        if (right.Side == LaneSide.Left)
                                        {
                                            distance = -distance;
                                        }

                                        MelmevoChannel distanceToNearestLane = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == DistanceChannelRight);
                                        if (distanceToNearestLane != null && Math.Abs(distance) != 1000)
                                        {
                                            if (distanceToNearestLane.Value == 0)
                                            {
                                                MelmevoChannel angleToNearestLane = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == AngleChannelRight);
                                                if (angleToNearestLane == null || angleToNearestLane.Value == 0)
                                                {
                                                    channel.Value = value.Value;
                                                }
                                            }
                                            else if (distanceToNearestLane.Value < 0 && distance > 0) // Priority Rule On Right lane departure
                                            {
                                                channel.Value = value.Value;
                                            }
                                            else if (Math.Sign(distanceToNearestLane.Value) == Math.Sign(distance) && Math.Abs(distance) <= Math.Abs(distanceToNearestLane.Value))
                                            {
                                                channel.Value = value.Value;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                channel.Value = value.HasValue ? value.Value : 0;
                            }
                        }
                    }
                }
                    
                // The Distance channel added for the calculation is taken back out here, so the
                // output keeps the channel set the file came in with.
                if (distanceChannelMissing)
                {
                    sample.CanChannels.Channels.Remove(sample.CanChannels.Channels.First(c => c.Name == DistanceChannelName));
                }

                yield return sample;
            }
        }

        /// <summary>
        /// Validates the specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Error message as string.</returns>
        public override string Validate(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                // Validation runs only for the whole object, when propertyName is empty. It
                // returns a fixed non-empty marker so the error blocks processing without being
                // shown as text.
                if (!string.IsNullOrEmpty(this.DuplicateChannelName) || (this.lane1 != null && !string.IsNullOrEmpty(this.lane1[string.Empty])) || (this.lane2 != null && !string.IsNullOrEmpty(this.lane2[string.Empty])))
                {
                    return "NonDisplayedError";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Used to test this class.
        /// </summary>
        /// <param name="filename">A string value that represent the full file name.</param>
        public void TestLoadLaneFile(string filename)
        {
            LoadLaneFile("Left", filename);
        }

        /// <summary>
        /// This method is called after the object has been completely deserialized, and is
        /// presented with the streaming context in which it was deserialized.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);

            // Invalid lanes are dropped before the event hook-up, so RefreshMapPoints never meets
            // them.
            if (this.lane1 != null && this.lane1.IsInvalid)
            {
                this.lane1 = null;
            }

            if (this.lane2 != null && this.lane2.IsInvalid)
            {
                this.lane2 = null;
            }

            if (this.lane1 != null)
            {
                this.lane1.DrawingChanged += this.RefreshMapPoints;
            }

            if (this.lane2 != null)
            {
                this.lane2.DrawingChanged += this.RefreshMapPoints;
            }

            this.OnPropertyChanged("Lane1");
            this.OnPropertyChanged("Lane2");
            this.RefreshMapPoints();
        }

        /// <summary>
        /// Updates the outgoing data.
        /// </summary>
        /// <param name="incomingData">The incoming data.</param>
        /// <param name="changedBySelf">Whether or not the incoming data has changed by the plugin itself or by an external source such as a new plugin.</param>
        /// <returns>The outgoing data.</returns>
        protected override Melmevo.FileRoutines.MelmevoDataFile.File.Details UpdateOutgoingData(Melmevo.FileRoutines.MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            // These are cached on every update, including updates the plugin caused itself.
            this.vehicleFirstLatitude = incomingData.FirstLatitude;
            this.vehicleFirstLongitude = incomingData.FirstLongitude;
            this.vehicleFirstHeight = incomingData.FirstHeight;
            this.vehicleFirstHeading = incomingData.FirstHeading;

            //// Update the incoming channel lists.

            if (!changedBySelf)
            {
                // This block dereferences incomingData before the null check further down, so a
                // null incomingData fails here when changedBySelf is false.
                Array incomingStandards = Enum.GetValues(typeof(VBoxChannel));
                MultipleFileInfo mfi = incomingData.CustomObject as MultipleFileInfo;
                // For multi-file input, the offered channel lists are the union across all subject
                // files. Otherwise they are this file's own channels.
                VBoxChannel VBoxchannelNonAccessibleDueToSelectionChanged = mfi != null ? mfi.StandardChannelsUnion : incomingData.AvailableChannels;
                ReadOnlyCollection<Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel> canChannelsNonAccessibleDueToSelectionChanged = mfi != null ? mfi.AdditionalChannelsUnion : new ReadOnlyCollection<Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel>(incomingData.AvailableCanChannels);

                var incomingStandardsList = incomingStandards.Cast<VBoxChannel>().Where(channel => (VBoxchannelNonAccessibleDueToSelectionChanged & channel) != VBoxChannel.None).Select(channel => Core.GlobalisedEnumConverter.ConvertToString(channel)).ToList();
                var incomingCanChannels = canChannelsNonAccessibleDueToSelectionChanged.Select(canChannel => canChannel.Name).ToList();

                this.incomingStandardChannels = new ReadOnlyCollection<string>(incomingStandardsList);
                this.incomingAdditionalChannels = new ReadOnlyCollection<string>(incomingCanChannels);

                this.OnPropertyChanged("IncomingStandardChannels");
                this.OnPropertyChanged("IncomingAdditionalChannels");
            }

            if (incomingData != null)
            {
                if (incomingData.CustomObject is MultipleFileInfo)
                {
                    this.AtleastOneSubjectHasTrueHeading = ((MultipleFileInfo)incomingData.CustomObject).AdditionalChannelsUnion.Any(c => c.Name == "RobotHead" || c.Name == "True_Head" || c.Name == "True_Head2" || c.Name == "Head_imu2");
                    // Only the channels common to every file are checked here, so the flag is true
                    // when at least one file lacks every true-heading channel name.
                    this.AtleastOneSubjectHasNoTrueHeading = ((MultipleFileInfo)incomingData.CustomObject).AdditionalChannelsIntersection.All(c => c.Name != "RobotHead" && c.Name != "True_Head" && c.Name != "True_Head2" && c.Name != "Head_imu2");
                }
                else
                {
                    this.AtleastOneSubjectHasTrueHeading = incomingData.HasNonStandardHeadingChannel();
                    this.AtleastOneSubjectHasNoTrueHeading = !this.AtleastOneSubjectHasTrueHeading;
                }
            }
            else
            {
                this.AtleastOneSubjectHasTrueHeading = false;
                this.AtleastOneSubjectHasNoTrueHeading = false;
            }

            // The callback is cleared while the selections are rebuilt so that the changes below
            // do not re-enter OutgoingDataChanged. The finally block restores it even on an
            // exception.
            this.SelectionsChanged = null;
            try
            {
                // Earlier selections are reused, so persisted Selected states and names survive.
                // An empty set is treated the same as none.
                ChannelSelections selections = this.laneDepartureChannels == null ||
                                               this.laneDepartureChannels.Count == 0
                                                   ? new ChannelSelections()
                                                   : this.laneDepartureChannels;

                if (this.stopLine == null)
                {
                    this.AddLaneDepartureChannel(selections, DistanceChannelLeft, "m");
                    this.AddLaneDepartureChannel(selections, AngleChannelLeft, "Degree");
                    this.AddLaneDepartureChannel(selections, LateralSpeedChannelLeft, "km/h");
                    this.AddLaneDepartureChannel(selections, TimeToCrossChannelLeft, "s");
                    this.AddLaneDepartureChannel(selections, DistanceChannelRight, "m");
                    this.AddLaneDepartureChannel(selections, AngleChannelRight, "Degree");
                    this.AddLaneDepartureChannel(selections, LateralSpeedChannelRight, "km/h");
                    this.AddLaneDepartureChannel(selections, TimeToCrossChannelRight, "s");
                }
                else if (this.stopLine != null && this.stopLine.Ready)
                {
                    this.AddLaneDepartureChannel(selections, DistanceChannelStop, "m");
                    this.AddLaneDepartureChannel(selections, AngleChannelStop, "Degree");
                    this.AddLaneDepartureChannel(selections, LateralSpeedChannelStop, "km/h");
                    this.AddLaneDepartureChannel(selections, TimeToCrossChannelStop, "s");
                }

                this.laneDepartureChannels = new ChannelSelections(selections);
                this.OnPropertyChanged("LaneDepartureChannels");
                foreach (ChannelSelection channelSelection in this.laneDepartureChannels)
                {
                    // Only selections re-registered through AddLaneDepartureChannel in this pass
                    // are announced downstream. Persisted ones not re-added stay hidden.
                    if (!channelSelection.IsComingFromPersistence)
                    {
                        if (channelSelection.Selected)
                        {
                            // A channel that needs an alternate name is announced only once that
                            // name has been given.
                            if (!channelSelection.MustAcceptAlternateName || !string.IsNullOrEmpty(channelSelection.AlternateName))
                            {
                                incomingData.AvailableCanChannels.Add(new Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel(channelSelection.DisplayName, channelSelection.Units));
                            }
                        }
                    }
                }

                this.RefreshMapPoints();
                return incomingData;
            }
            finally
            {
                this.SelectionsChanged = this.ChannelSelectionChanged;
            }
        }

        /// <summary>
        /// Checks the lane file channels.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A string.</returns>
        private static string CheckLaneFileChannels(Melmevo.FileRoutines.MelmevoDataFile.File.Data data)
        {
            // This returns an empty string when all four channels exist. Otherwise it lists the
            // missing ones separated by ", ".
            StringBuilder errorChannels = new StringBuilder();

            if (data.LatitudeMinutes == null || data.LatitudeMinutes.Count == 0)
            {
                errorChannels.Append(DataSource.Resources.VBoxChannel_Latitude);
            }

            if (data.LongitudeMinutes == null || data.LongitudeMinutes.Count == 0)
            {
                if (errorChannels.Length != 0)
                {
                    errorChannels.Append(", ");
                }

                errorChannels.Append(DataSource.Resources.VBoxChannel_Longitude);
            }

            if (data.HeightMetres == null || data.HeightMetres.Count == 0)
            {
                if (errorChannels.Length != 0)
                {
                    errorChannels.Append(", ");
                }

                errorChannels.Append(DataSource.Resources.VBoxChannel_Height);
            }

            if (data.SpeedKilometresPerHour == null || data.SpeedKilometresPerHour.Count == 0)
            {
                if (errorChannels.Length != 0)
                {
                    errorChannels.Append(", ");
                }

                errorChannels.Append(DataSource.Resources.VBoxChannel_Speed);
            }

            return errorChannels.ToString();
        }

        /// <summary>
        /// Adds the calculated distance channel.
        /// </summary>
        /// <param name="data"> The incoming data.</param>
        /// <param name="incomingData"> The incoming details object.</param>
        /// <param name="additionalFilesUsed">The additional files used property to be filled in by any plugin that uses additional file information.</param>
        /// <returns>Enumerator of Samples with updated channels.</returns>
        private IEnumerable<Sample> AddCalculatedDistanceChannel(IEnumerable<Sample> data, Melmevo.FileRoutines.MelmevoDataFile.File.Details incomingData, AdditionalFileInformations additionalFilesUsed)
        {
            // This relies on another plugin that provides IStandardCalculatedChannels. The result
            // is used without a null check.
            IStandardCalculatedChannels windowSmoothPlugin = this.GetAnotherPlugin<IStandardCalculatedChannels>(incomingData);
                       
            var distanceChannelSelection = windowSmoothPlugin.CalculatedChannels.FirstOrDefault(c => c.Name == DistanceChannelName);
            if (distanceChannelSelection != null)
            {
                // Selecting Distance in the shared plugin changes its state for any other caller
                // too.
                distanceChannelSelection.Selected = true;
            }
            return (windowSmoothPlugin as VBoxFileProcessorPluginBase).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Adds the lane departure channel.
        /// </summary>
        /// <param name="target">The selections data.</param>
        /// <param name="name">The channel name.</param>
        /// <param name="unit">The unit.</param>
        private void AddLaneDepartureChannel(ChannelSelections target, string name, string unit)
        {
            ChannelSelection channelFromData = target.Where(c => c.Name == name).FirstOrDefault();
            if (channelFromData == null)
            {
                // New channels default to selected. Ones that already exist keep the user's choice
                // and are only marked as current.
                channelFromData = new ChannelSelection(name, unit);
                channelFromData.Selected = true;
                target.Add(channelFromData);
            }
            else
            {
                channelFromData.IsComingFromPersistence = false;
            }
        }

        /// <summary>
        /// Applies the windows smooth filter.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="channelToFilter">The channel to smooth.</param>
        /// <param name="incomingData">Details object of incoming file.</param>
        /// <param name="smoothingLevel">The smoothing level.</param>
        /// <param name="additionalFilesUsed">The additional files used property to be filled in by any plugin that uses a additional file information..</param>
        /// <returns>The data.</returns>
        private IEnumerable<Sample> ApplyWindowsSmoothFilter(IEnumerable<Sample> data, ChannelSelection channelToFilter, Melmevo.FileRoutines.MelmevoDataFile.File.Details incomingData, int smoothingLevel, AdditionalFileInformations additionalFilesUsed)
        {
            var windowSmoothPlugin = this.GetAnotherPlugin<IWindowSmoothPlugin>(incomingData);
            windowSmoothPlugin.SmoothLevel = smoothingLevel;
            windowSmoothPlugin.SmoothChannel = channelToFilter;
            // Overwrite makes the smoothed heading replace the original channel rather than add a
            // new one, so GetNonStandardHeadingValue reads the smoothed values.
            windowSmoothPlugin.Overwrite = true;
            return (windowSmoothPlugin as VBoxFileProcessorPluginBase).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Can clear the lane file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>A boolean.</returns>
        private bool CanClearLaneFile(object parameter)
        {
            // Any parameter other than "Left" refers to lane 2.
            if (parameter.ToString() == "Left")
            {
                return this.lane1 != null && !string.IsNullOrEmpty(this.lane1.DisplayName);
            }
            else
            {
                return this.lane2 != null && !string.IsNullOrEmpty(this.lane2.DisplayName);
            }
        }

        /// <summary>
        /// Determines whether a lane file can be loaded.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>A boolean.</returns>
        private bool CanLoadLaneFile(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Channel selection changed.
        /// </summary>
        private void ChannelSelectionChanged()
        {
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Clears the lane file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ClearLaneFile(object parameter)
        {
            if (parameter.ToString() == "Left")
            {
                this.lane1 = null;
                this.OnPropertyChanged("Lane1");
            }
            else
            {
                this.lane2 = null;
                this.OnPropertyChanged("Lane2");
            }

            this.RefreshMapPoints();
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Gets the nearest lane.
        /// </summary>
        /// <param name="lane1">The lane 1.</param>
        /// <param name="lane2">The lane 2>.</param>
        /// <param name="side">The side of the vehicle.</param>
        /// <returns>The ILane Result.</returns>
        private ILaneDepartureResult GetNearestLane(ILaneDepartureResult lane1, ILaneDepartureResult lane2, LaneSide side)
        {
            // A result without a Side counts as absent. When only one lane has a usable result,
            // that result is returned whichever side it is on.
            if ((lane1 == null || !lane1.Side.HasValue) && (lane2 == null || !lane2.Side.HasValue))
            {
                return null;
            }
            else if (lane1 == null || !lane1.Side.HasValue) return lane2;
            else if (lane2 == null || !lane2.Side.HasValue) return lane1;

            if (lane1.Side.Value == side && lane2.Side.Value == side)
            {
                // On equal distances lane2 is returned.
                if (lane1.Distance < lane2.Distance)
                {
                    return lane1;
                }
                else
                {
                    return lane2;
                }
            }
            else
            {
                // When the sides differ, a result on the requested side is preferred as long as it
                // is below 1000. Otherwise the smaller distance wins, even from the other side.
                if (lane1.Side.Value == side && lane1.Distance < 1000)
                {
                    return lane1;
                }
                else if (lane2.Side.Value == side && lane2.Distance < 1000)
                {
                    return lane2;
                }

                if (lane1.Distance < lane2.Distance)
                {
                    return lane1;
                }
                else
                {
                    return lane2;
                }
            }
        }

        /// <summary>
        /// Loads a file to be used as the lane.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void LoadLaneFile(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            StringBuilder fileFilter = new StringBuilder();
            fileFilter.Append(LaneDepartureResources.AllFilesFilter);
            fileFilter.Append('|');
            fileFilter.Append(FileRoutines.Resources.VboFilter);
            fileFilter.Append('|');
            fileFilter.Append(FileRoutines.Resources.DbnFilter);
            fileFilter.Append('|');
            fileFilter.Append(FileRoutines.Resources.VbcFilter);
            openFileDialog.Filter = fileFilter.ToString();
            if (parameter.ToString() == "Left" && this.Lane1 != null && !string.IsNullOrEmpty(this.Lane1.DisplayName))
            {
                openFileDialog.FileName = this.Lane1.FileFullName;
            }
            else if (this.Lane2 != null && !string.IsNullOrEmpty(this.Lane2.FileFullName))
            {
                openFileDialog.FileName = this.Lane2.FileFullName;
            }

            // ShowDialog returns a nullable bool. Reading .Value assumes it is set, which is the
            // case once the modal dialog has closed.
            if (openFileDialog.ShowDialog().Value)
            {
                this.LoadLaneFile(parameter.ToString(), openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Loads a file to be used as the lane.
        /// </summary>
        /// <param name="parameter"> The parameter.</param>
        /// <param name="fileName"> The file name.</param>
        private void LoadLaneFile(string parameter, string fileName)
        {
            if (parameter == "Left")
            {
                if (this.lane1 == null)
                {
                    // The first load creates the Lane and subscribes once. Later loads only change
                    // the file name, so the handler is never added twice.
                    this.lane1 = new Lane(fileName, LaneType.Lane);
                    this.lane1.Colour = Colors.DeepSkyBlue;
                    this.RefreshMapPoints();
                    this.lane1.DrawingChanged += this.RefreshMapPoints;
                }
                else
                {
                    this.lane1.FileFullName = fileName;
                }

                this.OnPropertyChanged("Lane1");
            }
            else
            {
                if (this.lane2 == null)
                {
                    this.lane2 = new Lane(fileName, LaneType.Lane);
                    this.lane2.Colour = Colors.Green;
                    this.RefreshMapPoints();
                    this.lane2.DrawingChanged += this.RefreshMapPoints;
                }
                else
                {
                    this.lane2.FileFullName = fileName;
                }

                this.OnPropertyChanged("Lane2");
            }

            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Refreshes the map points.
        /// </summary>
        private void RefreshMapPoints()
        {
            List<DrawingBoardPolyline> newLanes = new List<DrawingBoardPolyline>();

            Geodetic center = null;
            if (this.Lane1 != null && this.Lane1.Ready)
            {
                // center is assigned but never read in this method. Lane 1 takes NewReference
                // while lane 2 takes Reference.
                center = (Geodetic)this.lane1.Definition.NewReference.Value;
                newLanes.Add(new DrawingBoardPolyline(this.Lane1.DisplayName, this.Lane1.LaneBrush, this.Lane1.Thickness, this.Lane1.Dashed, this.Lane1.Points.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(null, c))).ToList(),this.Lane1.Reference.Value,false,false, false, null, null, false, null, null, true));
            }

            if (this.Lane2 != null && this.Lane2.Ready)
            {
                if (center == null)
                {
                    center = this.lane2.Definition.Reference;
                }

                newLanes.Add(new DrawingBoardPolyline(this.Lane2.DisplayName, this.Lane2.LaneBrush, this.Lane2.Thickness, this.Lane2.Dashed, this.Lane2.Points.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(null, c))).ToList(), this.Lane2.Reference.Value, false, false, false, null, null, false, null, null, true));
            }

            // A new list is assigned rather than the old one being changed, so bindings see a new
            // reference when Lanes is raised.
            this.lanes = newLanes;
            this.OnPropertyChanged("Lanes");

            if (this.RefreshDrawingBoardCommand != null)
            {
                this.RefreshDrawingBoardCommand.Execute(null);
            }
        }
    }
}
