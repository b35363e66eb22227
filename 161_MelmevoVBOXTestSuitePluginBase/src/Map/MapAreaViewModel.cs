using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// The viewmodel for the Map
    /// </summary>
    public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        private const double TrackTimeAdjustingDelta = 0.05d;
        private const double TrackTimeInitialTimePeriod = 0.05d;
        private const double TrackTimeMaxTimePeriod = 1.0d;
        private const double MaxAllowedTimeLagInSeconds = 0.5d;
        internal double trackTimePeriodInSeconds;
        internal Action<MapAreaViewModel> RefreshContextMenuAction;
        private MapTrackQueue trackingQueue;
        private DefaultColourProvider outlineColourProvider;
        internal ObservableCollection<OutlineFile> outlineFiles;
        internal Dictionary<string, XYComparisonSettings> xyComparisonSettings;
        internal bool autoAddXYCompareChannelPending;
        internal const string SubjectVehicleLabel = "sv";

        private bool loading;

        private List<string> adasInformationDrawnForSessions;

        private List<CursorDimension> vehicleDimensions;

        private SemaphoreSlim mapDrawConcurrecyController;

        private IMapPoint selectedMapPoint;

        private DateTime userClickedTime;
        #endregion

        #region Private 
        private AreaCategoryInfo mapRegionSelectedCategory;

        private List<DrawingBoardPolyline> mapPolyLines;

        private List<DrawingBoardPolyline> markerLines;

        private List<DrawingBoardPolylineRegion> mapPolyLineRegions;

        private List<DrawingBoardPolygon> mapPolygons;

        private DrawingBoardPolygon selectedPolygon;

        private AreaSettings selectedAreaSetting;

        private List<DrawingBoardPoint> mapPoints;

        private Dictionary<string, PluginLevelSessionInfo> sessions;

        private Dictionary<string, Geodetic> referenceGeodetics;

        private List<DrawingBoardPoint> newCursorLocations;

        private List<AreaCategoryInfo> mapRegionAvailableCategories = null;

        private PluginViewModelBase parent;

        private bool hasScale;

        private bool hasSatelliteView;

        private bool hasRoadView;

        private bool isActive;

        private bool drawPending;

        private bool visible;

        private PositionsChangedEventArgs positionSetWhenInvisible;

        private DrawingBoard.eLeftMouseMode mouseLeftButtonToolMode;

        internal PathFollowSettings pathFollowSettings;

        private bool defaultShowMapModeIsRoadView;

        private bool vehicleUp;

        private bool pathFollow;

        private bool centreOnVehicle;

        private DrawingBoard.eLeftMouseMode? prevLeftButtonMouseMode;

        private string centreOnSession;

        private List<MapSupport> mapSources;

        private string selectedMapSupportType;

        private MelmevoCommand mapSourceCommand;

        private bool renameMapRegion;

        private DrawingBoard.PolygonDrawn polygonDrawnAction;

        private HeatMapSettingsViewModel currentHeatMapSettings;

        private MelmevoCommand heatMapCommand;

        private bool heatMapToggled;

        private int ctttr;

        private MelmevoCommand deleteSelectedPolygonCommand;

        private MelmevoCommand deleteAllPolygonCommand;

        private MelmevoCommand swapLatLongCommand;

        private MelmevoCommand measureResultsCommand;

        private ICommand refreshMapCommand;

        private ICommand clearMeasurementCommand;

        private ICommand refreshHeatMapOnlyCommand;

        private ICommand rotateSelectedPolygonAntiClockwiseCommand;

        private ICommand rotateSelectedPolygonClockwiseCommand;

        private ICommand mapZoomDefaultCommand;

        private ICommand mapZoomInCommand;

        private ICommand mapZoomOutCommand;

        private ICommand clearTrackingPointsCommand;

        private ICommand clearMapToolTipCommand;

        private MelmevoCommand polygonPointsTransformedCommand;

        private DrawingBoardPolyline selectedGate;

        private List<RealTimePoint> trackingPoints;

        private MelmevoCommand mouseLeftButtonModeCommand;

        private MelmevoCommand pathOrOutlineCommand;

        private bool vehicleDimensionToggled;

        private MelmevoCommand pathFollowCommand;

        private MelmevoCommand vehicleStyleCommand;

        private MelmevoCommand vehicleDimensionCommand;

        private MelmevoCommand changePolygonCategoryCommand;

        private Dictionary<string, DateTime?> trackTimePeriodsModifiedAt;

        private Dictionary<string, IRealTimeSmoother> yawRateFilters;

        private Dictionary<string, (double, double)?> previousTimeAndHeading;

        private Dictionary<string, CursorDimension> trackingDimensions;

        internal bool trackingDimesnionChanged;

        private Dictionary<string, Geodetic?> previousTrackingLocations;

        private Dictionary<string, double?> previousTrackingBestHeadings;

        private DateTime lastDrawnDateTimeWhileRePlaying;

        private bool noRegionDrawing;

        private const string PointFileMarker = "PointFile";

        private bool satelliteViewEnabledPreviously;

        private bool roadViewEnabledPreviously;
        #endregion
        #region Protected or internal
        /// <summary>
        /// Gets or sets the colour used for the compare reference
        /// </summary>
        public Color CompareReferenceColour { get; set; } = Colors.Magenta;

        /// <summary>
        /// Creates an instance of MapAreaViewModel
        /// </summary>
        /// <param name="sessions">Dictionary of sessions, key is sessionkey, value is datasource</param>
        /// <param name="parent">plugin's view model</param>
        public MapAreaViewModel(Dictionary<string, PluginLevelSessionInfo> sessions, PluginViewModelBase parent)
        {
            // A stored map source is only taken over when it is not empty. Otherwise
            // selectedMapSupportType keeps its default value.
            if (!string.IsNullOrEmpty(UserLevelSettingsForAllPlugins.Settings.MapSource))
            {
                this.selectedMapSupportType = UserLevelSettingsForAllPlugins.Settings.MapSource;
            }

            this.defaultShowMapModeIsRoadView = false;
            // If there is no parent window view model, the default view stays aerial.
            if (parent?.ParentWindowViewModel?.DefaultShowMapModeIsRoadView == true)
            {
                this.defaultShowMapModeIsRoadView = true;
            }

            this.sessions = sessions;
            this.parent = parent;
            this.InitialiseOnlineProcessingQueueIfRequired();
            referenceGeodetics = new Dictionary<string, Geodetic>();

            // Areas saved in the settings are shown unselected at start-up. Only a freshly drawn
            // polygon is selected by default.
            if (parent.MySetting != null && parent.MySetting.Areas != null)
            {
                foreach (AreaSettings area in parent.MySetting.Areas)
                {
                    this.AddArea(area, false);
                }
            }

            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, this.CultureManager_UICultureChanged);
            WeakReferenceMessenger.Default.Register<OnlineOfflineModeChangedMessage>(this, this.OnlineOfflineModeChanged);
            WeakReferenceMessenger.Default.Register<MapDrawingLineStyleChangedMessage>(this, this.OnMapDrawingLineStyleChanged);
            WeakReferenceMessenger.Default.Register<OnlineConnectionBrokenMessage>(this, this.OnlineConnectionBrokenChanged);
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose()
        {
            // All messenger registrations made in the constructor are removed here, so a disposed
            // instance no longer receives culture or online-mode messages.
            WeakReferenceMessenger.Default.UnregisterAll(this);
            RefreshContextMenuAction = null;
            polygonDrawnAction = null;
            MakeZoomToolBarInvisible = null;
            
            // The queue is disposed only once. Setting it to null makes a repeated Dispose
            // harmless.
            if (trackingQueue != null)
            {
                trackingQueue.Dispose();
                trackingQueue = null;
            }
        }
        #endregion

        /// <summary>
        /// Event for message from UI culture changed
        /// </summary>
        /// <param name="o">sender</param>
        /// <param name="message">message</param>
        private void CultureManager_UICultureChanged(object o, UICultureChangedMessage message)
        {
            // The command tuples carry localized captions, so both properties are raised again to
            // rebuild them in the new culture.
            Extensions.Raise(this.PropertyChanged, this, "ShowMapCommands", false);
            Extensions.Raise(this.PropertyChanged, this, "SelectedShowMapCommand", false);
        }

        #region Show map
        /// <summary>
        /// Gets the show map commands
        /// </summary>
        public List<Tuple<string, string, bool, MelmevoCommand>> ShowMapCommands
        {
            get
            {
                // A new list and new command objects are created on every read. Any binding
                // therefore gets fresh captions and the current HasSatelliteView flag.
                return new List<Tuple<string, string, bool, MelmevoCommand>>()
                {
                    new Tuple<string, string, bool, MelmevoCommand>(Properties.Resources.ShowAerialImage, "..\\Images\\LocationOnMap16.png", this.HasSatelliteView, new Melmevo.Core.Win.MelmevoCommand(this.ShowSatelliteMap, this.CanShowSatelliteMap)),
                    new Tuple<string, string, bool, MelmevoCommand>(Properties.Resources.ShowRoadMap, "..\\Images\\RoadMap16.png", this.HasRoadView, new Melmevo.Core.Win.MelmevoCommand(this.ShowRoadMap, this.CanShowRoadMap)),
                };
            }
        }

        /// <summary>
        /// Gets the selected show map command
        /// </summary>
        public Tuple<string, string, string, bool, MelmevoCommand> SelectedShowMapCommand
        {
            get
            {
                // The selected command follows the last map type the user picked, not whether that
                // view is currently shown.
                if (this.defaultShowMapModeIsRoadView)
                {
                    return new Tuple<string, string, string, bool, MelmevoCommand>(Properties.Resources.ShowRoadMap, "..\\Images\\RoadMap16.png", "..\\Images\\RoadMap32.png", this.HasRoadView, new Melmevo.Core.Win.MelmevoCommand(this.ShowRoadMap, this.CanShowRoadMap));
                }
                else
                {
                    return new Tuple<string, string, string, bool, MelmevoCommand>(Properties.Resources.ShowAerialImage, "..\\Images\\LocationOnMap16.png", "..\\Images\\LocationOnMap32.png", this.HasSatelliteView, new Melmevo.Core.Win.MelmevoCommand(this.ShowSatelliteMap, this.CanShowSatelliteMap));
                }
            }
        }

        /// <summary>
        /// Event for show map command road map
        /// </summary>
        /// <param name="parameter">command parameter</param>
        private void ShowRoadMap(object parameter)
        {
            // The command toggles road view and records road as the preferred mode, whichever way
            // the toggle went.
            this.HasRoadView = !this.HasRoadView;
            this.defaultShowMapModeIsRoadView = true;
            if (this.parent.ParentWindowViewModel != null)
            {
                // The preference is also stored on the parent window, so new map areas created
                // there start in the same mode.
                this.parent.ParentWindowViewModel.DefaultShowMapModeIsRoadView = this.defaultShowMapModeIsRoadView;
            }

            Extensions.Raise(this.PropertyChanged, this, "ShowMapCommands", false);
            Extensions.Raise(this.PropertyChanged, this, "SelectedShowMapCommand", false);
        }

        /// <summary>
        /// Event to indicate road can be shown or not
        /// </summary>
        /// <param name="parameter">command parameter</param>
        /// <returns>Always true</returns>
        private bool CanShowRoadMap(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Event to indicate satellite can be shown or not
        /// </summary>
        /// <param name="parameter">command parameter</param>
        /// <returns>Always true</returns>
        private bool CanShowSatelliteMap(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Event for show selected satellite view
        /// </summary>
        /// <param name="parameter">command parameter</param>
        private void ShowSatelliteMap(object parameter)
        {
            // Like ShowRoadMap, this toggles the aerial view and records aerial as the preferred
            // mode.
            this.HasSatelliteView = !this.HasSatelliteView;
            this.defaultShowMapModeIsRoadView = false;

            if (this.parent.ParentWindowViewModel != null)
            {
                this.parent.ParentWindowViewModel.DefaultShowMapModeIsRoadView = this.defaultShowMapModeIsRoadView;
            }

            Extensions.Raise(this.PropertyChanged, this, "ShowMapCommands", false);
            Extensions.Raise(this.PropertyChanged, this, "SelectedShowMapCommand", false);
        }

        #endregion

        #region Filters and Comparisons
        /// <summary>
        /// Indicates whether vehicle outlines currently displayed contain any file that is linked to a session
        /// (in context of MultipleRunsTest, such a file is listed under Filters and Comparisons in the MA)
        /// </summary>
        public bool HasOutlineFiles
        {
            get
            {
                return (outlineFiles != null) && (outlineFiles.Count != 0);
            }
        }

        /// <summary>
        /// Indicates whether vehicle outlines currently displayed contain any file that is not linked to a session
        /// (in context of MultipleRunsTest, such a file is not listed under Filters and Comparisons but under Maps in MA
        /// with a delete button which will allow deleting those individual files rather than all of them)
        /// </summary>
        public bool HasOutlineFiles_NonSession
        {
            get
            {
                // The value is true only when at least one outline has no session key. An empty or
                // null collection gives false.
                return ((outlineFiles != null) && (outlineFiles.Count != 0)) ? outlineFiles.Any(c => string.IsNullOrEmpty(c.SessionKey)) : false;
            }
        }

        /// <summary>
        /// Indicates whether there are active Filter and Comparisons present in this test
        /// </summary>
        public bool HasActiveXYComparison
        {
            get
            {
                // Null entries are skipped, so a key mapped to null does not count as an active
                // comparison.
                return (xyComparisonSettings == null) ? false : xyComparisonSettings.Values.Any(s => (s != null) && s.IsActive);
            }
        }

        /// <summary>
        /// Gets XY Comparison settings for a specific sessions
        /// </summary>
        /// <param name="sessionKey">Session key</param>
        /// <returns>XYComparisonSettings object - null if none found or not active</returns>
        public XYComparisonSettings GetXYComparisonSettings(string sessionKey)
        {
            // A null or empty key gives null without looking up the dictionary.
            if (string.IsNullOrEmpty(sessionKey))
            {
                return null;
            }

            XYComparisonSettings settings;
            // A missing, null or inactive entry all give null, so callers only need one null
            // check.
            if ((xyComparisonSettings == null) || !xyComparisonSettings.TryGetValue(sessionKey, out settings) || (settings == null) || !settings.IsActive)
            {
                return null;
            }

            return settings;
        }

        /// <summary>
        /// Adds outline vehicle to the map
        /// </summary>
        /// <param name="file">Outline vehicle</param>
        /// <param name="refreshImmediately">If true, the map is redrawn immediately, otherwise the caller should call this object's Draw() method later
        /// to refresh the map</param>
        internal void AddOutlineFile(OutlineFile file, bool refreshImmediately = false)
        {
            // The dispatcher call is synchronous, so the file is already in the collection when
            // DrawAsync runs below. The colour is set before Add, so anything bound to the
            // collection sees the final colour.
            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                // Only files without a preset colour draw one from the provider. Preset colours
                // are never taken from it.
                if (!file.ColourPreAssigned)
                {
                    file.Colour = this.outlineColourProvider.NextDefaultColor;
                    // Command states are requeried after the colour changes, so anything whose
                    // CanExecute depends on outline colours updates.
                    CommandManager.InvalidateRequerySuggested();
                }

                outlineFiles.Add(file);
                Extensions.Raise(PropertyChanged, this, "HasOutlineFiles", false);
            }));

            if (refreshImmediately)
            {
                this.DrawAsync(true);
            }
        }

        /// <summary>
        /// Adds a map point to the map
        /// </summary>
        /// <param name="id">an identifier, normally filename</param>
        /// <param name="Caption">Caption of the point</param>
        /// <param name="XYLocation">Location of the interesting point</param>
        /// <param name="reference">The reference cooridnate</param>
        /// <param name="color">Colour to draw it</param>
        /// <param name="size">Size in case of tsingle pixel point</param>
        /// <param name="labelOffset">offset of the label</param>
        /// <remarks>Caption is displayed by default in the map</remarks>
        internal void AddMapPoint(string id, string Caption, LocalTangentPlane XYLocation, Geodetic reference, Color color, int size, System.Windows.Point? labelOffset)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                // The id is stored as ExternalTextId so that RemoveMapPoint can find the point
                // again.
                this.MapPoints.Add(new DrawingBoardPoint(Caption, XYLocation, reference, new SolidColorBrush(color), size, false, null, labelOffset, null, null, false, false, null) { ExternalTextId = id });
            }));
        }

        /// <summary>
        /// Changes outline vehicle's drawn colour
        /// </summary>
        /// <param name="file">Outline vehicle object</param>
        /// <param name="colour">System Drawing Colour object</param>
        internal void ChangeColourForOutlineFile(OutlineFile file, System.Drawing.Color colour)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                if (!file.ColourPreAssigned)
                {
                    // A colour is handed back to the provider only if the provider gave it out.
                    // Preset colours are never returned.
                    this.outlineColourProvider.ColorGivenBack = file.Colour;
                }

                file.Colour = Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
                // The file is marked as preset so that a later removal does not hand this user
                // colour back to the provider.
                file.ColourPreAssigned = true;
            }));
        }

        /// <summary>
        /// Removes an outline vehicle from the list (and the map)
        /// </summary>
        /// <param name="outlineId">Id of the outline vehicle</param>
        /// <returns>Removed outline object (or null if not found)</returns>
        internal OutlineFile RemoveOutlineFile(string outlineId)
        {
            // Ids are matched against the first outline with that Id. Null is returned and nothing
            // changes when no outline matches.
            OutlineFile file = this.outlineFiles.FirstOrDefault(c => c.Id == outlineId);
            if (file != null)
            {
                this.RemoveOutlineFile(file);
            }

            return file;
        }

        /// <summary>
        /// Removes a map point
        /// </summary>
        /// <param name="pointId">The point id in the map</param>
        internal void RemoveMapPoint(string pointId)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                // Only the first point with this external id is removed. If the id is unknown,
                // nothing happens.
                DrawingBoardPoint point = this.MapPoints.Find(c => c.ExternalTextId == pointId);
                if (point != null)
                {
                    this.MapPoints.Remove(point);
                }
            }));
        }

        /// <summary>
        /// Removes an outline vehicle from the list (and the map)
        /// </summary>
        /// <param name="file">Outline vehicle object</param>
        internal void RemoveOutlineFile(OutlineFile file)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                // Same rule as when the colour is changed: only provider-assigned colours go back
                // for reuse.
                if (!file.ColourPreAssigned)
                {
                    this.outlineColourProvider.ColorGivenBack = file.Colour;
                }

                this.outlineFiles.Remove(file);
                Extensions.Raise(this.PropertyChanged, this, "HasOutlineFiles", false);
            }));
        }
        #endregion

        #region Vehicle And Pathfollow
        /// <summary>
        /// Gets a value indicating whether gets the show vertices
        /// </summary>
        public bool ShowVertices
        {
            get { return UserLevelSettingsForAllPlugins.Settings.ShowVerticesInMap; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether vehicle up
        /// </summary>
        public bool VehicleUp
        {
            get
            {
                return this.vehicleUp;
            }

            set
            {
                if (this.vehicleUp != value)
                {
                    this.vehicleUp = value;
                    Extensions.Raise(this.PropertyChanged, this, "VehicleUp", false);
                    // Vehicle-up needs the map centred on the vehicle, so enabling it forces
                    // CentreOnVehicle on. Disabling it leaves centring as it is.
                    if (this.vehicleUp)
                    {
                        this.CentreOnVehicle = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether TargtsVisible
        /// </summary>
        public bool TargetsVisible
        {
            get { return !UserLevelSettingsForAllPlugins.Settings.HideTargetsInMap; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pathfollow
        /// </summary>
        public bool PathFollow
        {
            get
            {
                return this.pathFollow;
            }

            set
            {
                if (this.pathFollow != value)
                {
                    this.pathFollow = value;
                    Extensions.Raise(this.PropertyChanged, this, "PathFollow", false);

                    // The smoothing and heading history is cleared on every toggle. This stops a
                    // previous mode's samples from feeding the first tracking update in the new
                    // mode.
                    this.yawRateFilters.Clear();
                    this.previousTimeAndHeading.Clear();
                    this.previousTrackingLocations.Clear();
                    this.previousTrackingBestHeadings.Clear();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether centreonvehicle
        /// </summary>
        public bool CentreOnVehicle
        {
            get
            {
                return this.centreOnVehicle;
            }

            set
            {
                if (this.centreOnVehicle != value)
                {
                    this.centreOnVehicle = value;
                    Extensions.Raise(this.PropertyChanged, this, "CentreOnVehicle", false);

                    // Maintain state to notify in map
                    if (parent is MultipleRunsTestViewModel)
                    {
                        if (this.centreOnVehicle)
                        {
                            (parent as MultipleRunsTestViewModel).SelectedSessionChanged += new EventHandler(MapAreaViewModel_SelectedSessionChanged);
                        }
                        else
                        {
                            (parent as MultipleRunsTestViewModel).SelectedSessionChanged -= new EventHandler(MapAreaViewModel_SelectedSessionChanged);
                        }
                    }

                    // The session is resolved right away on toggling, instead of waiting for the
                    // next selection change. When centring is turned off, this clears
                    // CentreOnSession.
                    this.ExecuteCentreOnSession(); //On toggling the checkbox execute it
                    // CentreOnVehicle and VehicleUp are coupled. Turning centring off clears
                    // vehicle-up, and turning vehicle-up on (see the VehicleUp setter) turns
                    // centring on.
                    if (!this.centreOnVehicle)
                    {
                        this.VehicleUp = false;
                    }

                    if (this.CentreOnVehicle)
                    {
                        // The current left-button mode is remembered before switching to Pan, so
                        // turning centring off can restore it.
                        this.prevLeftButtonMouseMode = this.MouseLeftButtonToolMode;
                        this.SetLeftMouseButtonMode(DrawingBoard.eLeftMouseMode.Pan, true);
                    }
                    else
                    {
                        // The mode is restored only once. Clearing the saved value afterwards
                        // stops a later toggle from reapplying a stale mode.
                        if (this.prevLeftButtonMouseMode.HasValue)
                        {
                            this.SetLeftMouseButtonMode(this.prevLeftButtonMouseMode.Value, true);
                            this.prevLeftButtonMouseMode = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event for map area view model selected session changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void MapAreaViewModel_SelectedSessionChanged(object sender, EventArgs e)
        {
            this.ExecuteCentreOnSession();
        }

        /// <summary>
        /// Method to execute center on session
        /// </summary>
        internal void ExecuteCentreOnSession()
        {
            if (this.CentreOnVehicle)
            {
                // In online mode the first tracking point's id is used. With no tracking points,
                // CentreOnSession keeps its previous value.
                if (parent.IsInOnlineMode)
                {
                    if (TrackingPoints != null && TrackingPoints.Count > 0)
                    {
                        CentreOnSession = TrackingPoints[0].Id;
                    }
                }
                else
                {
                    this.SetCentreOnSession();
                }
            }
            else
            {
                CentreOnSession = null;
            }
        }

        /// <summary>
        /// Sets centre on session
        /// </summary>
        private void SetCentreOnSession()
        {
            // In a multiple-runs test the grid selection decides the session, and an empty or
            // missing selection clears it. Elsewhere the first active session is used, falling
            // back to the first session.
            MultipleRunsTestViewModel multiRunsTest = this.parent as MultipleRunsTestViewModel;
            if (multiRunsTest != null)
            {
                ResultGridAreaViewModel selGridSession = multiRunsTest.SelectedGridSession;
                if ((selGridSession != null) && !selGridSession.IsEmpty)
                {
                    CentreOnSession = selGridSession.SessionKey;
                }
                else
                {
                    CentreOnSession = null;
                }
            }
            else if (this.Sessions.Count > 0)
            {
                PluginLevelSessionInfo sessionInfo = this.Sessions.FirstOrDefault(c => c.IsActive);
                if (sessionInfo != null)
                {
                    CentreOnSession = sessionInfo.SessionKey;
                } 
                else
                {
                    CentreOnSession = this.Sessions[0].SessionKey;
                }
            }
            else
            {
                CentreOnSession = null;
            }
        }
        #endregion

        #region MapSource
        /// <summary>
        /// Gets or sets the center on session
        /// </summary>
        public string CentreOnSession
        {
            get
            {
                return this.centreOnSession;
            }

            set
            {
                // The change notification is raised only when the session key actually changes.
                // Setting the same key, or null again, is silent.
                if (this.centreOnSession != value)
                {
                    this.centreOnSession = value;
                    Extensions.Raise(this.PropertyChanged, this, "CentreOnSession", false);
                }
            }
        }

        /// <summary>
        /// Gets the map sources
        /// </summary>
        public List<MapSupport> MapSources
        {
            get
            {
                if (this.mapSources == null)
                {
                    // The list is built and its check marks set only on the first read. After
                    // that, OnMapSource keeps IsChecked in step itself.
                    this.mapSources = MapLayer.AvailableMapSupports.ToList();
                    this.mapSources?.ForEach(c => c.IsChecked = c.Key == this.SelectedMapSupportType);
                }

                return this.mapSources;
            }
        }

        /// <summary>
        /// Gets or sets the selected map support type
        /// </summary>
        public string SelectedMapSupportType
        {
            get
            {
                return this.selectedMapSupportType;
            }

            set
            {
                if (this.selectedMapSupportType != value)
                {
                    this.selectedMapSupportType = value;
                    Extensions.Raise(this.PropertyChanged, this, "SelectedMapSupportType", false);
                }
            }
        }

        /// <summary>
        /// Gets map source command
        /// </summary>
        public MelmevoCommand MapSourceCommand
        {
            get
            {
                if (this.mapSourceCommand == null)
                {
                    this.mapSourceCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnMapSource, this.CanMapSource);
                }

                return this.mapSourceCommand;
            }
        }

        /// <summary>
        /// Event for map source
        /// </summary>
        /// <param name="parameter">selected map source</param>
        private void OnMapSource(object parameter)
        {
            MapSupport map = parameter as MapSupport;
            if (map != null && !map.IsChecked)
            {
                this.SelectedMapSupportType = map.Key;
                // The guard above ensures map was unchecked on entry. In this pass only the chosen
                // entry becomes checked, and every other entry, including the old selection, is
                // cleared.
                this.mapSources?.ForEach(c => c.IsChecked = (c == map && !map.IsChecked));
                // The choice is written to the user-level settings, so the constructor picks it up
                // as the initial source next time.
                UserLevelSettingsForAllPlugins.Settings.MapSource = SelectedMapSupportType;
            }
        }

        /// <summary>
        /// Event to indicate whether the map source can be displayed
        /// </summary>
        /// <param name="parameter">command parameter</param>
        /// <returns>Always true</returns>
        private bool CanMapSource(object parameter)
        {
            return true;
        }
        #endregion

        #region Region Details
        /// <summary>
        /// Gets callback when a polygon is drawn in the map
        /// </summary>
        public DrawingBoard.PolygonDrawn PolygonDrawnAction
        {
            get
            {
                if (this.polygonDrawnAction == null)
                {
                    this.polygonDrawnAction = new DrawingBoard.PolygonDrawn(this.PolygonDrawn);
                }

                return this.polygonDrawnAction;
            }
        }

        /// <summary>
        /// Event to indicate a polygon is drawn
        /// </summary>
        /// <param name="points">List of points</param>
        /// <param name="reference">reference coordinate</param>
        private void PolygonDrawn(List<LocalTangentPlane> points, Geodetic reference)
        {
            // Without test settings a drawn polygon is not stored or shown.
            if (this.parent.MySetting != null)
            {
                // The area is stored in the settings first, so it has its key and caption before
                // it is added to the map.
                AreaSettings area = this.parent.MySetting.AddArea(reference.ToOldGeodetic(), points);
                this.AddArea(area, true);

                this.RefreshMapCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Imports polygon
        /// </summary>
        /// <param name="area">AreaSetting object</param>
        internal void ImportPolygon(AreaSettings area)
        {
            // Areas are keyed by AreaKey. Importing a key that is already shown does nothing and
            // does not trigger a refresh.
            if (this.mapPolygons.Any(p => p.ExternalID.Equals(area.AreaKey)))
            {
                return;
            }

            // Imported areas are added unselected, the same as areas loaded in the constructor.
            this.AddArea(area, false);
            this.RefreshMapCommand?.Execute(null);
        }
        #endregion
        #region Refreshing
        /// <summary>
        /// Refreshes the map so it's using the current units
        /// </summary>
        /// <param name="redraw">Indicates whether the request is to refresh now</param>
        internal void RefreshUnits(bool redraw)
        {
            // When redraw is false nothing is done here, and the new units appear on the next
            // draw.
            if (redraw)
            {
                this.DrawAsync(false);
            }
        }
        #endregion
      
        #region Regions
        /// <summary>
        /// Adds an area
        /// </summary>
        /// <param name="area">Area settings to be added</param>
        /// <param name="selectByDefault">Whether this area has to be shown as selected</param>
        private void AddArea(AreaSettings area, bool selectByDefault)
        {
            DrawingBoardPolygon dgPolygon = new DrawingBoardPolygon(area.Caption, area.AreaBrush, area.BorderBrush, true, area.CoOrds.Select(c => new DrawingBoardPolylinePoint(new LatLongAndXY(null, c, null), default(InterpolatableTime))).ToList(), area.Reference.Value, area.AreaKey, true, false);
            dgPolygon.Selected = selectByDefault;
            // The handler is attached to every polygon, so finishing a rename is written back to
            // the matching area settings.
            dgPolygon.PropertyChanged += this.DgPolygon_PropertyChanged;
            this.mapPolygons.Add(dgPolygon);
        }

        /// <summary>
        /// To handle if Map region description text is changed
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void DgPolygon_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The caption is copied back only when editing ends (EditingDescription turns false).
            // Changes made while typing are not stored.
            if (e.PropertyName == "EditingDescription")
            {
                if ((sender as DrawingBoardPolygon).EditingDescription == false)
                {
                    AreaSettings area = this.parent.MySetting.Areas.FirstOrDefault(c => c.AreaKey.Equals((sender as DrawingBoardPolygon).ExternalID));
                    // If no area matches the polygon's key, the caption is not stored, but rename
                    // mode is still switched off.
                    if (area != null)
                    {
                        area.Caption = (sender as DrawingBoardPolygon).Description;
                    }

                    this.RenameMapRegion = false;
                }
            }
        }
        #endregion
    }
}
