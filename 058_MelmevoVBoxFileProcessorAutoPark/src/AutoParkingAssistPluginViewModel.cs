namespace Melmevo.VBoxFileProcessor.AutoParkingAssistPlugin
{
    using Libraries.Adas;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
    using Melmevo.Geodetics;
    using Melmevo.Utilities;
    using Melmevo.VBoxFileProcessor.PluginInterfaces;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Defines the <see cref="AutoParkingAssistPluginViewModel" />
    /// </summary>
    [VBoxFileProcessorPluginAttribute(ProductIdentifier = "AAU", ProductName = "Auto Parking Assist", RequiresRegistration = false)]
    [DataContract]
    public class AutoParkingAssistPluginViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// Range channel names join a point tag and a target tag, for example "p2" and "s3" give
        /// "p2_s3_range", while "p" with "s" gives the combined minimum channel "p_s_range".
        /// UpdateOutgoingData builds these names and DoWork rebuilds the same strings to match the
        /// selections, so both places must stay in step.
        /// </summary>
        private const string RangeChannelNameFormat = "{0}_{1}_range";
        /// <summary>
        /// Name of the distance CAN channel whose value is passed to every LaneDeparture.GetData
        /// call. When the incoming details lack it, DoWork has it produced by the
        /// calculated-channels plugin and strips it from each sample again before yielding.
        /// </summary>
        private const string DistanceChannelName = "Distance";
        /// <summary>
        /// Any validation error specific to the output channels - not the same as property errors - we produce a message to optionally be shown
        /// </summary>
        private string duplicateChannelName = string.Empty;

        /// <summary>
        /// The true heading smoothing level
        /// </summary>
        [DataMember]
        private int trueHeadingSmoothingLevel = 5;

        /// <summary>
        /// The incoming additional channels
        /// </summary>
        private ReadOnlyCollection<string> incomingAdditionalChannels;

        /// <summary>
        /// The incoming standard channels
        /// </summary>
        private ReadOnlyCollection<string> incomingStandardChannels;

        /// <summary>
        /// The fixed centre measurement point
        /// </summary>
        private Melmevo.DataSource.LocalTangentPlane? fixedCentreMeasurementPoint;

        /// <summary>
        /// All side channels are required
        /// </summary>
        [DataMember]
        private bool allSideChannelsRequired = true;

        /// <summary>
        /// The lane colour provider
        /// </summary>
        private DefaultColourProvider laneColourProvider;

        /// <summary>
        /// The measurement point colour provider
        /// </summary>
        private DefaultColourProvider measurementPointColourProvider;

        /// <summary>
        /// The selections changed
        /// </summary>
        private Action selectionsChanged;

        /// <summary>
        /// Auto parking channels
        /// </summary>
        [DataMember]
        private ChannelSelections autoParkingChannels;

        /// <summary>
        /// The lane1
        /// </summary>
        [DataMember]
        private Lane lane1;

        /// <summary>
        /// The lane2
        /// </summary>
        [DataMember]
        private Lane lane2;

        /// <summary>
        /// The lane3
        /// </summary>
        [DataMember]
        private Lane lane3;

        /// <summary>
        /// Entrance points channels required
        /// </summary>
        [DataMember]
        private bool entrancePointsChannelsRequired = true;

        /// <summary>
        /// The nearest side channel required
        /// </summary>
        [DataMember]
        private bool nearestSideChannelRequired;

        /// <summary>
        /// Minimum distance channel required
        /// </summary>
        [DataMember]
        private bool minimumDistanceChannelRequired;

        /// <summary>
        /// The vehicle first heading
        /// </summary>
        private Heading? vehicleFirstHeading;

        /// <summary>
        /// The vehicle first height
        /// </summary>
        private DistanceMetres? vehicleFirstHeight;

        /// <summary>
        /// The vehicle first latitude
        /// </summary>
        private LatitudeMinutes? vehicleFirstLatitude;

        /// <summary>
        /// The vehicle first longitude
        /// </summary>
        private LongitudeMinutes? vehicleFirstLongitude;

        /// <summary>
        /// The measurement points
        /// </summary>
        [DataMember]
        private ObservableCollection<MeasurementPoint> measurementPoints;

        /// <summary>
        /// The entrance points
        /// </summary>
        [DataMember]
        private ObservableCollection<MeasurementPoint> entrancePoints;

        /// <summary>
        /// Subject vehicle comments
        /// </summary>
        private Section subjectVehicleComments;

        /// <summary>
        /// The load lane file command
        /// </summary>
        private MelmevoCommand loadLaneFileCommand;

        /// <summary>
        /// The clear lane file command
        /// </summary>
        private MelmevoCommand clearLaneFileCommand;

        /// <summary>
        /// The add measurement point command
        /// </summary>
        private MelmevoCommand addMeasurementPointCommand;

        /// <summary>
        /// The delete measurement point command
        /// </summary>
        private MelmevoCommand deleteMeasurementPointCommand;

        /// <summary>
        /// The three drawing lists are never edited in place: RefreshMapPoints builds new lists,
        /// swaps them in and then raises change notifications. HasLanes, HasAllLanes and
        /// HasMeasurementPoints are derived from these lists, not from the lane or point fields.
        /// </summary>
        private List<DrawingBoardPolyline> lanes = new List<DrawingBoardPolyline>();
        /// <summary>
        /// Holds the antenna marker at index 0 followed by one marker per measurement point, which
        /// is why HasMeasurementPoints tests for a count greater than one.
        /// </summary>
        private List<DrawingBoardPoint> measurementPointDrawings = new List<DrawingBoardPoint>();
        /// <summary>
        /// Holds a marker for each entrance point whose ValueSet is true, named "e" plus its
        /// counter.
        /// </summary>
        private List<DrawingBoardPoint> entrancePointDrawings = new List<DrawingBoardPoint>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoParkingAssistPluginViewModel"/> class.
        /// </summary>
        public AutoParkingAssistPluginViewModel()
        {
        }
        #region Properties
        /// <summary>
        /// Gets the load lane file command.
        /// </summary>
        /// <value>
        /// The load lane file command.
        /// </value>
        public MelmevoCommand LoadLaneFileCommand
        {
            // Created on first read and cached, so every binding shares one command; its parameter
            // is the lane number that LoadLaneFile uses to pick the lane slot.
            get { return this.loadLaneFileCommand ?? (this.loadLaneFileCommand = new Melmevo.Core.Win.MelmevoCommand(this.LoadLaneFile, this.CanLoadLaneFile)); }
        }

        /// <summary>
        /// Determines whether this instance [can load lane file] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can load lane file, otherwise <c>false</c></returns>
        private bool CanLoadLaneFile(object parameter)
        {
            // Loading is never disabled; which lane is affected is decided inside LoadLaneFile
            // from the parameter.
            return true;
        }

        /// <summary>
        /// Loads the lane file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void LoadLaneFile(object parameter)
        {
            // Shows an open-file dialog for one lane and, if the user confirms, hands the chosen
            // path to the string overload, which does the actual loading.
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            StringBuilder stringBuilder = new StringBuilder();
            // The filter is four resource filters joined by '|' in the order all files, VBO, DBN,
            // VBC, so the all-files entry is the one the dialog selects first.
            stringBuilder.Append(Properties.Resources.AllFilesFilter);
            stringBuilder.Append('|');
            stringBuilder.Append(FileRoutines.Resources.VboFilter);
            stringBuilder.Append('|');
            stringBuilder.Append(FileRoutines.Resources.DbnFilter);
            stringBuilder.Append('|');
            stringBuilder.Append(FileRoutines.Resources.VbcFilter);
            ofd.Filter = stringBuilder.ToString();

            // Preselects the lane's current file so the dialog opens on it. The parameter text
            // picks the lane: "1" and "2" are lanes 1 and 2, and any other value falls through to
            // lane 3.
            if (parameter.ToString() == "1" && this.Lane1 != null && !string.IsNullOrEmpty(this.Lane1.DisplayName))
            {
                ofd.FileName = Lane1.FileFullName;
            }
            else if (parameter.ToString() == "2" && this.Lane2 != null && !string.IsNullOrEmpty(this.Lane2.FileFullName))
            {
                ofd.FileName = Lane2.FileFullName;
            }
            else
            {
                if (this.Lane3 != null && !string.IsNullOrEmpty(this.Lane3.FileFullName))
                {
                    ofd.FileName = Lane3.FileFullName;
                }
            }

            //// Launch OpenFileDialog by calling ShowDialog method
            if (ofd.ShowDialog().Value)
            {
                // ShowDialog returns a nullable bool that is true only when the user confirms, so
                // a cancelled dialog leaves the lane untouched.
                LoadLaneFile(parameter.ToString(), ofd.FileName);
            }
        }

        /// <summary>
        /// Tests the load lane file.
        /// </summary>
        /// <param name="laneId">The lane identifier.</param>
        /// <param name="filename">The filename.</param>
        public void TestLoadLaneFile(string laneId, string filename)
        {
            // Runs the same loading path as the command, but with the lane number and file name
            // supplied directly instead of through the dialog.
            this.LoadLaneFile(laneId, filename);
        }

        /// <summary>
        /// Loads the lane file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="fileName">Name of the file.</param>
        private void LoadLaneFile(string parameter, string fileName)
        {
            // Creates the lane on first load or swaps the file on an existing one, using the same
            // rule as the dialog: "1" and "2" pick lanes 1 and 2, and anything else picks lane 3.
            if (parameter == "1")
            {
                if (this.lane1 == null)
                {
                    // A new lane takes its colour from the shared lane colour provider.
                    // RefreshMapPoints runs once here to draw it, and the DrawingChanged
                    // subscription then redraws whenever the lane reports a change.
                    this.lane1 = new Lane(fileName, LaneType.Solid, this.laneColourProvider);
                    this.RefreshMapPoints();
                    this.lane1.DrawingChanged += this.RefreshMapPoints;
                }
                else
                {
                    // An existing lane keeps its colour and the DrawingChanged subscription made
                    // when it was created, so no handler is added and no explicit redraw is made
                    // here.
                    this.lane1.FileFullName = fileName;
                }

                this.OnPropertyChanged("Lane1");
            }
            else if (parameter == "2")
            {
                if (this.lane2 == null)
                {
                    this.lane2 = new Lane(fileName, LaneType.Solid, this.laneColourProvider);
                    this.RefreshMapPoints();
                    this.lane2.DrawingChanged += this.RefreshMapPoints;
                }
                else
                {
                    this.lane2.FileFullName = fileName;
                }

                this.OnPropertyChanged("Lane2");
            }
            else
            {
                if (this.lane3 == null)
                {
                    this.lane3 = new Lane(fileName, LaneType.Solid, this.laneColourProvider);
                    this.RefreshMapPoints();
                    this.lane3.DrawingChanged += this.RefreshMapPoints;
                }
                else
                {
                    this.lane3.FileFullName = fileName;
                }

                this.OnPropertyChanged("Lane3");
            }

            // Signals the base class that the outgoing details changed, for whichever lane was
            // loaded. The offered side channels depend on which lanes exist; for example, loading
            // lane 2 lets AllSideChannelsRequired add "p1_s2_range" for point 1.
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Gets the clear lane file command.
        /// </summary>
        /// <value>
        /// The clear lane file command.
        /// </value>
        public MelmevoCommand ClearLaneFileCommand
        {
            // Created on first read and cached; its CanExecute is CanClearLaneFile, which keeps
            // the command disabled for a lane slot that is empty.
            get { return this.clearLaneFileCommand ?? (this.clearLaneFileCommand = new Melmevo.Core.Win.MelmevoCommand(this.ClearLaneFile, this.CanClearLaneFile)); }
        }

        /// <summary>
        /// Clears the lane file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ClearLaneFile(object parameter)
        {
            // Hands the lane's colour back to the provider and then drops the lane. The lane must
            // exist because its Colour is read first; CanClearLaneFile ensures this when the
            // method runs as a command.
            if (parameter.ToString() == "1")
            {
                this.laneColourProvider.ColorGivenBack = lane1.Colour;
                this.lane1 = null;
                this.OnPropertyChanged("Lane1");
            }
            else if (parameter.ToString() == "2")
            {
                this.laneColourProvider.ColorGivenBack = lane2.Colour;
                this.lane2 = null;
                this.OnPropertyChanged("Lane2");
            }
            else
            {
                this.laneColourProvider.ColorGivenBack = lane3.Colour;
                this.lane3 = null;
                this.OnPropertyChanged("Lane3");
            }

            // Both steps run after any branch. The redraw removes the cleared lane's polyline and
            // resets the entrance points, because DetermineEntrancePoints needs all three lanes.
            // The outgoing change lets that lane's side and entrance channels be pruned.
            this.RefreshMapPoints();
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Determines whether this instance [can clear lane file] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can clear lane file, otherwise <c>false</c></returns>
        private bool CanClearLaneFile(object parameter)
        {
            // Enabled only when the chosen lane exists and has a non-empty display name;
            // parameters other than "1" and "2" refer to lane 3.
            if (parameter.ToString() == "1")
            {
                return this.lane1 != null && !string.IsNullOrEmpty(this.Lane1.DisplayName);
            }
            else if (parameter.ToString() == "2")
            {
                return this.lane2 != null && !string.IsNullOrEmpty(this.Lane2.DisplayName);
            }
            else
            {
                return this.lane3 != null && !string.IsNullOrEmpty(this.Lane3.DisplayName);
            }
        }

        /// <summary>
        /// Gets the add measurement point command.
        /// </summary>
        /// <value>
        /// The add measurement point command.
        /// </value>
        public MelmevoCommand AddMeasurementPointCommand
        {
            get
            {
                // Built on first read and cached, so every binding shares one command instance.
                if (this.addMeasurementPointCommand == null)
                {
                    this.addMeasurementPointCommand = new Melmevo.Core.Win.MelmevoCommand(this.AddMeasurementPoint, this.CanAddMeasurementPoint);
                }

                return this.addMeasurementPointCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance [can add measurement point] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can add measurement point, otherwise <c>false</c></returns>
        private bool CanAddMeasurementPoint(object parameter)
        {
            // Adding is never disabled, and no upper limit on the number of points is enforced
            // here.
            return true;
        }

        /// <summary>
        /// Adds the measurement point.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void AddMeasurementPoint(object parameter)
        {
            // Appends a point coloured by the measurement point provider. Adding to the collection
            // triggers measurementPoints_CollectionChanged, which numbers the point, redraws and
            // updates the channels. The property handler is attached afterwards, so that later
            // offset or colour edits also redraw.
            MeasurementPoint measurementPoint = new MeasurementPoint();
            measurementPoint.Colour = this.measurementPointColourProvider.NextDefaultColor;
            this.measurementPoints.Add(measurementPoint);
            measurementPoint.PropertyChanged += this.measurementPoint_PropertyChanged;
        }

        /// <summary>
        /// Gets the delete measurement point command.
        /// </summary>
        /// <value>
        /// The delete measurement point command.
        /// </value>
        public MelmevoCommand DeleteMeasurementPointCommand
        {
            get
            {
                if (this.deleteMeasurementPointCommand == null)
                {
                    this.deleteMeasurementPointCommand = new Melmevo.Core.Win.MelmevoCommand(this.DeleteMeasurementPoint, this.CanDeleteMeasurementPoint);
                }

                return this.deleteMeasurementPointCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance [can delete measurement point] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>system.boolean.</returns>
        private bool CanDeleteMeasurementPoint(object parameter)
        {
            // Deleting is never disabled here; the command parameter must be the MeasurementPoint
            // to remove.
            return true;
        }

        /// <summary>
        /// Deletes the measurement point.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void DeleteMeasurementPoint(object parameter)
        {
            // The parameter is cast to MeasurementPoint, so any other object throws. The colour
            // goes back to the provider and the handler is detached before removal. Removal then
            // renumbers the remaining points, so deleting p2 of three renames the old p3 to p2,
            // and its output channel names change with it.
            this.measurementPointColourProvider.ColorGivenBack = ((MeasurementPoint)parameter).Colour;
            ((MeasurementPoint)parameter).PropertyChanged -= this.measurementPoint_PropertyChanged;
            this.measurementPoints.Remove((MeasurementPoint)parameter);
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the main software needs to be registered to use this plugin.
        /// </summary>
        /// <value>
        /// <c>true</c> if [plugin requires main software registration]; otherwise, <c>false</c>.
        /// </value>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get { return true; }
        }

        /// <summary>
        /// Validate the ViewModel Property indicated - format and use CallerMemberNameAttribute if possible to avoid magic strings
        /// and improve safety in renaming. Returning a string causes a validation exception to be shown.
        /// Returning a table causes a standard message dialog to output. Returning null causes no message for this property.
        /// Call OnPropertyChanged("") to cause a recheck of everything so validation errors clear.
        /// </summary>
        /// <param name="propertyName">Name of the property to check, or empty string to check every property.</param>
        /// <returns>
        /// The specific validation issue for this, or empty string if no issue for this property.
        /// </returns>
        public override string Validate(string propertyName)
        {
            // Only a whole-object check, with a null or empty property name, can fail; any named
            // property always gets an empty string back.
            if (string.IsNullOrEmpty(propertyName))
            {
                // Fails when a duplicate channel name has been recorded, or when any existing
                // lane's indexer, queried with an empty name, returns a non-empty message.
                if (!string.IsNullOrEmpty(this.DuplicateChannelName) || 
                    (this.lane1 != null && !string.IsNullOrEmpty(this.lane1[string.Empty])) ||
                    (this.lane2 != null && !string.IsNullOrEmpty(this.lane2[string.Empty])) ||
                    (this.lane3 != null && !string.IsNullOrEmpty(this.lane3[string.Empty])))
                {
                    // The same fixed string is returned whichever condition failed.
                    return "NonDisplayedError";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // The base runs first. Both colour providers are created anew on every call, before
            // OnDeserialized and the add and delete commands use them.
            base.Initialize();

            this.laneColourProvider = new DefaultColourProvider();
            this.measurementPointColourProvider = new DefaultColourProvider();
            // Collections restored from saved settings are kept; only missing ones are created.
            if (this.measurementPoints == null)
            {
                this.measurementPoints = new ObservableCollection<MeasurementPoint>();
            }

            if (this.entrancePoints == null)
            {
                // Exactly two entrance points are created, with counters 1 and 2 giving the
                // drawing names "e1" and "e2". RefreshMapPoints and DoWork index entrancePoints[0]
                // and [1] directly, so the two points must exist.
                this.entrancePoints = new ObservableCollection<MeasurementPoint>();
                MeasurementPoint startPoint = new MeasurementPoint();
                startPoint.Counter = 1;
                startPoint.Colour = Colors.Black;

                MeasurementPoint endPoint = new MeasurementPoint();
                endPoint.Counter = 2;
                endPoint.Colour = Colors.Black;

                this.entrancePoints.Add(startPoint);
                this.entrancePoints.Add(endPoint);
            }

            // Entrance points share the measurement point handler, so an offset or colour change
            // on either kind redraws the map. This runs for restored and newly created entrance
            // points alike.
            foreach (MeasurementPoint entrancePoint in this.entrancePoints)
            {
                entrancePoint.PropertyChanged += this.measurementPoint_PropertyChanged;
            }

            // Attached here rather than in OnDeserialized, so that every add and remove after
            // Initialize renumbers the points, redraws and updates the channels.
            this.measurementPoints.CollectionChanged += this.measurementPoints_CollectionChanged;

            // The fixed centre is not a data member, so it restarts at the local origin on every
            // initialisation instead of being restored from saved settings.
            this.FixedCentreMeasurementPoint = new Melmevo.DataSource.LocalTangentPlane(0, 0, 0);

            // Draws the initial antenna marker, any points and any lanes; with fewer than three
            // ready lanes the entrance points are reset.
            this.RefreshMapPoints();
        }

        /// <summary>
        /// Gets the required can channels. (Read-only copy of the list)
        /// </summary>
        /// <value>
        /// The required can channels.
        /// </value>
        public override Collection<CanChannel> RequiredCanChannels
        {
            get
            {
                var result = new Collection<CanChannel>();
                // A single requirement whose name is the four heading channel names joined by
                // "_OR_". DoWork finds the heading through GetNonStandardHeadingChannel and still
                // runs, without smoothing, when that returns nothing.
                result.Add(new CanChannel(ChannelNames.TrueHeading + "_OR_" + ChannelNames.TrueHeading2 + "_OR_" + ChannelNames.RobotHead + "_OR_" + ChannelNames.HeadingImu2));
                return result;
            }
        }

        /// <summary>
        /// Method for any plugin specific jobs required after deserialisation
        /// </summary>
        /// <param name="context">The streaming context.</param>
        protected override void OnDeserialized(StreamingContext context)
        {
            // Runs after the base has restored the data members. Lanes that report IsInvalid are
            // discarded first, so the code below neither subscribes to them nor advances a colour
            // for them.
            base.OnDeserialized(context);

            if (this.lane1 != null && this.lane1.IsInvalid)
            {
                this.lane1 = null;
            }

            if (this.lane2 != null && this.lane2.IsInvalid)
            {
                this.lane2 = null;
            }

            if (this.lane3 != null && this.lane3.IsInvalid)
            {
                this.lane3 = null;
            }

            // Each surviving lane is hooked to RefreshMapPoints again, as LoadLaneFile does when
            // it creates a lane.
            if (this.lane1 != null)
            {
                this.lane1.DrawingChanged += this.RefreshMapPoints;

                var dummyVar = this.laneColourProvider.NextDefaultColor; // This will just advance the provider counter.
            }

            if (this.lane2 != null)
            {
                this.lane2.DrawingChanged += this.RefreshMapPoints;

                var dummyVar = this.laneColourProvider.NextDefaultColor; // This will just advance the provider counter.
            }

            if (this.lane3 != null)
            {
                this.lane3.DrawingChanged += this.RefreshMapPoints;

                var dummyVar = this.laneColourProvider.NextDefaultColor; // This will just advance the provider counter.
            }

            // Raised for all three slots because any lane may have been restored or nulled above.
            this.OnPropertyChanged("Lane1");
            this.OnPropertyChanged("Lane2");
            this.OnPropertyChanged("Lane3");

            // Restored points are renumbered 1 to n in list order, so a saved list of three
            // becomes p1, p2 and p3 whatever counters were stored. Each point also gets its
            // property handler back.
            if (this.measurementPoints != null)
            {
                int counter = 1;
                foreach (MeasurementPoint point in this.measurementPoints)
                {
                    var dummyVar = this.measurementPointColourProvider.NextDefaultColor; // This will just advance the provider counter.
                    point.Counter = counter;
                    point.PropertyChanged += this.measurementPoint_PropertyChanged;

                    counter++;
                }
            }

            // A single redraw once all lanes and points are restored, rather than one per lane or
            // point.
            this.RefreshMapPoints();
        }

        /// <summary>
        /// Gets the plugin type.
        /// </summary>
        /// <value>
        /// The type of the plugin.
        /// </value>
        public override Category Category
        {
            get { return Category.Adas; }
        }

        /// <summary>
        /// Gets the plugin description.
        /// </summary>
        /// <value>
        /// The plugin description.
        /// </value>
        public override string Description
        {
            get { return Properties.Resources.Description; }
        }

        /// <summary>
        /// Gets the plugin title.
        /// </summary>
        /// <value>
        /// The plugin title.
        /// </value>
        public override string Title
        {
            get { return Properties.Resources.Title; }
        }

        /// <summary>
        /// Gets the required standard channel (optional).
        /// </summary>
        /// <value>
        /// The required standard channel.
        /// </value>
        public override VBoxChannel RequiredStandardChannel
        {
            // DoWork reads Latitude, Longitude, Height and Speed from every sample with First,
            // which throws if one of them is missing, so they are all declared as required here.
            get { return VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Height; }
        }

        /// <summary>
        /// Updates the output channel details. Implementation must call base property when finished.
        /// </summary>
        /// <param name="incomingData">The incoming data.</param>
        /// <param name="changedBySelf">True if need to update output channel information as we are doing our own updating of the ViewModel.</param>
        /// <returns>
        /// Additional data to be returned to caller.
        /// </returns>
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            // The callback is cleared before the selections are rebuilt and restored in the
            // finally block, so it is always set back to ChannelSelectionChanged, even if the
            // rebuild throws.
            this.SelectionsChanged = null;
            // Caches the first latitude, longitude, height and heading of the incoming data along
            // with its comments; the comments are passed to every VehicleSeparation that DoWork
            // builds.
            this.vehicleFirstLatitude = incomingData.FirstLatitude;
            this.vehicleFirstLongitude = incomingData.FirstLongitude;
            this.vehicleFirstHeight = incomingData.FirstHeight;
            this.vehicleFirstHeading = incomingData.FirstHeading;
            this.subjectVehicleComments = incomingData?.Comments;

            // When the update comes from this plugin's own changes, the incoming channel name
            // lists are kept as they were; otherwise they are rebuilt from the data.
            if (!changedBySelf)
            {
                Array channelValues = Enum.GetValues(typeof(VBoxChannel));

                // With several files, the unions of their standard and additional channels are
                // used, so a channel present in any one file is listed.
                MultipleFileInfo multipleInfo = incomingData.CustomObject as MultipleFileInfo;
                var availableStandardChannels = multipleInfo != null ? multipleInfo.StandardChannelsUnion : incomingData.AvailableChannels;
                ReadOnlyCollection<CanChannel> availableCanChannels = multipleInfo != null ? multipleInfo.AdditionalChannelsUnion : new ReadOnlyCollection<CanChannel>(incomingData.AvailableCanChannels);

                // Each VBoxChannel flag is kept when its bit is set in the available mask and
                // converted to its localised name. For example, a mask of Time and Speed yields
                // just those two names.
                var availbaleStandardChannelsList = channelValues.Cast<VBoxChannel>()
                    .Where(channel => (availableStandardChannels & channel) != 0)
                    .Select(channel => GlobalisedEnumConverter.ConvertToString(channel)).ToList();

                var availableCanChannelsList = availableCanChannels
                    .Select(canChannel => canChannel.Name).ToList();

                this.incomingStandardChannels = new ReadOnlyCollection<string>(availbaleStandardChannelsList);
                this.incomingAdditionalChannels = new ReadOnlyCollection<string>(availableCanChannelsList);
                this.OnPropertyChanged("IncomingStandardChannels");
                this.OnPropertyChanged("IncomingAdditionalChannels");
            }
            this.RefreshMapPoints();

            try
            {
                ChannelSelections newAutoParkingSelections;
                // Existing selections are reused, so the user's Selected state and names carry
                // over; a fresh empty set is created only when there are none.
                if (this.AutoParkingChannels == null || this.AutoParkingChannels.Count == 0)
                {
                    newAutoParkingSelections = new ChannelSelections();
                }
                else
                {
                    newAutoParkingSelections = this.AutoParkingChannels;
                }

                // Collects every name that is valid for the current flags, lanes and points; any
                // selection not in this list is pruned below.
                var channelsCurrentlyValidForAutomatedParking = new List<string>();

                // True only when at least one user point exists, because the drawing list always
                // starts with the antenna marker.
                if (this.HasMeasurementPoints)
                {
                    // The combined "p_s_range" channel is offered only when at least one lane
                    // exists.
                    if (this.MinimumDistanceChannelRequired)
                    {
                        if (this.Lane1 != null || this.Lane2 != null || this.Lane3 != null)
                        {
                            string channelName = string.Format(RangeChannelNameFormat, "p", "s");
                            channelsCurrentlyValidForAutomatedParking.Add(channelName);
                            this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");
                        }
                    }

                    foreach (var measurementPoint in this.MeasurementPoints)
                    {
                        // The counter ties the names to the point; for example, the third point
                        // yields "p3_s_range", "p3_s1_range" and so on.
                        string pText = "p" + measurementPoint.Counter.ToString();
                        if (this.NearestSideChannelRequired)
                        {
                            if (this.Lane1 != null || this.Lane2 != null || this.Lane3 != null)
                            {
                                var channelName = string.Format(RangeChannelNameFormat, pText, "s");
                                channelsCurrentlyValidForAutomatedParking.Add(channelName);
                                this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");
                            }
                        }

                        // One side channel per existing lane, suffixed s1 to s3 after the lane
                        // slot rather than the load order.
                        if (this.AllSideChannelsRequired)
                        {
                            if (this.Lane1 != null)
                            {
                                var channelName = string.Format(RangeChannelNameFormat, pText, "s1");
                                channelsCurrentlyValidForAutomatedParking.Add(channelName);
                                this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");
                            }

                            if (this.Lane2 != null)
                            {
                                var channelName = string.Format(RangeChannelNameFormat, pText, "s2");
                                channelsCurrentlyValidForAutomatedParking.Add(channelName);
                                this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");
                            }

                            if (this.Lane3 != null)
                            {
                                var channelName = string.Format(RangeChannelNameFormat, pText, "s3");
                                channelsCurrentlyValidForAutomatedParking.Add(channelName);
                                this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");
                            }
                        }

                        // Entrance channels need the flag and all three lanes drawn, which is the
                        // same condition under which DoWork computes data4 and data5.
                        if (this.EntrancePointsChannelsRequired && this.HasAllLanes)
                        {
                            var channelName = string.Format(RangeChannelNameFormat, pText, "e1");
                            channelsCurrentlyValidForAutomatedParking.Add(channelName);
                            this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");

                            channelName = string.Format(RangeChannelNameFormat, pText, "e2");
                            channelsCurrentlyValidForAutomatedParking.Add(channelName);
                            this.AddAutoParkingChannel(newAutoParkingSelections, channelName, "m");
                        }
                    }
                }

                // Selections missing from the valid list are removed one at a time with a fresh
                // search on each pass, which avoids changing the collection while enumerating it.
                // For example, clearing lane 3 removes every "pN_s3_range" selection.
                var channelToRemove = newAutoParkingSelections.FirstOrDefault(c => !channelsCurrentlyValidForAutomatedParking.Contains(c.Name));
                while (channelToRemove != null)
                {
                    newAutoParkingSelections.Remove(channelToRemove);
                    channelToRemove = newAutoParkingSelections.FirstOrDefault(c => !channelsCurrentlyValidForAutomatedParking.Contains(c.Name));
                }

                // The field is replaced by a new ChannelSelections built from the pruned set
                // before the change is announced.
                this.autoParkingChannels = new ChannelSelections(newAutoParkingSelections);
                this.OnPropertyChanged("AutoParkingChannels");

                // Only selections that are selected and not merely carried over from saved
                // settings are published. One that must take an alternate name is published only
                // once that name is non-empty, and each is added under its DisplayName and units.
                foreach (var autoParkingChannel in this.AutoParkingChannels)
                {
                    if (!autoParkingChannel.IsComingFromPersistence && autoParkingChannel.Selected)
                    {
                        if (!autoParkingChannel.MustAcceptAlternateName || !string.IsNullOrEmpty(autoParkingChannel.AlternateName))
                        {
                            incomingData.AvailableCanChannels.Add(new CanChannel(autoParkingChannel.DisplayName, autoParkingChannel.Units));
                        }
                    }
                }
            }
            finally
            {
                this.SelectionsChanged = this.ChannelSelectionChanged;
            }

            // Returns the same Details object, now extended with the published channels.
            return incomingData;
        }

        /// <summary>
        /// Allow a plugin to change the structure of the data. For example in slomo, it will create two sets, one playing forwards
        /// and one playing backwards. For more common duties, return sample directly as yielded enumerable.
        /// </summary>
        /// <param name="details">        The outgoing details.</param>
        /// <param name="data">           The data to process.</param>
        /// <param name="additionalFilesUsed">The additional files used.</param>
        /// <returns>
        /// The outgoing data.
        /// </returns>
        public override IEnumerable<Sample> DoWork(Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Because this method is an iterator, none of its body runs until the result is
            // enumerated, and the lanes, points and selections are read at that time. Processing
            // needs at least one measurement point and at least one lane with a definition;
            // otherwise samples pass through unchanged.
            if (this.measurementPoints != null && this.measurementPoints.Count != 0 && 
                ((this.lane1 != null && this.lane1.Definition != null) ||
                (this.lane2 != null && this.lane2.Definition != null) ||
                (this.lane3 != null && this.lane3.Definition != null)))
            {
                // One LaneDeparture per measurement point per existing lane, indexed like
                // measurementPoints, so each point's calculations go through its own object. A
                // list is empty exactly when its lane is null.
                var laneDepartures1 = new List<LaneDeparture>();
                var laneDepartures2 = new List<LaneDeparture>();
                var laneDepartures3 = new List<LaneDeparture>();

                for (int i = 0; i < this.measurementPoints.Count; i++)
                {
                    if (this.lane1 != null)
                    {
                        var laneDeparture = new LaneDeparture(this.lane1.Reference.Value, new ReadOnlyCollection<Melmevo.Geodetics.LocalTangentPlane>(this.lane1.Points), LaneType.Solid, 0.0, 0.0);
                        laneDepartures1.Add(laneDeparture);
                    }

                    if (this.lane2 != null)
                    {
                        var laneDeparture = new LaneDeparture(this.lane2.Reference.Value, new ReadOnlyCollection<Melmevo.Geodetics.LocalTangentPlane>(this.lane2.Points), LaneType.Solid, 0.0, 0.0);
                        laneDepartures2.Add(laneDeparture);
                    }

                    if (this.lane3 != null)
                    {
                        var laneDeparture = new LaneDeparture(this.lane3.Reference.Value, new ReadOnlyCollection<Melmevo.Geodetics.LocalTangentPlane>(this.lane3.Points), LaneType.Solid, 0.0, 0.0);
                        laneDepartures3.Add(laneDeparture);
                    }
                }

                // Each lane file in use is recorded in additionalFilesUsed, which is passed by
                // reference.
                if (laneDepartures1.Count != 0)
                {
                    this.AddAdditionalFileInfo(ref additionalFilesUsed, this.lane1.FileFullName);
                }

                if (laneDepartures2.Count != 0)
                {
                    this.AddAdditionalFileInfo(ref additionalFilesUsed, this.lane2.FileFullName);
                }

                if (laneDepartures3.Count != 0)
                {
                    this.AddAdditionalFileInfo(ref additionalFilesUsed, this.lane3.FileFullName);
                }

                // True when no incoming CAN channel is named Distance, and also true for an empty
                // list. In that case the channel is generated below and removed from each sample
                // again before the sample is yielded.
                var newHeadingChannelRequired = details.AvailableCanChannels.All(canChannel => canChannel.Name != DistanceChannelName);

                // May be null; then no smoothing is applied and each VehicleSeparation is built
                // with false for the heading-present argument.
                CanChannel originalHeading = details.GetNonStandardHeadingChannel();

                // Two separations per point, one for each entrance point, indexed like
                // measurementPoints.
                var vehicleSeparations1 = new List<VehicleSeparation>();
                var vehicleSeparations2 = new List<VehicleSeparation>();

                for (int i = 0; i < this.measurementPoints.Count; i++)
                {
                    var vehicleSeparation = new VehicleSeparation(this.subjectVehicleComments, null, originalHeading != null, false, 0d, 0.0, 0.0);
                    var vehicleSeparation2 = new VehicleSeparation(this.subjectVehicleComments, null, originalHeading != null, false, 0d, 0.0, 0.0);

                    vehicleSeparations1.Add(vehicleSeparation);
                    vehicleSeparations2.Add(vehicleSeparation2);
                }

                IEnumerable<Sample> headingAdjustedData;
                // Heading smoothing runs only when a non-standard heading channel exists and the
                // level is non-zero; the smoothing plugin overwrites that channel in the stream.
                if (originalHeading != null && this.trueHeadingSmoothingLevel != 0)
                {
                    headingAdjustedData = this.ApplyWindowsSmoothFilter(data, new ChannelSelection(originalHeading.Name, originalHeading.Units), details, this.trueHeadingSmoothingLevel, additionalFilesUsed);
                }
                else
                {
                    headingAdjustedData = data;
                }

                IEnumerable<Sample> changedData;
                // The distance channel is added after smoothing, so it is calculated on the
                // smoothed stream.
                if (newHeadingChannelRequired)
                {
                    changedData = this.AddCalculatedDistanceChannel(headingAdjustedData, details, additionalFilesUsed);
                }
                else
                {
                    changedData = headingAdjustedData;
                }

                // Each sample is changed in place and then yielded; its range channels are added
                // to or updated in the sample's CAN channel list.
                foreach (var sample in changedData)
                {
                    // Name of the combined minimum channel, which is matched against the
                    // selections once all points have been processed.
                    var targetChannelNameForAnySideAnyPoint = string.Format(RangeChannelNameFormat, "p", "s");
                    var bestHeadingValue = sample.GetBestHeadingValue();
                    #region calculate the parking position
                    /***** parking position *****************/
                    var latitudeChannel = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Latitude);
                    // These lookups use First, so every sample must contain Latitude, Longitude,
                    // Height and Speed, or the enumeration throws.
                    var longitudeChannel = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Longitude);
                    var heightChannel = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Height);
                    var speedChannel = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed);
                    // When newHeadingChannelRequired is true, this is the channel that the
                    // calculated-channels plugin added; it is removed again at the end of the
                    // loop.
                    var distanceChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == DistanceChannelName);
                    // headingValue is NaN when the sample has no standard Heading channel; both it
                    // and bestHeadingValue are passed to every GetData call.
                    var getHeadingChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Heading);
                    var headingChannelExists = getHeadingChannel != null;
                    var headingValue = headingChannelExists ? getHeadingChannel.Value : double.NaN;

                    var vehicleMeasuringPoint = new Melmevo.Geodetics.LocalTangentPlane();
                    // The antenna position is expressed in each lane's own north-east-down frame,
                    // because every lane has its own reference. Latitude and longitude are stored
                    // in minutes and divided by 60, so 3120 minutes becomes 52 degrees, then
                    // converted through ECEF on WGS84 with the EGM96 geoid. A missing lane leaves
                    // the default point, which goes unused because that lane's departure list is
                    // empty.
                    if (this.Lane1 != null)
                    {
                        var laneReference = this.Lane1.Reference.Value;
                        var laneReferenceEcef = this.Lane1.Reference.Value.ToEcef(Datum.WGS84, Geoid.EGM96);
                        vehicleMeasuringPoint =
                            Melmevo.Geodetics.Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0,
                                heightChannel.Value)
                                .ToEcef(Datum.WGS84, Geoid.EGM96)
                                .ToNed(ref laneReference, ref laneReferenceEcef);
                    }

                    /******* Load and transpose the second lane definition.  *******/
                    var vehicleMeasuringPoint2 = new Melmevo.Geodetics.LocalTangentPlane();
                    // Same conversion as for lane 1, against lane 2's reference.
                    if (this.Lane2 != null)
                    {
                        var laneReference = this.Lane2.Reference.Value;
                        var laneReferenceEcef = this.Lane2.Reference.Value.ToEcef(Datum.WGS84, Geoid.EGM96);
                        vehicleMeasuringPoint2 =
                            Melmevo.Geodetics.Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0,
                                heightChannel.Value)
                                .ToEcef(Datum.WGS84, Geoid.EGM96)
                                .ToNed(ref laneReference, ref laneReferenceEcef);
                    }

                    /******* Load and transpose the third lane definition.  *******/
                    var vehicleMeasuringPoint3 = new Melmevo.Geodetics.LocalTangentPlane();
                    // Same conversion against lane 3's reference.
                    if (this.Lane3 != null)
                    {
                        var laneReference = this.Lane3.Reference.Value;
                        var laneReferenceEcef = this.Lane3.Reference.Value.ToEcef(Datum.WGS84, Geoid.EGM96);
                        vehicleMeasuringPoint3 =
                            Melmevo.Geodetics.Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0,
                                heightChannel.Value)
                                .ToEcef(Datum.WGS84, Geoid.EGM96)
                                .ToNed(ref laneReference, ref laneReferenceEcef);
                    }

                    #endregion

                    // Starts at -1 and is incremented at the top of each pass, so it equals the
                    // point's position in measurementPoints and selects the matching LaneDeparture
                    // and VehicleSeparation.
                    var getLocationIndex = -1;
                    // Running minimum over all points and all lanes for this sample; it feeds the
                    // "p_s_range" channel.
                    var minimumDistance = double.MaxValue;
                    foreach (var measuringPoint in this.measurementPoints)
                    {
                        getLocationIndex++;
                        #region get datain and range result
                        /*************** Calculation to generate results for LaneDeparture Channels.  ***************/
                        ILaneDepartureResult data1 = null;
                        // Each GetData call receives the vehicle position in that lane's frame, a
                        // single offset point built from the measurement point's X and Y offsets,
                        // and the lane's own ApplySmoothAndSpeedFilter setting.
                        if (laneDepartures1.Count != 0)
                        {
                            var generatedLaneDeparture = laneDepartures1[getLocationIndex];
                            var measurePoint1 = vehicleMeasuringPoint;
                            data1 = generatedLaneDeparture.GetData(measurePoint1, new List<Point> { new Point(measuringPoint.XOffset, measuringPoint.YOffset) }, speedChannel.Value, distanceChannel.Value, bestHeadingValue, headingValue, LaneSeperationCalculationMode.Both, this.Lane1.ApplySmoothAndSpeedFilter);
                        }

                        ILaneDepartureResult data2 = null;
                        if (laneDepartures2.Count != 0)
                        {
                            var generatedLaneDeparture = laneDepartures2[getLocationIndex];
                            var measurePoint2 = vehicleMeasuringPoint2;
                            data2 = generatedLaneDeparture.GetData(measurePoint2, new List<Point> { new Point(measuringPoint.XOffset, measuringPoint.YOffset) }, speedChannel.Value, distanceChannel.Value, bestHeadingValue, headingValue, LaneSeperationCalculationMode.Both, this.Lane2.ApplySmoothAndSpeedFilter);
                        }

                        ILaneDepartureResult data3 = null;
                        if (laneDepartures3.Count != 0)
                        {
                            var generatedLaneDeparture = laneDepartures3[getLocationIndex];
                            var measurePoint3 = vehicleMeasuringPoint3;
                            data3 = generatedLaneDeparture.GetData(measurePoint3, new List<Point> { new Point(measuringPoint.XOffset, measuringPoint.YOffset) }, speedChannel.Value, distanceChannel.Value, bestHeadingValue, headingValue, LaneSeperationCalculationMode.Both, this.Lane3.ApplySmoothAndSpeedFilter);
                        }
                        #endregion
                        IVehicleSeparationResult data4 = null;
                        IVehicleSeparationResult data5 = null;
                        /*************** Calculation to generate results for VehicleSeparation Channels.  ***************/
                        if (this.EntrancePointsChannelsRequired && this.HasAllLanes)
                        {
                            // Entrance ranges use the two entrance points' latitude and longitude
                            // as static points named e1 and e2, with one separation object per
                            // point and entrance.
                            var generatedVehicleSepration = vehicleSeparations1[getLocationIndex];
                            var sample1 = sample;
                            var startPoint1 = new Libraries.Adas.StaticPoint("e1");
                            startPoint1.Latitude = (double)this.entrancePoints[0].LatitudeValue;
                            startPoint1.Longitude = (double)this.entrancePoints[0].LongitudeValue;
                            data4 = generatedVehicleSepration.GetData(sample1, new List<Point> { new Point(measuringPoint.XOffset, measuringPoint.YOffset) }, startPoint1);

                            var generatedVehicleSepration2 = vehicleSeparations2[getLocationIndex];
                            var sample2 = sample;
                            var startPoint2 = new Libraries.Adas.StaticPoint("e2");
                            startPoint2.Latitude = (double)this.entrancePoints[1].LatitudeValue;
                            startPoint2.Longitude = (double)this.entrancePoints[1].LongitudeValue;
                            data5 = generatedVehicleSepration2.GetData(sample2, new List<Point> { new Point(measuringPoint.XOffset, measuringPoint.YOffset) }, startPoint2);
                        }
                        /*************** Use results to update the data file channels.  ***************/
                        var dataDistance1 = data1 == null ? double.MaxValue : data1.Distance;
                        // A lane without a result counts as double.MaxValue so that it never wins
                        // a minimum; for example, distances of 1.2, none and 0.8 give 0.8.
                        var dataDistance2 = data2 == null ? double.MaxValue : data2.Distance;
                        var dataDistance3 = data3 == null ? double.MaxValue : data3.Distance;

                        // If no lane produced a result for any point, the minimum stays
                        // double.MaxValue.
                        minimumDistance = Math.Min(minimumDistance, Math.Min(Math.Min(dataDistance1, dataDistance2), dataDistance3));

                        // Rebuilt for each point with the same format UpdateOutgoingData used; for
                        // example, counter 3 gives "p3_s1_range".
                        var sideChannel1Name = string.Format(RangeChannelNameFormat, "p" + measuringPoint.Counter.ToString(), "s1");
                        var sideChannel2Name = string.Format(RangeChannelNameFormat, "p" + measuringPoint.Counter.ToString(), "s2");
                        var sideChannel3Name = string.Format(RangeChannelNameFormat, "p" + measuringPoint.Counter.ToString(), "s3");
                        var nearestSideChannelName = string.Format(RangeChannelNameFormat, "p" + measuringPoint.Counter.ToString(), "s");
                        var entranceChannel1Name = string.Format(RangeChannelNameFormat, "p" + measuringPoint.Counter.ToString(), "e1");
                        var entranceChannel2Name = string.Format(RangeChannelNameFormat, "p" + measuringPoint.Counter.ToString(), "e2");

                        double? getResult = null;
                        // Only selected channels are written. A name that is not one of this
                        // point's six is skipped by continue, including other points' channels and
                        // "p_s_range"; every matching branch assigns getResult before the write.
                        foreach (var channelToCreate in this.AutoParkingChannels)
                        {
                            if (channelToCreate.Selected)
                            {
                                if (channelToCreate.Name == sideChannel1Name)
                                {
                                    // A side channel selection exists only if its lane existed
                                    // when UpdateOutgoingData last ran, which is also the case in
                                    // which data1 is set above.
                                    getResult = data1.Distance;
                                }
                                else if (channelToCreate.Name == sideChannel2Name)
                                {
                                    getResult = data2.Distance;
                                }
                                else if (channelToCreate.Name == sideChannel3Name)
                                {
                                    getResult = data3.Distance;
                                }
                                else if (channelToCreate.Name == nearestSideChannelName)
                                {
                                    // Nearest-side value for this point alone, with missing lanes
                                    // counted as double.MaxValue.
                                    var dataDistance1_ = data1 == null ? double.MaxValue : data1.Distance;
                                    var dataDistance2_ = data2 == null ? double.MaxValue : data2.Distance;
                                    var dataDistance3_ = data3 == null ? double.MaxValue : data3.Distance;

                                    getResult = Math.Min(Math.Min(dataDistance1_, dataDistance2_), dataDistance3_);
                                }
                                else if (channelToCreate.Name == entranceChannel1Name)
                                {
                                    // Entrance selections exist only when entrance channels were
                                    // required with all three lanes, the same condition under
                                    // which data4 and data5 are set.
                                    getResult = data4.Range.Range;
                                }
                                else if (channelToCreate.Name == entranceChannel2Name)
                                {
                                    getResult = data5.Range.Range;
                                }
                                else
                                {
                                    continue;
                                }

                                // Channels are written under EffectiveName while matching uses
                                // Name, so the output name can differ from the "pN_..._range" key.
                                var getCreatedChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == channelToCreate.EffectiveName);
                                if (getCreatedChannel == null)
                                {
                                    // A missing channel is added with 0.0 when there is no result;
                                    // an existing one is overwritten only when there is a result.
                                    getCreatedChannel = new MelmevoChannel(channelToCreate.EffectiveName, getResult == null ? 0.0 : getResult.Value, channelToCreate.Units);
                                    sample.CanChannels.Channels.Add(getCreatedChannel);
                                }
                                else
                                {
                                    if (getResult != null)
                                    {
                                        getCreatedChannel.Value = getResult.Value;
                                    }
                                }
                            }
                        }
                    }

                    // After all points, the combined minimum is written once in metres if its
                    // selection is chosen; for example, with p1 at 0.9 m and p2 at 0.4 m the value
                    // written is 0.4.
                    if (this.AutoParkingChannels.Any(delegate(ChannelSelection c) { return c.Name == targetChannelNameForAnySideAnyPoint && c.Selected; }))
                    {
                        var minimumSelection = this.AutoParkingChannels.First(delegate(ChannelSelection c) { return c.Name == targetChannelNameForAnySideAnyPoint && c.Selected; });
                        var newChannel = sample.CanChannels.Channels.Find(delegate (MelmevoChannel c) { return c.Name == minimumSelection.EffectiveName; });
                        if (newChannel == null)
                        {
                            newChannel = new MelmevoChannel(minimumSelection.EffectiveName, minimumDistance, "m");
                            sample.CanChannels.Channels.Add(newChannel);
                        }
                        else
                        {
                            newChannel.Value = minimumDistance;
                        }
                    }

                    // Removes the Distance channel this method generated, so that only the range
                    // channels are added to the output.
                    if (newHeadingChannelRequired && distanceChannel != null)
                    {
                        sample.CanChannels.Channels.Remove(distanceChannel);
                    }

                    yield return sample;
                }
            }
            else
            {
                // Nothing to calculate, so the samples are yielded unchanged.
                foreach (var sample in data)
                {
                    yield return sample;
                }
            }
        }

        /// <summary>
        /// Adds the calculated distance channel.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="incomingData">The incoming data.</param>
        /// <param name="additionalFilesUsed">The additional files used.</param>
        /// <returns>The IEnumerable Sample.</returns>
        private IEnumerable<Sample> AddCalculatedDistanceChannel(IEnumerable<Sample> data, Details incomingData, AdditionalFileInformations additionalFilesUsed)
        {
            // Obtains another plugin implementing IStandardCalculatedChannels, selects its
            // Distance channel if it offers one, and returns that plugin's output stream. The cast
            // requires the plugin to derive from VBoxFileProcessorPluginBase.
            IStandardCalculatedChannels newHeadingCalculator = this.GetAnotherPlugin<IStandardCalculatedChannels>(incomingData);
            ChannelSelection newHeadingSelection = newHeadingCalculator.CalculatedChannels.FirstOrDefault(c => c.Name == DistanceChannelName);
            if (newHeadingSelection != null)
            {
                newHeadingSelection.Selected = true;
            }

            return ((VBoxFileProcessorPluginBase)newHeadingCalculator).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Applies the windows smooth filter.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="channelToFilter">The channel filter selection.</param>
        /// <param name="incomingData">The incoming data.</param>
        /// <param name="smoothingLevel">The smoothing level.</param>
        /// <param name="additionalFilesUsed">The additional files used.</param>
        /// <returns>The IEnumerable Sample.</returns>
        private IEnumerable<Sample> ApplyWindowsSmoothFilter(IEnumerable<Sample> data, ChannelSelection channelToFilter, Details incomingData, int smoothingLevel, AdditionalFileInformations additionalFilesUsed)
        {
            // Configures another plugin implementing IWindowSmoothPlugin to smooth the given
            // channel at the given level, with Overwrite and TrueHeadingCalculationsAsBearing set,
            // and returns its output stream. The same cast requirement applies.
            IWindowSmoothPlugin windowSmoothProvider = this.GetAnotherPlugin<IWindowSmoothPlugin>(incomingData);
            windowSmoothProvider.SmoothLevel = smoothingLevel;
            windowSmoothProvider.SmoothChannel = channelToFilter;
            windowSmoothProvider.Overwrite = true;
            windowSmoothProvider.TrueHeadingCalculationsAsBearing = true;

            return ((VBoxFileProcessorPluginBase)windowSmoothProvider).DoWork(incomingData, data, additionalFilesUsed);
        }

        /// <summary>
        /// Names of the additional channels available in the incoming data, refreshed by
        /// UpdateOutgoingData except when the update comes from this plugin's own changes.
        /// </summary>
        public ReadOnlyCollection<string> IncomingAdditionalChannels
        {
            get { return this.incomingAdditionalChannels; }
        }

        /// <summary>
        /// Localised names of the available standard channels, refreshed under the same rule as the
        /// additional channels.
        /// </summary>
        public ReadOnlyCollection<string> IncomingStandardChannels
        {
            get { return this.incomingStandardChannels; }
        }

        /// <summary>
        /// Gets the auto AutoParkingChannels to export.
        /// </summary>
        /// <value>
        /// The auto parking channels.
        /// </value>
        public ChannelSelections AutoParkingChannels
        {
            // Replaced as a whole by UpdateOutgoingData; DoWork reads it for every sample to
            // decide which channels to write.
            get
            {
                return this.autoParkingChannels;
            }
        }

        /// <summary>
        /// Gets the selections changed.
        /// </summary>
        /// <value>
        /// The selections changed.
        /// </value>
        public Action SelectionsChanged
        {
            get
            {
                return this.selectionsChanged;
            }

            // The setter raises PropertyChanged for this property on every set, even when the
            // value is unchanged.
            set
            {
                this.selectionsChanged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the put duplicate channel name.
        /// </summary>
        /// <value>
        /// The put duplicate channel name.
        /// </value>
        public string DuplicateChannelName
        {
            get
            {
                return this.duplicateChannelName;
            }

            // A non-empty value makes the whole-object Validate check return its error string.
            set
            {
                this.duplicateChannelName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the true heading smoothing level.
        /// </summary>
        /// <value>
        /// The true heading smoothing level.
        /// </value>
        public int TrueHeadingSmoothingLevel
        {
            get
            {
                return this.trueHeadingSmoothingLevel;
            }

            // Raises a change only when the value differs; a value of zero turns heading smoothing
            // off in DoWork. This setter does not call OutgoingDataChanged.
            set
            {
                if (this.trueHeadingSmoothingLevel != value)
                {
                    this.trueHeadingSmoothingLevel = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the fixed centre measurement point.
        /// </summary>
        /// <value>
        /// The fixed centre measurement point.
        /// </value>
        public Melmevo.DataSource.LocalTangentPlane? FixedCentreMeasurementPoint
        {
            get
            {
                return this.fixedCentreMeasurementPoint;
            }

            set
            {
                // Uses nullable comparison, so setting null over null counts as equal and raises
                // nothing.
                if (this.fixedCentreMeasurementPoint != value)
                {
                    this.fixedCentreMeasurementPoint = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the measurement points.
        /// </summary>
        /// <value>
        /// The measurement points.
        /// </value>
        public ObservableCollection<MeasurementPoint> MeasurementPoints
        {
            // Adding to or removing from this collection renumbers the points, redraws and updates
            // the channels through measurementPoints_CollectionChanged.
            get { return this.measurementPoints; }
        }

        public ObservableCollection<MeasurementPoint> EntrancePoints
        {
            get { return this.entrancePoints; }
        }

        /// <summary>
        /// Gets the measurement point drawings.
        /// </summary>
        /// <value>
        /// The measurement point drawings.
        /// </value>
        public List<DrawingBoardPoint> MeasurementPointDrawings
        {
            get { return this.measurementPointDrawings; }
        }

        public List<DrawingBoardPoint> EntrancePointDrawings
        {
            get { return this.entrancePointDrawings; }
        }

        public List<DrawingBoardPolyline> Lanes
        {
            get { return this.lanes; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has lanes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has lanes; otherwise, <c>false</c>.
        /// </value>
        public bool HasLanes
        {
            // Counts drawn lanes, so a lane that exists but is not Ready does not count.
            get
            {
                return this.lanes != null && this.lanes.Count != 0;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance has all lanes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has all lanes; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllLanes
        {
            get
            {
                // True only when all three lanes were Ready at the last RefreshMapPoints, because
                // it reads the drawing list rather than the lane fields.
                return this.lanes != null && this.lanes.Count == 3;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has measurement points.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has measurement points; otherwise, <c>false</c>.
        /// </value>
        public bool HasMeasurementPoints
        {
            get
            {
                return this.measurementPointDrawings != null && this.measurementPointDrawings.Count > 1;
            }
        }

        /// <summary>
        /// Gets or sets the refresh drawing board command.
        /// </summary>
        /// <value>
        /// The refresh drawing board command.
        /// </value>
        public MelmevoCommand RefreshDrawingBoardCommand { get; set; }

        /// <summary>
        /// Gets or sets the refresh measurement point drawing board command.
        /// </summary>
        /// <value>
        /// The refresh measurement point drawing board command.
        /// </value>
        public MelmevoCommand RefreshMeasurementPointDrawingBoardCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [entrance points channels required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [entrance points channels required]; otherwise, <c>false</c>.
        /// </value>
        public bool EntrancePointsChannelsRequired
        {
            get
            {
                return this.entrancePointsChannelsRequired;
            }

            set
            {
                // Unlike the other channel flags, this one also redraws, because RefreshMapPoints
                // computes or resets the entrance points depending on it.
                if (this.entrancePointsChannelsRequired != value)
                {
                    this.entrancePointsChannelsRequired = value;
                    this.OnPropertyChanged();
                    this.RefreshMapPoints();
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [all side channels required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [all side channels required]; otherwise, <c>false</c>.
        /// </value>
        public bool AllSideChannelsRequired
        {
            get
            {
                return this.allSideChannelsRequired;
            }

            set
            {
                // Changes which side channels UpdateOutgoingData offers; no redraw is needed.
                if (this.allSideChannelsRequired != value)
                {
                    this.allSideChannelsRequired = value;
                    this.OnPropertyChanged();
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [minimum distance channel required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [minimum distance channel required]; otherwise, <c>false</c>.
        /// </value>
        public bool MinimumDistanceChannelRequired
        {
            get
            {
                return this.minimumDistanceChannelRequired;
            }

            set
            {
                // Controls whether the combined "p_s_range" channel is offered.
                if (this.minimumDistanceChannelRequired != value)
                {
                    this.minimumDistanceChannelRequired = value;
                    this.OnPropertyChanged();
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [nearest side channel required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [nearest side channel required]; otherwise, <c>false</c>.
        /// </value>
        public bool NearestSideChannelRequired
        {
            get
            {
                return this.nearestSideChannelRequired;
            }

            set
            {
                // Controls whether the per-point nearest-side channels, such as "p1_s_range", are
                // offered.
                if (this.nearestSideChannelRequired != value)
                {
                    this.nearestSideChannelRequired = value;
                    this.OnPropertyChanged();
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets the lane1.
        /// </summary>
        /// <value>
        /// The lane1.
        /// </value>
        public Lane Lane1
        {
            // Read-only; the lane slots change only through LoadLaneFile, ClearLaneFile and
            // OnDeserialized, each of which raises the matching notification.
            get { return this.lane1; }
        }

        /// <summary>
        /// Gets the lane2.
        /// </summary>
        /// <value>
        /// The lane2.
        /// </value>
        public Lane Lane2
        {
            get { return this.lane2; }
        }

        /// <summary>
        /// Gets the lane3.
        /// </summary>
        /// <value>
        /// The lane3.
        /// </value>
        public Lane Lane3
        {
            get { return this.lane3; }
        }

        /// <summary>
        /// Tests the channel selection changed.
        /// </summary>
        public void TestChannelSelectionChanged()
        {
            // Invokes the same callback that UpdateOutgoingData installs as SelectionsChanged.
            this.ChannelSelectionChanged();
        }

        /// <summary>
        /// Channels the selection changed.
        /// </summary>
        private void ChannelSelectionChanged()
        {
            // Installed as SelectionsChanged after each rebuild, so any selection change becomes
            // an outgoing data update.
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Adds the automatic parking channel.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="name">The name.</param>
        /// <param name="unit">The units.</param>
        private void AddAutoParkingChannel(ChannelSelections target, string name, string unit)
        {
            // Matches by Name. A new selection starts selected with the given units. An existing
            // one keeps its Selected state and units and is only marked as not coming from
            // persistence, which allows UpdateOutgoingData to publish it.
            var existing = target.Where((c) => c.Name == name).FirstOrDefault();
            if (existing == null)
            {
                existing = new ChannelSelection(name, unit);
                existing.Selected = true;
                target.Add(existing);
            }
            else
            {
                existing.IsComingFromPersistence = false; //// So we know it won't matter if items are not selected - as this list change, we need the changed event to hit and update the settings
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the measurementPoints control.
        /// <para>Implementation of <see cref="NotifyCollectionChangedEventHandler"/></para>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void measurementPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Renumbers every point from 1 after any change, so the counters stay contiguous and
            // follow list order; for example, removing the first of three points turns p2 and p3
            // into p1 and p2.
            int counter = 1;
            foreach (var item in this.MeasurementPoints)
            {
                item.Counter = counter;
                counter++;
            }

            // Both a redraw and a channel update follow, since the point names and count drive
            // both the drawings and the range channel names.
            this.RefreshMapPoints();
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Refreshes the map points.
        /// </summary>
        private void RefreshMapPoints()
        {
            // Recomputes the entrance points, then builds the three drawing lists from scratch,
            // swaps them in and raises notifications for them and the derived flags. Finally it
            // runs the two refresh commands if they have been set.
            Melmevo.DataSource.LocalTangentPlane? entrancePoint1 = null;
            Melmevo.DataSource.LocalTangentPlane? entrancePoint2 = null;
            Melmevo.DataSource.Geodetic reference1 = null;
            Melmevo.DataSource.Geodetic reference2 = null;

            // HasAllLanes reads the lanes list from the previous refresh, because that list is
            // replaced only further down; DetermineEntrancePoints also requires all three lanes to
            // be Ready.
            if (this.entrancePointsChannelsRequired && this.HasAllLanes)
            {
                DetermineEntrancePoints(this.Lane1, this.Lane2, this.lane3, out entrancePoint1, out entrancePoint2, out reference1, out reference2);
            }

            // entrancePoints must hold at least two items here, which Initialize ensures. A found
            // point's East and North go into the X and Y offsets together with its lane reference;
            // otherwise the point is reset.
            if (entrancePoint1.HasValue)
            {
                this.entrancePoints[0].XOffset = entrancePoint1.Value.East;
                this.entrancePoints[0].YOffset = entrancePoint1.Value.North;
                this.entrancePoints[0].Reference = reference1;
            }
            else
            {
                this.entrancePoints[0].Reset();
            }

            if (entrancePoint2.HasValue)
            {
                this.entrancePoints[1].XOffset = entrancePoint2.Value.East;
                this.entrancePoints[1].YOffset = entrancePoint2.Value.North;
                this.entrancePoints[1].Reference = reference2;
            }
            else
            {
                this.entrancePoints[1].Reset();
            }

            var tmpLanes = new List<DrawingBoardPolyline>();
            var tmpMesurementPoints = new List<DrawingBoardPoint>();
            var tmpEntrancePoints = new List<DrawingBoardPoint>();

            // Only Ready lanes are drawn, named l1 to l3 after their slot, with each lane's points
            // placed in that lane's own reference frame.
            if (this.Lane1 != null && this.Lane1.Ready)
            {
                tmpLanes.Add(new DrawingBoardPolyline("l1", this.Lane1.LaneBrush, this.Lane1.Thickness, this.Lane1.Dashed, this.Lane1.Points.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(null, c, null), default(InterpolatableTime))).ToList(), this.Lane1.Reference.Value, false, false, false, null, null, false, null, null, true));
            }

            if (this.Lane2 != null && this.Lane2.Ready)
            {
                tmpLanes.Add(new DrawingBoardPolyline("l2", this.Lane2.LaneBrush, this.Lane2.Thickness, this.Lane2.Dashed, this.Lane2.Points.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(null, c, null), default(InterpolatableTime))).ToList(), this.Lane2.Reference.Value, false, false, false, null, null, false, null, null, true));
            }

            if (this.Lane3 != null && this.Lane3.Ready)
            {
                tmpLanes.Add(new DrawingBoardPolyline("l3", this.Lane3.LaneBrush, this.Lane3.Thickness, this.Lane3.Dashed, this.Lane3.Points.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(null, c, null), default(InterpolatableTime))).ToList(), this.Lane3.Reference.Value, false, false, false, null, null, false, null, null, true));
            }

            if (this.entrancePoints != null)
            {
                foreach (var point in this.entrancePoints)
                {
                    // Drawn only when ValueSet is true, named "e" plus the counter, at the
                    // entrance point's own reference. The stored Y and X offsets are passed back
                    // in reverse order to how they were taken from the entrance point's East and
                    // North.
                    if (point.ValueSet)
                    {
                        var name = "e" + point.Counter.ToString();
                        var xy = new Melmevo.Geodetics.LocalTangentPlane(point.YOffset, point.XOffset, 0);
                        var reference = point.Reference.ToNewGeodetic().Value;

                        var mPoint = new DrawingBoardPoint(name, xy, reference, new SolidColorBrush(point.Colour), 2);
                        tmpEntrancePoints.Add(mPoint);
                    }
                }
            }

            // Measurement points are drawn relative to a zero geodetic reference, with the antenna
            // as a larger black marker at the origin and always first in the list.
            var zero = Melmevo.DataSource.Geodetic.FromDegrees(0.0, 0.0, 0.0);
            var antennaPosition = new DrawingBoardPoint(Properties.Resources.Antenna, new Melmevo.Geodetics.LocalTangentPlane(0, 0, 0), zero.ToNewGeodetic().Value, new SolidColorBrush(Colors.Black), 3.0);
            tmpMesurementPoints.Add(antennaPosition);

            if (this.measurementPoints != null)
            {
                foreach (var point in this.measurementPoints)
                {
                    var name = "p" + point.Counter.ToString();
                    // The Y offset is negated and placed first, with X second; for example,
                    // XOffset 1.5 and YOffset 0.8 give (-0.8, 1.5, 0).
                    var xy = new Melmevo.Geodetics.LocalTangentPlane(-point.YOffset, point.XOffset, 0);
                    var reference = zero.ToNewGeodetic().Value;

                    var mPoint = new DrawingBoardPoint(name, xy, reference, new SolidColorBrush(point.Colour), 2);
                    tmpMesurementPoints.Add(mPoint);
                }
            }

            // The lists are swapped in only after all of them are complete, and then notifications
            // go out for the lists and the three flags derived from them.
            this.lanes = tmpLanes;
            this.measurementPointDrawings = tmpMesurementPoints;
            this.entrancePointDrawings = tmpEntrancePoints;
            this.OnPropertyChanged("Lanes");
            this.OnPropertyChanged("MeasurementPointDrawings");
            this.OnPropertyChanged("EntrancePointDrawings");
            this.OnPropertyChanged("HasLanes");
            this.OnPropertyChanged("HasAllLanes");
            this.OnPropertyChanged("HasMeasurementPoints");

            // Both commands are optional and run after the swap, so they see the new drawings.
            if (this.RefreshDrawingBoardCommand != null)
            {
                this.RefreshDrawingBoardCommand.Execute(null);
            }

            if (this.RefreshMeasurementPointDrawingBoardCommand != null)
            {
                this.RefreshMeasurementPointDrawingBoardCommand.Execute(null);
            }
        }

        /// <summary>
        /// Determines the entrance points.
        /// </summary>
        /// <param name="side1">The side1.</param>
        /// <param name="side2">The side2.</param>
        /// <param name="side3">The side3.</param>
        /// <param name="entrancePoint1">The entrance point1.</param>
        /// <param name="entrancePoint2">The entrance point2.</param>
        /// <param name="reference1">The reference1.</param>
        /// <param name="reference2">The reference2.</param>
        private void DetermineEntrancePoints(Lane side1, Lane side2, Lane side3, out Melmevo.DataSource.LocalTangentPlane? entrancePoint1, out Melmevo.DataSource.LocalTangentPlane? entrancePoint2, out Melmevo.DataSource.Geodetic reference1, out Melmevo.DataSource.Geodetic reference2)
        {
            // The outputs default to null and stay null unless all three lanes are Ready and one
            // pair of lanes is strictly farther apart than both other pairs.
            entrancePoint1 = null;
            entrancePoint2 = null;
            reference1 = null;
            reference2 = null;

            if (side1 == null || !side1.Ready || side2 == null || !side2.Ready || side3 == null || !side3.Ready)
            {
                return;
            }

            // Minimum separation between two lanes: for each point of the first lane, the nearest
            // point of the second lane is found after converting it into the first lane's frame,
            // and the smallest of those distances is kept. The cost grows with the product of the
            // two point counts.
            var distanceSide1S1To2 = side1.Definition.Data.Min(d => side2.Definition.Data.Min(c => c.ToEcef2(side2.Definition.Reference).ToNed(side1.Definition.Reference.ToEcef2()).DistanceFrom(d)));
            var distanceSide1S1To3 = side1.Definition.Data.Min(d => side3.Definition.Data.Min(c => c.ToEcef2(side3.Definition.Reference).ToNed(side1.Definition.Reference.ToEcef2()).DistanceFrom(d)));
            // The third value is the separation between lanes 2 and 3.
            var distanceSide1S2To2 = side2.Definition.Data.Min(d => side3.Definition.Data.Min(c => c.ToEcef2(side3.Definition.Reference).ToNed(side2.Definition.Reference.ToEcef2()).DistanceFrom(d)));

            // The pair with the largest separation is taken as the two sides around the entrance,
            // and the remaining lane is used to judge their ends. For example, separations of 2.5
            // m for lanes 1 and 2 and 0.1 m for both other pairs select lanes 1 and 2, measured
            // against lane 3. Equal largest values match no branch.
            if (distanceSide1S1To2 > distanceSide1S1To3 && distanceSide1S1To2 > distanceSide1S2To2)
            {
                // Only the first and last points of a side are candidates; the one farther from
                // the third lane becomes that side's entrance point.
                var side1S1P1 = side1.Definition.Data.FirstOrDefault();
                var side1S1P2 = side1.Definition.Data.LastOrDefault();

                var distanceSide1S2S1 = side3.Definition.Data.Min(c => c.ToEcef2(side3.Definition.Reference).ToNed(side1.Definition.Reference.ToEcef2()).DistanceFrom(side1S1P1));
                var distanceSide1S2S2 = side3.Definition.Data.Min(c => c.ToEcef2(side3.Definition.Reference).ToNed(side1.Definition.Reference.ToEcef2()).DistanceFrom(side1S1P2));

                // The chosen point stays in its own lane's local frame, so that lane's reference
                // is returned with it.
                reference1 = side1.Definition.Reference;
                // For example, if the first point is 3.0 m and the last is 0.2 m from lane 3, the
                // first point is chosen; on a tie the last point is taken.
                if (distanceSide1S2S1 > distanceSide1S2S2)
                {
                    entrancePoint1 = side1S1P1;
                }
                else
                {
                    entrancePoint1 = side1S1P2;
                }

                var side2S1P1 = side2.Definition.Data.FirstOrDefault();
                var side2S1P2 = side2.Definition.Data.LastOrDefault();

                var distanceSide2S2S1 = side3.Definition.Data.Min(c => c.ToEcef2(side3.Definition.Reference).ToNed(side2.Definition.Reference.ToEcef2()).DistanceFrom(side2S1P1));
                var distanceSide2S2S2 = side3.Definition.Data.Min(c => c.ToEcef2(side3.Definition.Reference).ToNed(side2.Definition.Reference.ToEcef2()).DistanceFrom(side2S1P2));

                reference2 = side2.Definition.Reference;
                if (distanceSide2S2S1 > distanceSide2S2S2)
                {
                    entrancePoint2 = side2S1P1;
                }
                else
                {
                    entrancePoint2 = side2S1P2;
                }
            }
            else if (distanceSide1S1To3 > distanceSide1S1To2 && distanceSide1S1To3 > distanceSide1S2To2)
            {
                // Lanes 1 and 3 are the widest pair here; each one's entrance point is the end
                // farther from lane 2.
                var side1S1P1 = side1.Definition.Data.FirstOrDefault();
                var side1S1P2 = side1.Definition.Data.LastOrDefault();

                var distanceSide1S2S1 = side2.Definition.Data.Min(c => c.ToEcef2(side2.Definition.Reference).ToNed(side1.Definition.Reference.ToEcef2()).DistanceFrom(side1S1P1));
                var distanceSide1S2S2 = side2.Definition.Data.Min(c => c.ToEcef2(side2.Definition.Reference).ToNed(side1.Definition.Reference.ToEcef2()).DistanceFrom(side1S1P2));

                reference1 = side1.Definition.Reference;
                if (distanceSide1S2S1 > distanceSide1S2S2)
                {
                    entrancePoint1 = side1S1P1;
                }
                else
                {
                    entrancePoint1 = side1S1P2;
                }

                var side3S1P1 = side3.Definition.Data.FirstOrDefault();
                var side3S1P2 = side3.Definition.Data.LastOrDefault();

                var distanceSide3S2S1 = side2.Definition.Data.Min(c => c.ToEcef2(side2.Definition.Reference).ToNed(side3.Definition.Reference.ToEcef2()).DistanceFrom(side3S1P1));
                var distanceSide3S2S2 = side2.Definition.Data.Min(c => c.ToEcef2(side2.Definition.Reference).ToNed(side3.Definition.Reference.ToEcef2()).DistanceFrom(side3S1P2));

                reference2 = side3.Definition.Reference;
                if (distanceSide3S2S1 > distanceSide3S2S2)
                {
                    entrancePoint2 = side3S1P1;
                }
                else
                {
                    entrancePoint2 = side3S1P2;
                }
            }
            else if (distanceSide1S2To2 > distanceSide1S1To2 && distanceSide1S2To2 > distanceSide1S1To3)
            {
                // Lanes 2 and 3 are the widest pair here; their ends are measured against lane 1,
                // and lane 2's point and reference are returned as the first entrance.
                var side2S1P1 = side2.Definition.Data.FirstOrDefault();
                var side2S1P2 = side2.Definition.Data.LastOrDefault();

                var distanceSide1S2S1 = side1.Definition.Data.Min(c => c.ToEcef2(side1.Definition.Reference).ToNed(side2.Definition.Reference.ToEcef2()).DistanceFrom(side2S1P1));
                var distanceSide1S2S2 = side1.Definition.Data.Min(c => c.ToEcef2(side1.Definition.Reference).ToNed(side2.Definition.Reference.ToEcef2()).DistanceFrom(side2S1P2));

                reference1 = side2.Definition.Reference;
                if (distanceSide1S2S1 > distanceSide1S2S2)
                {
                    entrancePoint1 = side2S1P1;
                }
                else
                {
                    entrancePoint1 = side2S1P2;
                }

                var side3S1P1 = side3.Definition.Data.FirstOrDefault();
                var side3S1P2 = side3.Definition.Data.LastOrDefault();

                var distanceSide3S2S1 = side1.Definition.Data.Min(c => c.ToEcef2(side1.Definition.Reference).ToNed(side3.Definition.Reference.ToEcef2()).DistanceFrom(side3S1P1));
                var distanceSide3S2S2 = side1.Definition.Data.Min(c => c.ToEcef2(side1.Definition.Reference).ToNed(side3.Definition.Reference.ToEcef2()).DistanceFrom(side3S1P2));

                reference2 = side3.Definition.Reference;
                if (distanceSide3S2S1 > distanceSide3S2S2)
                {
                    entrancePoint2 = side3S1P1;
                }
                else
                {
                    entrancePoint2 = side3S1P2;
                }
            }
        }

        /// <summary>
        /// Measurements the point property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void measurementPoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Shared by measurement and entrance points. Only offset and colour changes redraw;
            // other property changes, such as Counter, are ignored.
            if (e.PropertyName == "XOffset" || e.PropertyName == "YOffset" || e.PropertyName == "Colour")
            {
                this.RefreshMapPoints();
            }
        }
    }
}
