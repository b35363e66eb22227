/*
 * Runs intersection measurements on logged subject-vehicle data by chaining child plugins: one
 * separation plugin per target vehicle, then one per static point, then one lane-departure plugin
 * per lane. Each child receives the previous child's output samples. The user's offsets,
 * measurement points, calculation modes and smoothing values are kept in serialised fields and
 * copied onto every child in DoWork. UpdateOutgoingData rebuilds the list of output channels the
 * children produce, keeps persisted selections, and appends the selected ones to the outgoing file
 * details. Collection and item change handlers redraw the lane, target-vehicle and static-point
 * map and signal that outgoing data changed; Initialise must run after construction and after
 * deserialisation so those handlers are attached.
 */
using System.Runtime.Serialization;

namespace Melmevo.VBoxFileProcessor.IntersectionPlugin
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using Microsoft.Win32;
	using Melmevo.VBoxFileProcessor.PluginInterfaces;
	using Melmevo.Core;
	using Melmevo.FileRoutines;
	using Melmevo.FileRoutines.MelmevoDataFile;
	using Melmevo.Geodetics;
	using Melmevo.Libraries.Adas;
	using Melmevo.DataSource;
	using Melmevo.Utilities;
	using Melmevo.WPF.Controls;
	using Resources = Melmevo.VBoxFileProcessor.IntersectionPlugin.Properties.Resources;
	using File = Melmevo.FileRoutines.MelmevoDataFile.File;
	using StaticPoint = Melmevo.Libraries.Adas.StaticPoint;

	/// <summary>
	/// Registers the view model as a plugin. Only the fields marked DataMember below are written
	/// out and restored with the plugin's settings; every other field is rebuilt at run time.
	/// </summary>
	[VBoxFileProcessorPluginAttribute(ProductIdentifier = "AAQ", ProductName = "Intersection", RequiresRegistration = false)]
	[DataContract]
	public class IntersectionPluginViewModel : VBoxFileProcessorPluginBase
	{
		#region Constant Variables

		/// <summary>
		/// Output names for lane and stop-line results. They carry no lane index, so every lane
		/// plugin created in DoWork targets the same four Lt names, the same four Rt names and the
		/// same four St names.
		/// </summary>
		private const string AngleChannelLeft = "Angle_Lt";
		private const string AngleChannelRight = "Angle_Rt";
		private const string AngleChannelStop = "Angle_St";
		private const string DistanceChannelLeft = "Range_Lt";
		private const string DistanceChannelRight = "Range_Rt";
		private const string DistanceChannelStop = "Range_St";
		/// <summary>
		/// Format templates filled as (source notation, target notation, target index). A template
		/// without {0} drops the source notation: with "sv", "tg" and 1, RangeChannel gives
		/// "Range-tg1", LateralRangeChannel gives "LatRsv-tg1" and LateralDifferenceChannel gives
		/// "LatRreftg1".
		/// </summary>
		private const string LateralDifferenceChannel = "LatRref{1}{2}";
		private const string LateralRangeChannel = "LatR{0}-{1}{2}";
		private const string LateralSpeedChannel = "LatS{0}-{1}{2}";
		private const string LateralSpeedChannelLeft = "LatSpd_Lt";
		private const string LateralSpeedChannelRight = "LatSpd_Rt";
		private const string LateralSpeedChannelStop = "LatSpd_St";
		private const string LongitudinalRangeChannel = "LngR{0}-{1}{2}";
		private const string LongitudinalSpeedChannel = "LngS{0}-{1}{2}";
		private const string RangeChannel = "Range-{1}{2}";
		private const string RelativeSpeedChannel = "RelSpd-{1}{2}";
		private const string TargetHeadingChannel = "Angle-{1}{2}";
		private const string TargetLateralRangeChannel = "LatRtg-{1}{2}";
		private const string TargetLongitudinalAccelerationChannel = "Accel-{1}{2}";
		private const string TargetLongitudinalRangeChannel = "LngRtg-{1}{2}";
		private const string TargetSpeedChannel = "Spd-{1}{2}";
		private const string TimeToCrossChannel = "T2C{0}-{1}{2}";
		private const string TimeToCrossChannelLeft = "TTC_Lt";
		private const string TimeToCrossChannelRight = "TTC_Rt";
		private const string TimeToCrossChannelStop = "TTC_St";
		/// <summary>
		/// These notations are handed to the child plugins in DoWork and are also used in
		/// UpdateOutgoingData to build the listed channel names. Both places read these constants,
		/// which keeps the listed names in step with what the children are configured with.
		/// </summary>
		private const string StaticPointSeperationTargetNotation = "sp";
		private const string VehicleSeperationSourceNotation = "sv";
		private const string VehicleSeperationTargetNotation = "tg";
		#endregion Constant Variables

		#region Member Variables

		/// <summary>
		/// Command backing fields, created lazily by their properties on first access.
		/// </summary>
		private MelmevoCommand addStaticPointsCommand;
		private MelmevoCommand addVehiclesCommand;

		/// <summary>
		/// Lane separation mode copied to every lane plugin. lanes_CollectionChanged resets it to
		/// FirstPoint when the last lane is removed.
		/// </summary>
		[DataMember]
		private LaneSeperationCalculationMode calculationMode;

		/// <summary>
		/// Index into staticPoints that is waiting for a position picked on the map; -1 means no
		/// capture is pending. MarkStaticPoint sets it and the CapturedPoint setter uses it once
		/// and resets it.
		/// </summary>
		private int capturePointIndex = -1;
		private bool capturePoint;
		private DrawingBoardPoint capturedPoint;
		private MelmevoCommand clearLaneCommand;
		private MelmevoCommand clearStaticPointCommand;
		private MelmevoCommand clearVehicleCommand;

		/// <summary>
		/// Subject-vehicle offsets, 0.01 by default. DoWork copies them unchanged to every vehicle,
		/// static-point and lane plugin.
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
		/// A non-empty value makes Validate report an error for the whole plugin.
		/// </summary>
		private string duplicateChannelName = string.Empty;
		private ReadOnlyCollection<string> incomingAdditionalChannels;
		/// <summary>
		/// Details from the last UpdateOutgoingData call. CalculateTimeRange needs them later, when
		/// called from the MinimumSpeedThreshold setter or vehicles_CollectionChanged, and does
		/// nothing while they are null.
		/// </summary>
		private File.Details incomingDataDetails;
		private ReadOnlyCollection<string> incomingStandardChannels;

		/// <summary>
		/// Persisted channel selections. UpdateOutgoingData reuses them so that earlier on/off
		/// choices and alternate names carry over; it adds new entries and drops stale ones.
		/// </summary>
		[DataMember]
		private ChannelSelections intersectionChannels;

		[DataMember]
		private double leftMeasurementPointX;

		[DataMember]
		private double leftMeasurementPointY;

		[DataMember]
		private ObservableCollection<Lane> lanes =
			new ObservableCollection<Lane>();

		/// <summary>
		/// Lists that ReDraw replaces as a whole on each call; they are never edited in place
		/// except for the Clear in lanes_CollectionChanged.
		/// </summary>
		private List<DrawingBoardPolyline> laneAndTargetVehicleDrawings;
		private MelmevoCommand loadLanesCommand;
		private MelmevoCommand loadStaticPointCommand;
		private MelmevoCommand loadVehiclesCommand;
		private MelmevoCommand markStaticPointCommand;

		/// <summary>
		/// Speed threshold, 5 by default. It is pushed to each vehicle and to each child plugin.
		/// </summary>
		[DataMember]
		private double minimumSpeedThreshold = 5;

		private MelmevoCommand refreshDrawingBoardCommand;

		[DataMember]
		private double rightMeasurementPointX;

		[DataMember]
		private double rightMeasurementPointY;

		/// <summary>
		/// Callback for channel selection changes. UpdateOutgoingData nulls it while rebuilding the
		/// selections and restores ChannelSelectionChanged in its finally block.
		/// </summary>
		private Action selectionsChanged;

		[DataMember]
		private double separationMeasurementPointX;

		[DataMember]
		private double separationMeasurementPointY;

		[DataMember]
		private double smoothingDistance = 2;

		[DataMember]
		private VehicleMeasurementPoint staticPointMeasurementPoint;

		[DataMember]
		private ObservableCollection<StaticPoint> staticPoints =
			new ObservableCollection<StaticPoint>();

		private List<DrawingBoardPoint> staticPointsDrawings;

		[DataMember]
		private StopLineSeparationCalculationMode stopLineCalculationMode;

		private string timeRange;
		/// <summary>
		/// First position, height and heading recorded from the incoming details in
		/// UpdateOutgoingData.
		/// </summary>
		private DistanceMetres? vehicleFirstHeight;
		private Heading? vehicleFirstHeading;
		private LatitudeMinutes? vehicleFirstLatitude;
		private LongitudeMinutes? vehicleFirstLongitude;

		[DataMember]
		private VehicleMeasurementPoint vehicleMeasurementPoint;

		[DataMember]
		private ObservableCollection<Vehicle> vehicles =
			new ObservableCollection<Vehicle>();

		/// <summary>
		/// Backing fields for the true-heading flags. UpdateOutgoingData sets both flags from the
		/// names of the incoming channels.
		/// </summary>
		private bool atleastOneSubjectHasTrueHeading;
		private bool atleastOneSubjectHasNoTrueHeading;

		[DataMember]
		private int trueHeadingSmoothingLevel = 5;

		#endregion Member Variables

		#region Member Functions

		/// <summary>
		/// Field initialisers create the three empty collections before Initialise attaches the
		/// collection and item handlers to them.
		/// </summary>
		public IntersectionPluginViewModel()
		{
			this.Initialise();
		}

		#region Properties

		/// <summary>
		/// Each command is built on first get and cached, so later reads return the same instance.
		/// </summary>
		public MelmevoCommand AddStaticPointsCommand
		{
			get
			{
				return this.addStaticPointsCommand ?? (this.addStaticPointsCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.AddStaticPoints, this.CanAddStaticPoints));
			}
		}

		public MelmevoCommand AddVehiclesCommand
		{
			get
			{
				return this.addVehiclesCommand ?? (this.addVehiclesCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.AddVehicles, this.CanAddVehicles));
			}
		}

		/// <summary>
		/// The setter also raises CalculationModeToolTip, because that tooltip is derived from this
		/// mode.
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
					this.OnPropertyChanged("CalculationModeToolTip");
				}
			}
		}

		public bool AtleastOneSubjectHasTrueHeading
		{
			get
			{
				return this.atleastOneSubjectHasTrueHeading;
			}
			set
			{
				if (value != this.atleastOneSubjectHasTrueHeading)
				{
					this.atleastOneSubjectHasTrueHeading = value;
					this.OnPropertyChanged("AtleastOneSubjectHasTrueHeading");
				}
			}
		}

		public bool AtleastOneSubjectHasNoTrueHeading
		{
			get
			{
				return this.atleastOneSubjectHasNoTrueHeading;
			}
			set
			{
				if (value != this.atleastOneSubjectHasNoTrueHeading)
				{
					this.atleastOneSubjectHasNoTrueHeading = value;
					this.OnPropertyChanged("AtleastOneSubjectHasNoTrueHeading");
				}
			}
		}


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
		/// Lists every lane separation mode except
		/// PointOfSubjectVehicleAndShortestDistanceToTheLane, keyed by value, with its localised
		/// text for display.
		/// </summary>
		public Dictionary<LaneSeperationCalculationMode, string> CalculationModeDataSource
		{
			get
			{
				return Enum.GetValues(typeof(LaneSeperationCalculationMode)).Cast<LaneSeperationCalculationMode>().Where(
						c => c != LaneSeperationCalculationMode.PointOfSubjectVehicleAndShortestDistanceToTheLane).ToDictionary(c => c, c => c.LocalisedString());
			}
		}

		/// <summary>
		/// Only PointNearSubjectVehicleAndShortestDistanceToTheLane selects the polygon text; every
		/// other mode shows the left/right measurement text.
		/// </summary>
		public string CalculationModeToolTip
		{
			get
			{
				if (this.calculationMode == LaneSeperationCalculationMode.PointNearSubjectVehicleAndShortestDistanceToTheLane)
				{
					return Resources.SujectVehicleMeasurementFromPolygon;
				}
				else
				{
					return Resources.SujectVehicleMeasurementFromLeftRight;
				}
			}
		}

		public bool CapturePoint
		{
			get
			{
				return this.capturePoint;
			}

			set
			{
				if (this.capturePoint != value)
				{
					this.capturePoint = value;
					this.OnPropertyChanged("CapturePoint");
				}
			}
		}

		/// <summary>
		/// The map sets this after MarkStaticPoint has armed capturePointIndex. The picked location
		/// is then written into that static point.
		/// </summary>
		public DrawingBoardPoint CapturedPoint
		{
			get
			{
				return this.capturedPoint;
			}

			set
			{
				this.capturedPoint = value;

				// The write happens only when a point was supplied and the pending index still
				// falls within staticPoints; the point may have been removed since it was marked.
				if (this.capturedPoint != null && this.capturePointIndex != -1 && this.capturePointIndex < this.staticPoints.Count)
				{
					// The location holds radians, while StaticPoint holds degrees: 0.5 rad × 180 /
					// π ≈ 28.648°. Altitude is copied as is. The index is then reset so that a
					// later pick changes nothing.
					this.staticPoints[this.capturePointIndex].Longitude = this.capturedPoint.LatLongLocation.Value.Longitude * 180 / Math.PI;
					this.staticPoints[this.capturePointIndex].Latitude = this.capturedPoint.LatLongLocation.Value.Latitude * 180 / Math.PI;
					this.staticPoints[this.capturePointIndex].Height = this.capturedPoint.LatLongLocation.Value.Altitude;

					this.capturePointIndex = -1;
				}
			}
		}

		public override Category Category
		{
			get
			{
				return Category.MotorSport;
			}
		}

		public MelmevoCommand ClearLaneCommand
		{
			get
			{
				return this.clearLaneCommand ?? (this.clearLaneCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.ClearLane, this.CanClearLane));
			}
		}

		public MelmevoCommand ClearStaticPointCommand
		{
			get
			{
				return this.clearStaticPointCommand ?? (this.clearStaticPointCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.ClearStaticPoint, this.CanClearStaticPoint));
			}
		}

		public MelmevoCommand ClearVehicleCommand
		{
			get
			{
				return this.clearVehicleCommand ?? (this.clearVehicleCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.ClearVehicle, this.CanClearVehicle));
			}
		}

		public override string Description
		{
			get
			{
				return Resources.Description;
			}
		}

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
		/// Unlike the other setters, this one raises PropertyChanged even when the value is
		/// unchanged.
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

		public ReadOnlyCollection<string> IncomingAdditionalChannels
		{
			get
			{
				return this.incomingAdditionalChannels;
			}
		}

		public ReadOnlyCollection<string> IncomingStandardChannels
		{
			get
			{
				return this.incomingStandardChannels;
			}
		}

		public ChannelSelections IntersectionChannels
		{
			get
			{
				return this.intersectionChannels;
			}
		}

		public List<DrawingBoardPolyline> LaneAndTargetVehicleDrawings
		{
			get
			{
				return this.laneAndTargetVehicleDrawings;
			}
		}

		/// <summary>
		/// Counts only LaneLine entries; stop lines are reported separately by StopLineExists.
		/// </summary>
		public bool LaneExists
		{
			get
			{
				if (this.lanes != null)
				{
					return this.lanes.Any(c => c.Type == LaneType.LaneLine);
				}
				return false;
			}
		}

		public Dictionary<Enum, string> LaneTypes
		{
			get
			{
				return Enum.GetValues(typeof(LaneType)).Cast<Enum>().ToDictionary(c => c, c => c.LocalisedString());
			}
		}

		public ObservableCollection<Lane> Lanes
		{
			get
			{
				return this.lanes;
			}
		}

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

		public MelmevoCommand LoadLanesCommand
		{
			get
			{
				return this.loadLanesCommand ?? (this.loadLanesCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.LoadLanes, this.CanLoadLanes));
			}
		}

		public MelmevoCommand LoadStaticPointCommand
		{
			get
			{
				return this.loadStaticPointCommand ?? (this.loadStaticPointCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.LoadStaticPoint, this.CanLoadStaticPoint));
			}
		}

		public MelmevoCommand LoadVehiclesCommand
		{
			get
			{
				return this.loadVehiclesCommand ?? (this.loadVehiclesCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.LoadVehicles, this.CanLoadVehicles));
			}
		}

		public MelmevoCommand MarkStaticPointCommand
		{
			get
			{
				return this.markStaticPointCommand ?? (this.markStaticPointCommand =
					   new Melmevo.Core.Win.MelmevoCommand(this.MarkStaticPoint, this.CanMarkStaticPoint));
			}
		}

		/// <summary>
		/// A change is pushed to every existing vehicle and the vehicles' time ranges are
		/// recalculated. The recalculation has an effect only once incoming details have been
		/// received.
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

					if (this.vehicles != null)
					{
						foreach (Vehicle vehicle in this.vehicles)
						{
							vehicle.MinimumSpeedThreshold = this.minimumSpeedThreshold;
						}

						this.CalculateTimeRange();
					}
				}
			}
		}


		/// <summary>
		/// Gets a value indicating whether the data that the plugin is processing requires them to all have the same LogRate.
		/// </summary>
		public override bool MultipleInputFilesNeedToHaveSameLogRate => true;

		/// <summary>
		/// Supplied from outside. ReDraw executes it after publishing new drawings, and skips it
		/// while it is null.
		/// </summary>
		public MelmevoCommand RefreshDrawingBoardCommand
		{
			get
			{
				return this.refreshDrawingBoardCommand;
			}

			set
			{
				this.refreshDrawingBoardCommand = value;
			}
		}

		/// <summary>
		/// Flag set combined with bitwise OR. The subject data must provide all six channels.
		/// </summary>
		public override VBoxChannel RequiredStandardChannel
		{
			get
			{
				return
					VBoxChannel.Satellites
					 | VBoxChannel.Time
					 | VBoxChannel.Latitude
					 | VBoxChannel.Longitude
					 | VBoxChannel.Speed
					 | VBoxChannel.Height;
			}
		}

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

		public double SeparationMeasurementPointX
		{
			get
			{
				return this.separationMeasurementPointX;
			}

			set
			{
				if (this.separationMeasurementPointX != value)
				{
					this.separationMeasurementPointX = value;
					this.OnPropertyChanged("SeparationMeasurementPointX");
				}
			}
		}

		public double SeparationMeasurementPointY
		{
			get
			{
				return this.separationMeasurementPointY;
			}

			set
			{
				if (this.separationMeasurementPointY != value)
				{
					this.separationMeasurementPointY = value;
					this.OnPropertyChanged("SeparationMeasurementPointY");
				}
			}
		}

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

		public VehicleMeasurementPoint StaticPointMeasurementPoint
		{
			get
			{
				return this.staticPointMeasurementPoint;
			}

			set
			{
				if (this.staticPointMeasurementPoint != value)
				{
					this.staticPointMeasurementPoint = value;
					this.OnPropertyChanged("StaticPointMeasurementPoint");
					this.OnPropertyChanged("StaticPointMeasurementPointToolTip");
				}
			}
		}

		/// <summary>
		/// Only PointOfSubjectVehicle selects the polygon text; every other measurement point shows
		/// the separation-point text.
		/// </summary>
		public string StaticPointMeasurementPointToolTip
		{
			get
			{
				if (this.staticPointMeasurementPoint == VehicleMeasurementPoint.PointOfSubjectVehicle)
				{
					return Resources.SujectVehicleMeasurementFromPolygon;
				}
				else
				{
					return Resources.SujectVehicleMeasurementFromSepPoint;
				}
			}
		}

		public ObservableCollection<StaticPoint> StaticPoints
		{
			get
			{
				return this.staticPoints;
			}
		}

		public List<DrawingBoardPoint> StaticPointsDrawings
		{
			get
			{
				return this.staticPointsDrawings;
			}
		}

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

		public Dictionary<StopLineSeparationCalculationMode, string> StopLineCalculationModeDataSource
		{
			get
			{
				return Enum.GetValues(typeof(StopLineSeparationCalculationMode)).Cast<StopLineSeparationCalculationMode>().ToDictionary(c => c, c => c.LocalisedString());
			}
		}

		public bool StopLineExists
		{
			get
			{
				if (this.lanes != null)
				{
					return this.lanes.Any(c => c.Type == LaneType.StopLine);
				}

				return false;
			}
		}

		public string TimeRange
		{
			get
			{
				return this.timeRange;
			}
			set
			{
				if (this.timeRange != value)
				{
					this.timeRange = value;
					this.OnPropertyChanged("TimeRange");
				}
			}
		}

		public override string Title
		{
			get
			{
				return Resources.Title;
			}
		}

		public VehicleMeasurementPoint VehicleMeasurementPoint
		{
			get
			{
				return this.vehicleMeasurementPoint;
			}

			set
			{
				if (this.vehicleMeasurementPoint != value)
				{
					this.vehicleMeasurementPoint = value;
					this.OnPropertyChanged("VehicleMeasurementPoint");
					this.OnPropertyChanged("VehicleMeasurementPointToolTip");
				}
			}
		}

		public Dictionary<VehicleMeasurementPoint, string> VehicleMeasurementPointDataSource
		{
			get
			{
				return Enum.GetValues(typeof(VehicleMeasurementPoint)).Cast<VehicleMeasurementPoint>().ToDictionary(c => c, c => c.LocalisedString());
			}
		}

		public string VehicleMeasurementPointToolTip
		{
			get
			{
				if (this.vehicleMeasurementPoint == VehicleMeasurementPoint.PointOfSubjectVehicle)
				{
					return Resources.SujectVehicleMeasurementFromPolygon;
				}
				else
				{
					return Resources.SujectVehicleMeasurementFromSepPoint;
				}
			}
		}

		/// <summary>
		/// True when either collection holds at least one item.
		/// </summary>
		public bool VehicleOrStaticPointExists
		{
			get
			{
				return (this.vehicles != null && this.vehicles.Count != 0) ||
					   (this.staticPoints != null && this.staticPoints.Count != 0);
			}
		}

		public ObservableCollection<Vehicle> Vehicles
		{
			get
			{
				return this.vehicles;
			}
		}

		protected override bool PluginRequiresMainSoftwareRegistration
		{
			get
			{
				return true;
			}
		}

		#endregion Properties

		/// <summary>
		/// Chains the child plugins over the samples and returns the output of the last child. The
		/// chain runs through vehicles first, then static points, then lanes. Every child gets the
		/// same offsets, smoothing, speed threshold, heading smoothing and channel selections, with
		/// this object as Parent. CheckIncomingData is called on each child before its DoWork.
		/// </summary>
		public override IEnumerable<Sample> DoWork(File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
		{
			// Stays null until the first child has run. That tells each loop whether to feed the
			// original data or the previous child's output.
			IEnumerable<Sample> samples = null;

			if (this.vehicles != null)
			{
				// Numbering starts at 1 and advances for every vehicle, ready or not, as the index
				// does in UpdateOutgoingData. Vehicle n therefore writes the channels listed with
				// suffix n.
				int targetNameIndex = 1;

				foreach (Vehicle vehicle in this.vehicles)
				{
					// A fresh child plugin is requested for each target, so settings are never
					// shared between targets.
					IVehicleSeparation plugin = this.GetAnotherPlugin<IVehicleSeparation>();
					plugin.TargetVehicle = vehicle;
					plugin.VehicleSourceNotation = VehicleSeperationSourceNotation;
					plugin.VehicleTargetNotation = VehicleSeperationTargetNotation;
					plugin.DistanceToBack = this.DistanceToBack;
					plugin.DistanceToFront = this.DistanceToFront;
					plugin.DistanceToLeft = this.DistanceToLeft;
					plugin.DistanceToRight = this.DistanceToRight;
					plugin.SeparationMeasurementPointX = this.SeparationMeasurementPointX;
					plugin.SeparationMeasurementPointY = this.SeparationMeasurementPointY;
					plugin.VehicleMeasurementPoint = this.VehicleMeasurementPoint;
					plugin.TargetNameInOutputChannels = targetNameIndex.ToString(CultureInfo.InvariantCulture);
					plugin.ChannelsAllowed = this.intersectionChannels;
					plugin.SmoothingDistance = this.smoothingDistance;
					plugin.MinimumSpeedThreshold = this.minimumSpeedThreshold;
					plugin.TrueHeadingSmoothingLevel = this.trueHeadingSmoothingLevel;

					plugin.Parent = this;

					((VBoxFileProcessorPluginBase)plugin).CheckIncomingData(details, false);

					// The first child reads the original data and each later child reads the
					// previous child's output.
					if (samples == null)
					{
						samples = ((VBoxFileProcessorPluginBase)plugin).DoWork(details, data, additionalFilesUsed);
					}
					else
					{
						samples = ((VBoxFileProcessorPluginBase)plugin).DoWork(details, samples, additionalFilesUsed);
					}

					targetNameIndex++;
				}
			}

			if (this.staticPoints != null)
			{
				// Static points number from 1 again. The "sp" target notation keeps their names
				// apart from vehicles: vehicle 1 gives "Range-tg1" and static point 1 gives
				// "Range-sp1".
				int targetNameIndex = 1;

				foreach (StaticPoint staticPoint in this.staticPoints)
				{
					IVehicleSeparation plugin = this.GetAnotherPlugin<IVehicleSeparation>();
					plugin.TargetStaticPoint = staticPoint;
					plugin.VehicleSourceNotation = VehicleSeperationSourceNotation;
					plugin.VehicleTargetNotation = StaticPointSeperationTargetNotation;
					plugin.DistanceToBack = this.DistanceToBack;
					plugin.DistanceToFront = this.DistanceToFront;
					plugin.DistanceToLeft = this.DistanceToLeft;
					plugin.DistanceToRight = this.DistanceToRight;
					plugin.SeparationMeasurementPointX = this.SeparationMeasurementPointX;
					plugin.SeparationMeasurementPointY = this.SeparationMeasurementPointY;
					// Static points use their own measurement point setting rather than
					// VehicleMeasurementPoint.
					plugin.VehicleMeasurementPoint = this.StaticPointMeasurementPoint;
					plugin.TargetNameInOutputChannels = targetNameIndex.ToString(CultureInfo.InvariantCulture);
					plugin.ChannelsAllowed = this.intersectionChannels;
					plugin.SmoothingDistance = this.smoothingDistance;
					plugin.MinimumSpeedThreshold = this.minimumSpeedThreshold;
					plugin.TrueHeadingSmoothingLevel = this.trueHeadingSmoothingLevel;

					plugin.Parent = this;


					((VBoxFileProcessorPluginBase)plugin).CheckIncomingData(details, false);

					if (samples == null)
					{
						samples = ((VBoxFileProcessorPluginBase)plugin).DoWork(details, data, additionalFilesUsed);
					}
					else
					{
						samples = ((VBoxFileProcessorPluginBase)plugin).DoWork(details, samples, additionalFilesUsed);
					}

					targetNameIndex++;
				}
			}

			if (this.lanes != null)
			{
				foreach (Lane lane in this.lanes)
				{
					// One lane-departure plugin per lane. A lane of a type other than LaneLine or
					// StopLine gets neither Lane nor StopLine set, but still runs with the shared
					// settings.
					ILaneDeparture plugin = this.GetAnotherPlugin<ILaneDeparture>();

					if (lane.Type == LaneType.LaneLine)
					{
						plugin.Lane = lane;
					}
					else if (lane.Type == LaneType.StopLine)
					{
						plugin.StopLine = lane;
					}

					plugin.DistanceToBack = this.DistanceToBack;
					plugin.DistanceToFront = this.DistanceToFront;
					plugin.DistanceToLeft = this.DistanceToLeft;
					plugin.DistanceToRight = this.DistanceToRight;
					plugin.LeftMeasurementPointX = this.leftMeasurementPointX;
					plugin.LeftMeasurementPointY = this.LeftMeasurementPointY;
					plugin.RightMeasurementPointX = this.RightMeasurementPointX;
					plugin.RightMeasurementPointY = this.RightMeasurementPointY;
					plugin.CalculationMode = this.CalculationMode;
					plugin.StopLineCalculationMode = this.StopLineCalculationMode;

					plugin.ChannelsAllowed = this.intersectionChannels;
					// Set on every lane plugin, because all lanes write into the same unindexed
					// Lt, Rt and St channel names.
					plugin.OverWriteExistingChannelsOnlyWhenDistanceIsLess = true;
					plugin.SmoothingDistance = this.smoothingDistance;
					plugin.MinimumSpeedThreshold = this.minimumSpeedThreshold;
					plugin.TrueHeadingSmoothingLevel = this.trueHeadingSmoothingLevel;

					plugin.Parent = this;

					((VBoxFileProcessorPluginBase)plugin).CheckIncomingData(details, false);

					if (samples == null)
					{
						samples = ((VBoxFileProcessorPluginBase)plugin).DoWork(details, data, additionalFilesUsed);
					}
					else
					{
						samples = ((VBoxFileProcessorPluginBase)plugin).DoWork(details, samples, additionalFilesUsed);
					}
				}
			}

			// With no vehicles, static points or lanes, no child ran and the input data is
			// returned unchanged.
			if (samples == null)
			{
				samples = data;
			}

			return samples;
		}

		/// <summary>
		/// Only a whole-object check (null or empty property name) can fail. It reports a generic
		/// error when a duplicate channel name is recorded or when any lane's or vehicle's own
		/// error indexer returns text. Per-property checks return an empty string.
		/// </summary>
		public override string Validate(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				if (!string.IsNullOrEmpty(this.DuplicateChannelName) ||
					(this.lanes != null && this.lanes.Any(c => !string.IsNullOrEmpty(c[string.Empty]))) ||
					(this.vehicles != null && this.vehicles.Any(c => !string.IsNullOrEmpty(c[string.Empty]))))
				{
					return "NonDisplayedError";
				}
			}

			return string.Empty;
		}

		#region Serialisation inits

		/// <summary>
		/// Initialise runs again here because deserialisation does not run the constructor, so the
		/// restored collections would otherwise have no handlers attached.
		/// </summary>
		protected override void OnDeserialized(StreamingContext context)
		{
			this.Initialise();
		}

		#endregion Serialisation inits

		/// <summary>
		/// Refreshes the time range, the incoming channel lists and the true-heading flags. It then
		/// rebuilds the output channel selections for the current lanes, vehicles and static points
		/// and adds the selected channels to the incoming details. Finally it recalculates time
		/// ranges and redraws. The same details object is returned.
		/// </summary>
		protected override File.Details UpdateOutgoingData(File.Details incomingData, bool changedBySelf)
		{
			// Detaches the selection callback so that editing the selections below does not
			// trigger OutgoingDataChanged in the middle of the rebuild.
			this.SelectionsChanged = null;
			this.incomingDataDetails = incomingData;

			// A time range is shown only for single-file input that has both start and end times,
			// formatted as "start - end". Multi-file input leaves it empty.
			if (incomingData != null && incomingData.StartUtcTime != null && incomingData.EndUtcTime != null && !(incomingData.CustomObject is MultipleFileInfo))
			{
				this.TimeRange = incomingData.StartUtcTime.Value.ToString(TimeUnit.HoursMinutesLocaleSecondsLocaleMilliseconds) + " - " + incomingData.EndUtcTime.Value.ToString(TimeUnit.HoursMinutesLocaleSecondsLocaleMilliseconds);
			}
			else
			{
				this.TimeRange = string.Empty;
			}

			// When the change came from this plugin, the incoming channel lists are left as they
			// were.
			if (!changedBySelf)
			{
				Array channelArray = Enum.GetValues(typeof(VBoxChannel));
				MultipleFileInfo multipleOutput = incomingData.CustomObject as MultipleFileInfo;

				//// Standard Channels
				VBoxChannel availableStandardChannels = multipleOutput == null ? incomingData.AvailableChannels : multipleOutput.StandardChannelsUnion;

				// Expands the flag value into one string per enum member whose bit is set. For
				// example, a value with only Time and Speed set yields two entries.
				var availableStandardChannelsAsStrings = channelArray.Cast<VBoxChannel>().Where(channel => (availableStandardChannels & channel) != 0).Select(channel => channel.ConvertToString()).ToList();

				//// Additional Channels
				ReadOnlyCollection<File.CanChannel> availableAdditionalChannels = multipleOutput == null ? new ReadOnlyCollection<File.CanChannel>(incomingData.AvailableCanChannels) : multipleOutput.AdditionalChannelsUnion;
				// Multi-file input uses the union of additional channels across files; single-file
				// input uses the file's own CAN channels.
				var availableAdditionalChannelsAsStrings = availableAdditionalChannels.Select(canChannel => canChannel.Name).ToList();

				this.incomingStandardChannels = new ReadOnlyCollection<string>(availableStandardChannelsAsStrings);
				this.incomingAdditionalChannels = new ReadOnlyCollection<string>(availableAdditionalChannelsAsStrings);
				this.OnPropertyChanged("IncomingStandardChannels");
				this.OnPropertyChanged("IncomingAdditionalChannels");
			}


			if (incomingData != null)
			{
				if (incomingData.CustomObject is MultipleFileInfo)
				{
					// Union test: true when any input file has at least one of the four heading
					// channel names.
					AtleastOneSubjectHasTrueHeading = (incomingData.CustomObject as MultipleFileInfo).AdditionalChannelsUnion.Any(c => c.Name == "True_Head" || c.Name == "True_Head2" ||
										c.Name == "RobotHead" || c.Name == "Head_imu2");

					// Intersection test: true when none of the four names is common to all files.
					// If file A has only True_Head and file B has only True_Head2, neither name is
					// in the intersection, so this is true.
					AtleastOneSubjectHasNoTrueHeading = (incomingData.CustomObject as MultipleFileInfo).AdditionalChannelsIntersection.All(c => c.Name != "True_Head" &&
										c.Name != "True_Head2" && c.Name != "RobotHead" && c.Name != "Head_imu2");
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
				AtleastOneSubjectHasTrueHeading = false;
				AtleastOneSubjectHasNoTrueHeading = false;
			}


			try
			{
				// Reuses the existing selections when there are any, so persisted choices survive;
				// otherwise it starts an empty set.
				ChannelSelections results = (this.IntersectionChannels == null || this.IntersectionChannels.Count == 0) ? new ChannelSelections() : this.IntersectionChannels;
				// Collects every channel name valid for the current setup. Any selection not in
				// this list is removed further down.
				List<String> channelsCurrentlyValidForIntersection = new List<string>();

				// Each name is recorded as valid and then added or refreshed in the selections
				// with its unit.
				if (this.LaneExists)
				{
					channelsCurrentlyValidForIntersection.Add(DistanceChannelLeft);
					this.AddIntersectionChannel(results, DistanceChannelLeft, "m");
					channelsCurrentlyValidForIntersection.Add(AngleChannelLeft);
					this.AddIntersectionChannel(results, AngleChannelLeft, "Degree");
					channelsCurrentlyValidForIntersection.Add(LateralSpeedChannelLeft);
					this.AddIntersectionChannel(results, LateralSpeedChannelLeft, "km/h");
					channelsCurrentlyValidForIntersection.Add(TimeToCrossChannelLeft);
					this.AddIntersectionChannel(results, TimeToCrossChannelLeft, "s");
					channelsCurrentlyValidForIntersection.Add(DistanceChannelRight);
					this.AddIntersectionChannel(results, DistanceChannelRight, "m");
					channelsCurrentlyValidForIntersection.Add(AngleChannelRight);
					this.AddIntersectionChannel(results, AngleChannelRight, "Degree");
					channelsCurrentlyValidForIntersection.Add(LateralSpeedChannelRight);
					this.AddIntersectionChannel(results, LateralSpeedChannelRight, "km/h");
					channelsCurrentlyValidForIntersection.Add(TimeToCrossChannelRight);
					this.AddIntersectionChannel(results, TimeToCrossChannelRight, "s");
				}

				if (this.StopLineExists)
				{
					channelsCurrentlyValidForIntersection.Add(DistanceChannelStop);
					this.AddIntersectionChannel(results, DistanceChannelStop, "m");
					channelsCurrentlyValidForIntersection.Add(AngleChannelStop);
					this.AddIntersectionChannel(results, AngleChannelStop, "Degree");
					channelsCurrentlyValidForIntersection.Add(LateralSpeedChannelStop);
					this.AddIntersectionChannel(results, LateralSpeedChannelStop, "km/h");
					channelsCurrentlyValidForIntersection.Add(TimeToCrossChannelStop);
					this.AddIntersectionChannel(results, TimeToCrossChannelStop, "s");
				}

				// The index advances before the Ready check, so a vehicle that is not ready still
				// uses up its number. If vehicle 1 is not ready and vehicle 2 is, only "Range-tg2"
				// and its siblings are listed, matching the numbering in DoWork.
				int vehicleIndex = 0;

				foreach (Vehicle vehicle in this.vehicles)
				{
					vehicleIndex++;

					if (vehicle.Ready)
					{
						string rangeChannelName = string.Format(RangeChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(rangeChannelName);
						this.AddIntersectionChannel(results, rangeChannelName, "m");

						string longitudinalRangeChannelName = string.Format(LongitudinalRangeChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(longitudinalRangeChannelName);
						this.AddIntersectionChannel(results, longitudinalRangeChannelName, "m");

						string lateralRangeChannelName = string.Format(LateralRangeChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(lateralRangeChannelName);
						this.AddIntersectionChannel(results, lateralRangeChannelName, "m");

						string lateralDifferenceRangeChannelName = string.Format(LateralDifferenceChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(lateralDifferenceRangeChannelName);
						this.AddIntersectionChannel(results, lateralDifferenceRangeChannelName, "m");

						string timeToCrossChannelName = string.Format(TimeToCrossChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(timeToCrossChannelName);
						this.AddIntersectionChannel(results, timeToCrossChannelName, "s");

						string relativeSpeedChannel = string.Format(RelativeSpeedChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(relativeSpeedChannel);
						this.AddIntersectionChannel(results, relativeSpeedChannel, "km/h");

						string longitudinalTargetSpeedChannel = string.Format(TargetLongitudinalRangeChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(longitudinalTargetSpeedChannel);
						this.AddIntersectionChannel(results, longitudinalTargetSpeedChannel, "m");

						string lateralTargetRangeChannel = string.Format(TargetLateralRangeChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(lateralTargetRangeChannel);
						this.AddIntersectionChannel(results, lateralTargetRangeChannel, "m");
						// The target heading channel is listed only when the target vehicle's file
						// has the Heading channel.
						if ((vehicle.VehicleDetails.AvailableChannels & VBoxChannel.Heading) != 0)
						{
							string targetHeadingChannel = string.Format(TargetHeadingChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
							channelsCurrentlyValidForIntersection.Add(targetHeadingChannel);
							this.AddIntersectionChannel(results, targetHeadingChannel, "degree");
						}

						string targetSpeedChannel = string.Format(TargetSpeedChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(targetSpeedChannel);
						this.AddIntersectionChannel(results, targetSpeedChannel, "km/h");

						string targetLongitudinalAccelerationChannel = string.Format(TargetLongitudinalAccelerationChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(targetLongitudinalAccelerationChannel);
						this.AddIntersectionChannel(results, targetLongitudinalAccelerationChannel, "g");

						string longitudinalSpeedChannel = string.Format(LongitudinalSpeedChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(longitudinalSpeedChannel);
						this.AddIntersectionChannel(results, longitudinalSpeedChannel, "km/h");

						string lateralSpeedChannel = string.Format(LateralSpeedChannel, VehicleSeperationSourceNotation, VehicleSeperationTargetNotation, vehicleIndex);
						channelsCurrentlyValidForIntersection.Add(lateralSpeedChannel);
						this.AddIntersectionChannel(results, lateralSpeedChannel, "km/h");
					}
				}

				vehicleIndex = 0;

				// Static points get seven channels: range, the two range components, time to cross
				// and the three speeds. They get no target speed, acceleration, heading or
				// target-frame ranges.
				foreach (StaticPoint vehicle in this.staticPoints)
				{
					vehicleIndex++;
					string rangeChannelName =
						string.Format(RangeChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(rangeChannelName);
					this.AddIntersectionChannel(results, rangeChannelName, "m");

					string longitudinalRangeChannelName =
						string.Format(LongitudinalRangeChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(longitudinalRangeChannelName);
					this.AddIntersectionChannel(results, longitudinalRangeChannelName, "m");

					string lateralRangeChannelName =
						string.Format(LateralRangeChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(lateralRangeChannelName);
					this.AddIntersectionChannel(results, lateralRangeChannelName, "m");

					string timeToCrossChannelName =
						string.Format(TimeToCrossChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(timeToCrossChannelName);
					this.AddIntersectionChannel(results, timeToCrossChannelName, "s");

					string relativeSpeedChannel =
						string.Format(RelativeSpeedChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(relativeSpeedChannel);
					this.AddIntersectionChannel(results, relativeSpeedChannel, "km/h");

					string longitudinalSpeedChannel =
						string.Format(LongitudinalSpeedChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(longitudinalSpeedChannel);
					this.AddIntersectionChannel(results, longitudinalSpeedChannel, "km/h");

					string lateralSpeedChannel =
						string.Format(LateralSpeedChannel, VehicleSeperationSourceNotation, StaticPointSeperationTargetNotation, vehicleIndex);
					channelsCurrentlyValidForIntersection.Add(lateralSpeedChannel);
					this.AddIntersectionChannel(results, lateralSpeedChannel, "km/h");
				}

				// Removes, one at a time, every selection whose name is not in the valid list,
				// such as channels of a vehicle that was removed or is no longer ready. Each pass
				// searches again from the start until no stale entry remains.
				var channelToRemove = results.FirstOrDefault(c => !channelsCurrentlyValidForIntersection.Contains(c.Name));
				while (channelToRemove != null)
				{
					results.Remove(channelToRemove);
					channelToRemove = results.FirstOrDefault(c => !channelsCurrentlyValidForIntersection.Contains(c.Name));
				}

				// Stores a new ChannelSelections built from results before raising the change.
				this.intersectionChannels = new ChannelSelections(results);
				this.OnPropertyChanged("IntersectionChannels");

				// A channel is published only when it is new or was re-confirmed this time (not
				// flagged as from persistence), is selected, and has an alternate name wherever
				// one is required. DisplayName and Units are appended to the incoming CAN
				// channels.
				foreach (ChannelSelection channel in this.IntersectionChannels)
				{
					if (!channel.IsComingFromPersistence && channel.Selected && (!channel.MustAcceptAlternateName || !string.IsNullOrEmpty(channel.AlternateName)))
					{
						incomingData.AvailableCanChannels.Add(new File.CanChannel(channel.DisplayName, channel.Units));
					}
				}

				// Runs after the selections are stored so that ready vehicles get time ranges for
				// the latest incoming details.
				this.CalculateTimeRange();

				vehicleFirstLatitude = incomingData.FirstLatitude;
				vehicleFirstLongitude = incomingData.FirstLongitude;
				vehicleFirstHeight = incomingData.FirstHeight;
				vehicleFirstHeading = incomingData.FirstHeading;

				this.ReDraw();
			}
			finally
			{
				// Restores the callback even if the rebuild throws, so later user selection
				// changes still reach OutgoingDataChanged.
				this.SelectionsChanged = this.ChannelSelectionChanged;
			}

			return incomingData;
		}

		/// <summary>
		/// Adds a new, selected entry for an unknown name. An existing entry is marked as current
		/// instead, keeping its selection state.
		/// </summary>
		private void AddIntersectionChannel(ChannelSelections target, string name, string unit)
		{
			ChannelSelection foundItem = target.Where(c => c.Name == name).FirstOrDefault();
			if (foundItem == null)
			{
				foundItem = new ChannelSelection(name, unit) { Selected = true };
				target.Add(foundItem);
			}
			else
			{
				foundItem.IsComingFromPersistence = false;
			}
		}

		/// <summary>
		/// Picks the lowest number whose formatted name is unused: with names for 1 and 2 already
		/// taken, the new point gets number 3. The point's DrawingChanged is wired to ReDraw before
		/// it is added to the collection.
		/// </summary>
		private void AddStaticPoints(object parameter)
		{
			int staticPointNameNumber = 1;
			string staticPointName = string.Format(Resources.NewStaticPointName, staticPointNameNumber);
			while (this.staticPoints.Any(c => c.Name == staticPointName))
			{
				staticPointNameNumber++;
				staticPointName = string.Format(Resources.NewStaticPointName, staticPointNameNumber);
			}

			StaticPoint newStaticPoint = new StaticPoint(staticPointName);
			newStaticPoint.DrawingChanged += this.ReDraw;
			this.staticPoints.Add(newStaticPoint);
		}

		/// <summary>
		/// The new vehicle starts with the current speed threshold, and its drawing changes trigger
		/// ReDraw.
		/// </summary>
		private void AddVehicles(object parameter)
		{
			Vehicle newVehicle = new Vehicle(this.minimumSpeedThreshold);
			newVehicle.DrawingChanged += this.ReDraw;
			this.vehicles.Add(newVehicle);
		}

		/// <summary>
		/// Builds one start and one end time per input file: a single entry for single-file input,
		/// or one per file in order for multi-file input. The times and the log rate go to each
		/// ready vehicle; vehicles that are not ready are skipped.
		/// </summary>
		private void CalculateTimeRange()
		{
			if (this.incomingDataDetails != null)
			{
				var multipleFileInfo = this.incomingDataDetails.CustomObject as MultipleFileInfo;
				var targetStartTimes = multipleFileInfo == null ? new ReadOnlyCollection<TimeSeconds?>(new List<TimeSeconds?> { this.incomingDataDetails.StartUtcTime }) : new ReadOnlyCollection<TimeSeconds?>(multipleFileInfo.FileInfos.Select(f => f.StartTime).ToList());

				var targetEndTimes = multipleFileInfo == null ? new ReadOnlyCollection<TimeSeconds?>(new List<TimeSeconds?> { this.incomingDataDetails.EndUtcTime }) : new ReadOnlyCollection<TimeSeconds?>(multipleFileInfo.FileInfos.Select(f => f.EndTime).ToList());
				foreach (var v in this.Vehicles)
				{
					if (v.Ready)
					{
						v.SetTimeRange(targetStartTimes, targetEndTimes, this.incomingDataDetails.LogRateHz);
					}
				}
			}
		}

		/// <summary>
		/// Each of these can-execute checks returns true, so the matching commands are never
		/// disabled.
		/// </summary>
		private bool CanAddStaticPoints(object parameter)
		{
			return true;
		}

		private bool CanAddVehicles(object parameter)
		{
			return true;
		}

		private bool CanClearLane(object parameter)
		{
			return true;
		}

		private bool CanClearStaticPoint(object parameter)
		{
			return true;
		}

		private bool CanClearVehicle(object parameter)
		{
			return true;
		}

		private bool CanLoadLanes(object parameter)
		{
			return true;
		}

		private bool CanLoadStaticPoint(object parameter)
		{
			return true;
		}

		private bool CanLoadVehicles(object parameter)
		{
			return true;
		}

		private bool CanMarkStaticPoint(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Any change to the channel selections marks the plugin's outgoing data as changed.
		/// </summary>
		private void ChannelSelectionChanged()
		{
			this.OutgoingDataChanged();
		}

		/// <summary>
		/// The parameter is the lane's full file name. First throws if no lane matches.
		/// </summary>
		private void ClearLane(object parameter)
		{
			this.lanes.Remove(this.lanes.First(c => c.FileFullName == (string)parameter));
		}

		/// <summary>
		/// The parameter is the StaticPoint instance itself; Remove does nothing if it is not in
		/// the collection.
		/// </summary>
		private void ClearStaticPoint(object parameter)
		{
			this.staticPoints.Remove((StaticPoint)parameter);
		}

		/// <summary>
		/// The parameter is the vehicle Id; First throws if no vehicle matches.
		/// </summary>
		private void ClearVehicle(object parameter)
		{
			this.vehicles.Remove(this.vehicles.First(c => c.Id == (string)parameter));
		}

		/// <summary>
		/// Attaches the collection handlers and each existing item's DrawingChanged handler. Only
		/// lanes also get PropertyChanged, which lets a lane type change update stop-line state.
		/// </summary>
		private void Initialise()
		{
			this.lanes.CollectionChanged += this.lanes_CollectionChanged;
			foreach (Lane lane in this.lanes)
			{
				lane.DrawingChanged += this.ReDraw;
				lane.PropertyChanged += this.lane_PropertyChanged;
			}

			this.vehicles.CollectionChanged += this.vehicles_CollectionChanged;
			foreach (Vehicle vehicle in this.vehicles)
			{
				vehicle.DrawingChanged += this.ReDraw;
			}

			this.staticPoints.CollectionChanged += this.staticPoints_CollectionChanged;
			foreach (StaticPoint vehicle in this.staticPoints)
			{
				vehicle.DrawingChanged += this.ReDraw;
			}
		}

		/// <summary>
		/// Every loaded lane starts as LaneLine; changing its Type later is handled by
		/// lane_PropertyChanged.
		/// </summary>
		private void LoadLaneFile(string fileName)
		{
			Lane newLane = new Lane(fileName, LaneType.LaneLine);
			newLane.DrawingChanged += this.ReDraw;
			newLane.PropertyChanged += this.lane_PropertyChanged;
			this.lanes.Add(newLane);
		}
		/// <summary>
		/// Builds a pipe-joined filter with the all-files entry first and allows several files,
		/// each of which becomes a separate lane.
		/// </summary>
		private void LoadLanes(object parameter)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			StringBuilder filter = new StringBuilder();

			filter.Append(Resources.AllFilesFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.VboFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.DbnFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.VbcFilter);
			openFileDialog.Filter = filter.ToString();

			openFileDialog.Multiselect = true;

			// ShowDialog returns a nullable bool; Value is false when the dialog is cancelled.
			if (openFileDialog.ShowDialog().Value)
			{
				foreach (string fileName in openFileDialog.FileNames)
				{
					this.LoadLaneFile(fileName);
				}
			}
		}

		/// <summary>
		/// Loads lanes from given paths without a dialog, through the same path as LoadLanes.
		/// </summary>
		public void TestLoadLanes(string[] laneFilenames)
		{
			foreach (string laneFilename in laneFilenames)
			{
				this.LoadLaneFile(laneFilename);
			}
		}

		/// <summary>
		/// The parameter is the StaticPoint to fill. Only the first sample of the chosen file is
		/// used: its latitude, longitude and height. All three channels must be present for the
		/// point to be changed.
		/// </summary>
		private void LoadStaticPoint(object parameter)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			StringBuilder filter = new StringBuilder();

			filter.Append(Resources.AllFilesFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.VboFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.DbnFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.VbcFilter);
			openFileDialog.Filter = filter.ToString();

			if (openFileDialog.ShowDialog().Value)
			{
				bool loaded = false;
				// A temporary Vehicle is used only to read the file; it is never added to the
				// collection.
				Vehicle vehicle = new Vehicle(this.minimumSpeedThreshold);
				vehicle.LoadFileSynchronously(openFileDialog.FileName);

				if (vehicle.VehicleData != null)
				{
					Sample firstSample = vehicle.VehicleData.FirstOrDefault();
					if (firstSample != null)
					{
						MelmevoChannel latitudeChannel = firstSample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
						MelmevoChannel longitudeChannel = firstSample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
						MelmevoChannel heightChannel = firstSample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);

						// Converts the channel values from minutes to the degrees that StaticPoint
						// holds: 3090 / 60 = 51.5. ReDraw multiplies by 60 to get minutes back.
						if (latitudeChannel != null && longitudeChannel != null && heightChannel != null)
						{
							((StaticPoint)parameter).Latitude = latitudeChannel.Value / 60;
							((StaticPoint)parameter).Longitude = longitudeChannel.Value / 60;
							((StaticPoint)parameter).Height = heightChannel.Value;
							loaded = true;
						}
					}
				}

				// A file without data, samples or any of the three channels changes nothing; a
				// sliding message names the file.
				if (!loaded)
				{
					VBoxFileProcessorPluginBase.UpdateSlidingMessage(string.Format(Resources.StaticPointNotLoadedMessage, System.IO.Path.GetFileName(openFileDialog.FileName)), Resources.Title);
				}
			}
		}

		/// <summary>
		/// The parameter is an existing Vehicle. Each selected file is loaded into it
		/// synchronously, in the order the dialog returns them.
		/// </summary>
		private void LoadVehicles(object parameter)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			StringBuilder filter = new StringBuilder();

			filter.Append(FileRoutines.Resources.VboFilter);
			filter.Append('|');
			filter.Append(FileRoutines.Resources.DbnFilter);
			openFileDialog.Filter = filter.ToString();

			openFileDialog.Multiselect = true;

			if (openFileDialog.ShowDialog().Value)
			{
				Vehicle vehicle = parameter as Vehicle;
				if (vehicle != null)
				{
					foreach (string fileName in openFileDialog.FileNames)
					{
						// Loading does not change the collection, so the handler is called
						// directly to recalculate time ranges, redraw and mark outgoing data
						// changed.
						vehicle.LoadFileSynchronously(fileName);
					}

					// Simulate Change
					this.vehicles_CollectionChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Adds one vehicle per path without a dialog. Unlike AddVehicles, no DrawingChanged
		/// handler is attached here; the collection handler is then run once more after all adds.
		/// </summary>
		public void TestLoadVehicles(string[] targetVehicleFilenames)
		{
			foreach (string targetVehicleFilename in targetVehicleFilenames)
			{
				Vehicle newVehicle = new Vehicle(this.minimumSpeedThreshold);
				newVehicle.LoadFileSynchronously(targetVehicleFilename);
				this.vehicles.Add(newVehicle);
			}

			// Simulate Change
			this.vehicles_CollectionChanged(null, null);
		}

		public void TestOutputParametersToDebug()
		{
		}

		/// <summary>
		/// Arms a map capture for the given static point. The CapturedPoint setter completes it. If
		/// the point is not in the collection, IndexOf returns -1 and the capture is ignored.
		/// </summary>
		private void MarkStaticPoint(object parameter)
		{
			this.capturePointIndex = this.staticPoints.IndexOf((StaticPoint)parameter);
			this.CapturePoint = true;
		}

		/// <summary>
		/// Rebuilds the map layers. Lanes with a definition are drawn first, then ready target
		/// vehicles' lane definitions, then static points. Vehicles and static points are drawn
		/// only when at least one lane has a definition; otherwise both lists end up empty.
		/// </summary>
		private void ReDraw()
		{
			List<DrawingBoardPolyline> newDrawingBoardLanes = new List<DrawingBoardPolyline>();
			List<DrawingBoardPoint> newDrawingBoardStaticPoints = new List<DrawingBoardPoint>();

			if (this.lanes != null)
			{
				if (this.lanes.Any(c => c.Definition != null))
				{
					// The first defined lane's reference is the origin used to place static
					// points.
					Melmevo.Geodetics.Geodetic reference = this.lanes.First(c => c.Definition != null).Reference.Value;

					newDrawingBoardLanes.AddRange(
						this.lanes.Where(lane => lane.Definition != null).Select(
							lane =>
							new DrawingBoardPolyline(
								lane.DisplayName,
								lane.LaneBrush,
								lane.Thickness,
								lane.Dashed,
								lane.Points.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(localTangentPlane: c), default(InterpolatableTime))).ToList(),
								lane.Reference.Value,
								false,
								false,
								false,
								isSmoothDisplay: true)).ToList());

					if (this.vehicles != null && this.vehicles.Count != 0)
					{
						List<DrawingBoardPolyline> vehicleLanes = new List<DrawingBoardPolyline>();

						foreach (Vehicle vehicle in this.vehicles)
						{
							// Only vehicles flagged for drawing and having definitions contribute,
							// with one polyline per lane definition.
							if (vehicle.Draw && vehicle.Definitions != null)
							{
								foreach (LaneDefinition lane in vehicle.Definitions)
								{
									vehicleLanes.Add(
										new DrawingBoardPolyline(
											vehicle.DisplayName,
											vehicle.VehicleBrush,
											vehicle.Thickness,
											vehicle.Dashed,
											lane.NewData.Select(
												c =>
												new DrawingBoardPolylinePoint(new LatLongAndXY(localTangentPlane: c), default(InterpolatableTime))).ToList(),
											lane.Reference.ToNewGeodetic().Value,
											true,
											false,
											false));
								}
							}
						}

						newDrawingBoardLanes.AddRange(vehicleLanes);
					}
					// Static point degrees go back to minutes (51.5 × 60 = 3090) before GetPoint
					// places them relative to the reference; points for which GetPoint returns
					// null are dropped.
					if (this.staticPoints != null && this.staticPoints.Count != 0)
					{
						newDrawingBoardStaticPoints.AddRange(
							this.staticPoints.Where(staticPoint => staticPoint.Draw).Select(
								staticPoint => new
								{
									staticPoint,
									staticPointPosition = HelperFunctions.GetPoint(
								(LatitudeMinutes)(staticPoint.Latitude * 60),
								(LongitudeMinutes)(staticPoint.Longitude * 60),
								(DistanceMetres)staticPoint.Height,
								reference,
								reference.ToEcef(Datum.WGS84, Geoid.EGM96))
								}).
								Where(c => c.staticPointPosition != null).Select(
								c => new DrawingBoardPoint(c.staticPoint.Name, c.staticPointPosition.Value, reference, c.staticPoint.StaticPointBrush, c.staticPoint.Size)));
					}
				}
			}

			// Both lists are replaced rather than edited, and property change is raised for each.
			this.laneAndTargetVehicleDrawings = newDrawingBoardLanes;
			this.staticPointsDrawings = newDrawingBoardStaticPoints;


			this.OnPropertyChanged("LaneAndTargetVehicleDrawings");
			this.OnPropertyChanged("StaticPointsDrawings");
			if (this.refreshDrawingBoardCommand != null)
			{
				this.refreshDrawingBoardCommand.Execute(null);
			}
		}

		/// <summary>
		/// Reacts only to Type changes. A stop line cannot be paired with CentreOfSubjectVehicle,
		/// so the measurement point is switched to PointOfSubjectVehicle. Then the existence flags
		/// and the measurement point choices are refreshed and outgoing data is marked changed.
		/// </summary>
		private void lane_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Type")
			{
				if (this.StopLineExists && this.vehicleMeasurementPoint == VehicleMeasurementPoint.CentreOfSubjectVehicle)
				{
					this.VehicleMeasurementPoint = VehicleMeasurementPoint.PointOfSubjectVehicle;
				}

				this.OnPropertyChanged("LaneExists");
				this.OnPropertyChanged("StopLineExists");
				this.OnPropertyChanged("VehicleMeasurementPointDataSource");
				this.OutgoingDataChanged();
			}
		}

		/// <summary>
		/// Redraws first. When no lanes remain, the calculation mode goes back to FirstPoint. The
		/// stop-line rule from lane_PropertyChanged is applied again, and dependent properties and
		/// outgoing data are refreshed.
		/// </summary>
		private void lanes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Incoming Data is redone within the Data File.
			this.ReDraw();

			if (this.Lanes.Count == 0)
			{
				this.laneAndTargetVehicleDrawings.Clear();
				this.OnPropertyChanged("LaneAndTargetVehicleDrawings");
				this.CalculationMode = LaneSeperationCalculationMode.FirstPoint;
			}

			if (this.StopLineExists && this.vehicleMeasurementPoint == VehicleMeasurementPoint.CentreOfSubjectVehicle)
			{
				this.VehicleMeasurementPoint = VehicleMeasurementPoint.PointOfSubjectVehicle;
			}

			this.OnPropertyChanged("Lanes");
			this.OnPropertyChanged("LaneExists");
			this.OnPropertyChanged("StopLineExists");
			this.OnPropertyChanged("VehicleMeasurementPointDataSource");

			this.OutgoingDataChanged();
		}

		/// <summary>
		/// Redraws and raises the properties that depend on static points, then marks outgoing data
		/// changed so the channel list is rebuilt.
		/// </summary>
		private void staticPoints_CollectionChanged(object sender,
													System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			this.ReDraw();
			this.OnPropertyChanged("StaticPoints");
			this.OnPropertyChanged("VehicleOrStaticPointExists");

			// Incoming Data is redone within the Data File.
			this.OutgoingDataChanged();
		}

		/// <summary>
		/// The arguments are not read, which lets LoadVehicles and TestLoadVehicles call it with
		/// nulls. Time ranges are recalculated before the redraw and the outgoing-data change.
		/// </summary>
		private void vehicles_CollectionChanged(object sender,
												System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			this.CalculateTimeRange();
			this.ReDraw();
			this.OnPropertyChanged("Vehicles");
			this.OnPropertyChanged("VehicleOrStaticPointExists");

			// Incoming Data is redone within the Data File.
			this.OutgoingDataChanged();
		}

		#endregion Member Functions
	}
}
