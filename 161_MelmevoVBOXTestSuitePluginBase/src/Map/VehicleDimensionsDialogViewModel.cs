/*
 * Lets the user edit the outline of each vehicle in every loaded session, either as a rectangle
 * given by length, width and the origin's offsets from the back and left, or as a free list of
 * points dragged on a drawing board. The constructor copies each session's stored points into
 * per-session, per-vehicle working collections. SelectedSession and SelectedVehicle choose which
 * collection is bound and edited, and they push pending edits back into the cache before
 * switching. Edits reach a ready-to-push flag and a redraw through collection and point change
 * events. Only OnOK writes the cached collections back into each session's data and saves them,
 * while Export and Import move them to and from .veh or .vbc files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Geodetics;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using Extensions = Melmevo.Utilities.Extensions;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;
using Color = System.Drawing.Color;
using Point = Melmevo.Maths.Point;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Raises PropertyChanged for each bindable value it changes, including the values it writes
    /// straight into backing fields so that setter side effects such as point regeneration do not
    /// run.
    /// </summary>
    [DialogView(typeof(VehicleDimensionsDialog))]
    public class VehicleDimensionsDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Default rectangle applied by Reset; through the Length and Width setters it also gives
        /// FromBack 2.162 and FromLeft 0.8825, half of each value.
        /// </summary>
        private const double DefaultCarLength = 4.324;
        private const double DefaultCarWidth = 1.765;
        /// <summary>
        /// Key and caption of the session's own vehicle in every per-vehicle dictionary, while the
        /// other vehicles are keyed by their names from OtherVehiclesAvailable.
        /// </summary>
        internal const string MainVehicleName = "main";

        private PluginViewModelBase parent;
        /// <summary>
        /// Collection bound to the view. After a vehicle is selected it is normally the same object
        /// held in vehiclePointsForEachSession for that session and vehicle, so edits to it change
        /// the cached entry directly.
        /// </summary>
        private ObservableCollection<VehiclePoint> vehiclePoints;
        /// <summary>
        /// When true, DecideNormalOrAdvancedMode replaces an empty point list with the default
        /// rectangle in normal mode instead of leaving it empty.
        /// </summary>
        private bool resetToDefaultsAutomatically;
        private bool lockSessionChange;
        /// <summary>
        /// Marks edits that have not yet been copied into the per-session dictionaries; each push
        /// clears it.
        /// </summary>
        private bool vehiclePointsChangedAndReadyToPush;
        /// <summary>
        /// Sticky flag: it is only ever set, never cleared, and callers read it through
        /// VehiclePointsChanged after the dialog closes.
        /// </summary>
        private bool vehiclePointsChanged;
        /// <summary>
        /// Outer key is the session key and inner key is the vehicle key. Edits live here across
        /// session and vehicle switches until OnOK copies them into the sessions.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ObservableCollection<VehiclePoint>>> vehiclePointsForEachSession = new Dictionary<string, Dictionary<string, ObservableCollection<VehiclePoint>>>();
        /// <summary>
        /// Parallels vehiclePointsForEachSession key for key; a null brush is allowed and is stored
        /// as a null colour on OK.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, SolidColorBrush>> vehicleBrushesForEachSession = new Dictionary<string, Dictionary<string, SolidColorBrush>>();
        private readonly List<string> rotChangedSessionKeys = new List<string>();
        /// <summary>
        /// Main vehicle points of each session as value tuples taken when the dialog opens, so
        /// later edits to the same VehiclePoint objects do not alter the snapshot.
        /// </summary>
        private readonly Dictionary<string, List<(int No, double X, double Y, bool RotOfTurn)>> initialRotSnapshot = new Dictionary<string, List<(int No, double X, double Y, bool RotOfTurn)>>();
        private bool hideDimensionsPressed;
        /// <summary>
        /// True while the collection handler renumbers and repositions points, so that
        /// Vh_PropertyChanged does not redraw for each property the handler sets.
        /// </summary>
        private bool vehiclePointCollectionChanging;
        private SolidColorBrush fillBrush;
        private MelmevoCommand changeColourCommand;
        private bool showCornerPointsOnMap;
        private bool radiusOfTurnForAllPoints;
        private bool advanced;
        private double length;
        /// <summary>
        /// Set only during the first Reset, before any collection exists, so the default corners
        /// built then are not counted as a user change.
        /// </summary>
        private bool initialising;
        private double width;
        private double fromLeft;
        private double fromBack;
        private VehicleType selectedVehicle;
        private List<VehicleType> availableVehicles;
        private PluginLevelSessionInfo selectedSession;
        private List<DrawingBoardPolygon> polygons;
        private List<DrawingBoardPoint> points;
        private MelmevoCommand hideCommand;
        private MelmevoCommand okCommand;
        private MelmevoCommand exportCommand;
        private MelmevoCommand importCommand;
        private MelmevoCommand proceedCommand;
        private MelmevoCommand clearCommand;
        /// <summary>
        /// Re-entrancy guard: DrawVehicle renumbers points and OnShapeMoved moves them, and each
        /// such change would otherwise call DrawVehicle again through Vh_PropertyChanged.
        /// </summary>
        private bool drawingVehicle;
        private MelmevoCommand shapeMovedCommand;
        /// <summary>
        /// Fixed geodetic origin handed to every drawing-board shape; vehicle coordinates are
        /// placed as local offsets from it.
        /// </summary>
        private Geodetic reference = Geodetic.FromDegrees(0, 0, 0);
        /// <summary>
        /// Supplied by the view and executed after each redraw so the board picks up the new Points
        /// and Polygons.
        /// </summary>
        private ICommand drawCommand;

        /// <summary>
        /// Reset runs before any session is selected, so the default corners it builds are never
        /// pushed into a session. They only set the length and width that CalculatePoints uses
        /// below for sessions without stored points.
        /// </summary>
        public VehicleDimensionsDialogViewModel(PluginViewModelBase parent, bool lockSessionChange, bool resetToDefaultsAutomatically, PluginLevelSessionInfo sessioninfo = null)
        {
            this.ShowCornerPointsOnMap = UserLevelSettingsForAllPlugins.Settings.ShowCursorDimensionPoints;
            this.parent = parent;
            this.lockSessionChange = lockSessionChange;
            this.resetToDefaultsAutomatically = resetToDefaultsAutomatically;
            this.Reset();
           
            // Each session gets one entry per vehicle, with the main vehicle always added first.
            foreach (PluginLevelSessionInfo session in SessionsList)
            {
                Dictionary<string, ObservableCollection<VehiclePoint>> vehPtsForChartFolder = new Dictionary<string, ObservableCollection<VehiclePoint>>();
                Dictionary<string, SolidColorBrush> vehBrushesForChartFolder = new Dictionary<string, SolidColorBrush>();
                vehiclePointsForEachSession.Add(session.SessionKey, vehPtsForChartFolder);
                vehicleBrushesForEachSession.Add(session.SessionKey, vehBrushesForChartFolder);

                List<VehicleType> vehicleTypes = new List<VehicleType>() { new VehicleType(MainVehicleName, MainVehicleName) };
                // In target-vehicle sessions every other vehicle gets the caption "sv"; otherwise
                // the caption repeats the vehicle name.
                vehicleTypes.AddRange(session.Session.OtherVehiclesAvailable.Select(c => session.Session.IsTargetVehicle ? new VehicleType(c, "sv") : new VehicleType(c, c)));
                foreach (VehicleType vType in vehicleTypes)
                {
                    ObservableCollection<VehiclePoint> vPoints;
                    SolidColorBrush vBrush = null;
                    if (vType.Key == MainVehicleName)
                    {
                        // Points are cloned so that edits in the dialog leave the session's stored
                        // list untouched until OnOK replaces it.
                        vPoints = session.SessionData?.VehiclePoints != null ? new ObservableCollection<VehiclePoint>(this.ClonePoints(session.SessionData.VehiclePoints)) : null;
                        vBrush = session.SessionData?.VehicleFillBrush;
                    }
                    else
                    {
                        vPoints = session.SessionData.OtherVehiclePoints.ContainsKey(vType.Key) && session.SessionData.OtherVehiclePoints[vType.Key].vehiclePoints != null ? new ObservableCollection<VehiclePoint>(this.ClonePoints(session.SessionData.OtherVehiclePoints[vType.Key].vehiclePoints)) : null;
                        if (session.SessionData.OtherVehiclePoints.ContainsKey(vType.Key))
                        {
                            if (session.SessionData.OtherVehiclePoints[vType.Key].vehicleColour.HasValue)
                            {
                                vBrush = new SolidColorBrush(session.SessionData.OtherVehiclePoints[vType.Key].vehicleColour.Value.ToMediaColour());
                            }
                        }
                    }

                    // Missing or normal-mode lists go through CalculatePoints, which copies the
                    // points into a new list or builds a default rectangle from the current length
                    // and width when the list is null or empty; advanced lists are stored as
                    // cloned.
                    if (!IsAdvancedMode(vPoints))
                    {
                        vehPtsForChartFolder.Add(vType.Key, new ObservableCollection<VehiclePoint>(CalculatePoints(vPoints)));
                    }
                    else
                    {
                        vehPtsForChartFolder.Add(vType.Key, vPoints);
                    }

                    // A vehicle with no stored colour falls back to the session's main vehicle
                    // brush, which can itself be null.
                    if (vBrush == null)
                    {
                        vBrush = session.SessionData?.VehicleFillBrush;
                    }
                    vehBrushesForChartFolder.Add(vType.Key, vBrush);
                }               
            }

            // Selection order: the explicit argument first; then, offline, the grid selection of a
            // multiple-runs parent or else the first session; then, online, the no-session entry.
            // If none applies, no session is selected.
            if (sessioninfo != null)
            {
                this.SelectedSession = sessioninfo;
            }
            else if (!this.parent.IsInOnlineMode && this.parent.SessionInfoList != null && this.parent.SessionInfoList.Count > 0)
            {
                if (this.parent is MultipleRunsTestViewModel && ((MultipleRunsTestViewModel)this.parent).SelectedGridSession != null)
                {
                    this.SelectedSession = ((MultipleRunsTestViewModel)this.parent).SelectedGridSession.Session;
                }
                else
                {
                    this.SelectedSession = this.parent.SessionInfoList[0];
                }
            }
            else if (this.parent.IsInOnlineMode)
            {
                this.SelectedSession = this.parent.OnlineNoSessionPluginLevelSessionInfo;
            }         

            //snapshot the initial RotOfTurn state of each session's main vehicle
            foreach (KeyValuePair<string, Dictionary<string, ObservableCollection<VehiclePoint>>> kvp in this.vehiclePointsForEachSession)
            {
                // A session without a main entry gets an empty snapshot, which
                // DetectRotConfigurationChanges treats as having no radius-of-turn points.
                ObservableCollection<VehiclePoint> mainPts = kvp.Value.ContainsKey(MainVehicleName) ? kvp.Value[MainVehicleName] : null;
                initialRotSnapshot[kvp.Key] = mainPts?.Select(p => (p.No, p.X, p.Y, p.RadiusOfTurn)).ToList() ?? new List<(int, double, double, bool)>();
            }
        }

        /// <summary>
        /// Keeps point subscriptions in step with the collection, renumbers all points 1..n in list
        /// order, and places newly inserted points at the midpoint of their neighbours.
        /// </summary>
        private void VehiclePoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            vehiclePointCollectionChanging = true;
            try
            {
                if (e.OldItems != null)
                {
                    foreach (VehiclePoint vh in e.OldItems)
                    {
                        vh.PropertyChanged -= Vh_PropertyChanged;
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (VehiclePoint vh in e.NewItems)
                    {
                        vh.PropertyChanged += Vh_PropertyChanged;
                    }
                }
                for (int count = 0; count < vehiclePoints.Count; count++)
                {
                    // Evaluated before No is overwritten, so only points that arrive with No 0
                    // count as new; a point added with any other number keeps its coordinates.
                    bool isNewPoint = vehiclePoints[count].No == 0 && e.NewItems != null && e.NewItems.Contains(vehiclePoints[count]);
                    vehiclePoints[count].No = count + 1;
                    // Requires at least two other points. With (0,0) and (2,2) as neighbours an
                    // inserted point becomes (1,1), and at index 0 the last point is used as the
                    // previous one.
                    if (isNewPoint && vehiclePoints.Count > 2)
                    {
                        //if any point added then the point will be shown exactly between its neighbours 
                        VehiclePoint previousVPoint = vehiclePoints[count != 0 ? count - 1 : vehiclePoints.Count - 1];
                        VehiclePoint nextVPoint = vehiclePoints[count != vehiclePoints.Count - 1 ? count + 1 : 0];
                        vehiclePoints[count].X = (previousVPoint.X + nextVPoint.X) / 2;
                        vehiclePoints[count].Y = (previousVPoint.Y + nextVPoint.Y) / 2;
                    }
                }
            }
            finally
            {
                vehiclePointCollectionChanging = false;
            }
            // Runs after the finally block so one redraw covers the whole batch of renumbering and
            // repositioning.
            this.VehiclePointsChangedAndReadyToPush = true;
            DrawVehicle();
        }

        /// <summary>
        /// Single-point edits mark pending changes and redraw, except while the collection handler
        /// itself is setting No, X or Y.
        /// </summary>
        private void Vh_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!vehiclePointCollectionChanging)
            {
                this.VehiclePointsChangedAndReadyToPush = true;
                DrawVehicle();
            }
        }

        public PluginViewModelBase Parent
        {
            get { return this.parent; }
        }

        public bool LockSessionChange
        {
            get { return this.lockSessionChange; }
        }

        /// <summary>
        /// Names the action ProceedCommand will perform: Reset while in advanced mode, Advanced
        /// while in normal mode.
        /// </summary>
        public string StepCaption
        {
            get
            {
                return this.Advanced ? Properties.Resources.Reset : Properties.Resources.Advanced;
            }
        }

        public SolidColorBrush FillBrush
        {
            get
            {
                // The brush is created lazily from the session colour through the application
                // dispatcher, so a WPF brush built here belongs to the UI thread.
                if (this.fillBrush == null && selectedSession != null)
                {
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        this.fillBrush = new SolidColorBrush(selectedSession.Colour);
                    });

                }
                return this.fillBrush;
            }
        }

        public MelmevoCommand ChangeColourCommand
        {
            get
            {
                return this.changeColourCommand ?? (this.changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(this.ChangeColour, this.CanChangeColour));
            }
        }

        private bool CanChangeColour(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Converts the current brush to a System.Drawing colour for the Windows Forms picker and
        /// converts the picked colour back, keeping the alpha channel.
        /// </summary>
        private void ChangeColour(object parameter)
        {
            using (System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog() { Color = System.Drawing.Color.FromArgb(this.FillBrush.Color.A, this.FillBrush.Color.R, this.FillBrush.Color.G, this.FillBrush.Color.B) })
            {
                if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.fillBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B));
                    this.PropertyChanged.Raise(this, "FillBrush");
                    // Storing the new brush at once keeps the cached brush in step, so a later
                    // session switch, export or OK sees the new colour.
                    this.PushCurrentVehiclePointsAndBrushInTempMemory();
                    this.DrawVehicle();
                }
            }
        }

        public ObservableCollection<VehiclePoint> VehiclePoints
        {
            get { return this.vehiclePoints; }
        }

        public bool HideDimensionsPressed
        {
            get { return this.hideDimensionsPressed; }
        }

        public bool ShowCornerPointsOnMap
        {
            get
            {
                return this.showCornerPointsOnMap;
            }
            set
            {
                if (this.showCornerPointsOnMap != value)
                {
                    this.showCornerPointsOnMap = value;
                    this.PropertyChanged.Raise(this, "ShowCornerPointsOnMap");
                }
            }
        }

        /// <summary>
        /// In normal mode the flag is copied onto every current point. Each copy fires
        /// Vh_PropertyChanged and marks pending changes, but no redraw happens because DrawVehicle
        /// returns outside advanced mode.
        /// </summary>
        public bool RadiusOfTurnForAllPoints
        {
            get
            {
                return this.radiusOfTurnForAllPoints;
            }
            set
            {
                if (this.radiusOfTurnForAllPoints != value)
                {
                    this.radiusOfTurnForAllPoints = value;
                    this.PropertyChanged.Raise(this, "RadiusOfTurnForAllPoints");
                    if (!this.advanced && this.vehiclePoints != null)
                    {
                        foreach (VehiclePoint vehiclePoint in this.vehiclePoints)
                        {
                            vehiclePoint.RadiusOfTurn = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switching to advanced mode draws the current points at once; switching back only updates
        /// the captions.
        /// </summary>
        public bool Advanced
        {
            get
            {
                return this.advanced;
            }
            set
            {
                if (this.advanced != value)
                {
                    this.advanced = value;
                    this.PropertyChanged.Raise(this, "Advanced");
                    this.PropertyChanged.Raise(this, "StepCaption");
                    if (this.advanced)
                    {
                        this.DrawVehicle();
                    }
                }
            }
        }

        /// <summary>
        /// Changing the length re-centres the origin lengthwise, for example Length 5 gives
        /// FromBack 2.5, and in normal mode rebuilds the four corners.
        /// </summary>
        public double Length
        {
            get
            {
                return this.length;
            }
            set
            {
                if (this.length != value)
                {
                    this.length = value;
                    this.PropertyChanged.Raise(this, "Length");
                    // FromBack is written through its field so its setter does not rebuild the
                    // points a second time.
                    this.fromBack = this.length / 2;
                    this.PropertyChanged.Raise(this, "FromBack");
                    if (!this.advanced)
                    {
                        this.CalculatePoints(true);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the default rectangle through the Length and Width setters. On the first call,
        /// Length alone gives a single origin point because Width is still 0, and Width then
        /// replaces it with four corners.
        /// </summary>
        private void Reset()
        {
            if (this.vehiclePoints != null)
            {
                // Clearing fires the collection handler, so a later reset counts as a user change.
                this.vehiclePoints.Clear();
            }
            else
            {
                // Only the very first call, from the constructor, runs with initialising set.
                this.initialising = true;
            }
            try
            {
                this.Length = DefaultCarLength;
                this.Width = DefaultCarWidth;
            }
            finally
            {
                this.initialising = false;
            }
        }

        /// <summary>
        /// Changing the width re-centres the origin sideways, for example Width 2 gives FromLeft 1,
        /// and in normal mode rebuilds the corners.
        /// </summary>
        public double Width
        {
            get
            {
                return this.width;
            }
            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    this.PropertyChanged.Raise(this, "Width");
                    this.fromLeft = this.width / 2;
                    this.PropertyChanged.Raise(this, "FromLeft");
                    if (!this.advanced)
                    {
                        this.CalculatePoints(true);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the origin sideways without changing the width; in normal mode the corners are
        /// rebuilt around it.
        /// </summary>
        public double FromLeft
        {
            get
            {
                return this.fromLeft;
            }
            set
            {
                if (this.fromLeft != value)
                {
                    this.fromLeft = value;
                    this.PropertyChanged.Raise(this, "FromLeft");
                    if (!this.advanced)
                    {
                        this.CalculatePoints(true);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the origin lengthwise without changing the length; in normal mode the corners are
        /// rebuilt around it.
        /// </summary>
        public double FromBack
        {
            get
            {
                return this.fromBack;
            }
            set
            {
                if (this.fromBack != value)
                {
                    this.fromBack = value;
                    this.PropertyChanged.Raise(this, "FromBack");
                    if (!this.advanced)
                    {
                        this.CalculatePoints(true);
                    }
                }
            }
        }

        private bool VehiclePointsChangedAndReadyToPush
        {
            get
            {
                return this.vehiclePointsChangedAndReadyToPush;
            }
            // Setting true also raises the sticky VehiclePointsChanged flag, except during the
            // first Reset. Setting false never clears it.
            set
            {
                this.vehiclePointsChangedAndReadyToPush = value;
                if (value && !this.initialising)
                {
                    this.vehiclePointsChanged = true;
                }
            }
        }

        /// <summary>
        /// True once any edit was made after construction, or once OK met a session that had no
        /// stored main vehicle points.
        /// </summary>
        public bool VehiclePointsChanged
        {
            get { return this.vehiclePointsChanged; }
        }

        /// <summary>
        /// Session keys whose main vehicle radius-of-turn configuration differed at OK, filled by
        /// DetectRotConfigurationChanges.
        /// </summary>
        public List<string> RotChangedSessionKeys { get { return this.rotChangedSessionKeys; } }

        public VehicleType SelectedVehicle
        {
            get
            {
                return this.selectedVehicle;
            }
            set
            {
                // A null selection, such as a list clearing its selected item, is ignored and
                // keeps the current vehicle.
                if (value == null)
                {
                    return;
                }
                if (this.selectedVehicle != value)
                {
                    // Pending edits are stored under the old vehicle before the key changes, or
                    // they would be stored under the new one.
                    if (this.VehiclePointsChangedAndReadyToPush)
                    {
                        this.PushCurrentVehiclePointsAndBrushInTempMemory();
                    }
                    this.selectedVehicle = value;
                    this.PropertyChanged.Raise(this, "SelectedVehicle");
                    if (this.selectedSession != null)
                    {
                        // If the session has no entry for this vehicle, the previously bound
                        // collection stays bound.
                        if (this.vehiclePointsForEachSession.ContainsKey(this.selectedSession.SessionKey) && this.vehiclePointsForEachSession[this.selectedSession.SessionKey].ContainsKey(this.selectedVehicle.Key))
                        {
                            if (this.vehiclePoints != null)
                            {
                                // The old collection is unhooked so that edits to a list no longer
                                // shown do not trigger pushes or redraws.
                                this.vehiclePoints.CollectionChanged -= VehiclePoints_CollectionChanged;
                                foreach (VehiclePoint vh in vehiclePoints)
                                {
                                    vh.PropertyChanged -= Vh_PropertyChanged;
                                }
                            }
                            this.vehiclePoints = this.vehiclePointsForEachSession[this.selectedSession.SessionKey][this.selectedVehicle.Key];
                            this.fillBrush = this.vehicleBrushesForEachSession[this.selectedSession.SessionKey][this.selectedVehicle.Key];
                            this.vehiclePoints.CollectionChanged += VehiclePoints_CollectionChanged;
                            foreach (VehiclePoint vh in vehiclePoints)
                            {
                                vh.PropertyChanged += Vh_PropertyChanged;
                            }
                            this.PropertyChanged.Raise(this, "FillBrush");
                        }
                        this.PropertyChanged.Raise(this, "VehiclePoints");
                        // The mode and the rectangle fields are derived again from the newly bound
                        // points.
                        this.DecideNormalOrAdvancedMode();
                    }
                    this.PropertyChanged.Raise(this, "SelectedVehicle");
                }
            }
        }

        /// <summary>
        /// Stores the bound collection and fill brush under the current session and vehicle,
        /// creating the session entry if needed. Does nothing when any of the three is null.
        /// </summary>
        private void PushCurrentVehiclePointsAndBrushInTempMemory()
        {
            if (this.vehiclePoints != null && this.selectedSession != null && this.selectedVehicle != null)
            {
                if (!this.vehiclePointsForEachSession.ContainsKey(this.selectedSession.SessionKey))
                {
                    this.vehiclePointsForEachSession.Add(this.selectedSession.SessionKey, new Dictionary<string, ObservableCollection<VehiclePoint>>());
                    this.vehicleBrushesForEachSession.Add(this.selectedSession.SessionKey, new Dictionary<string, SolidColorBrush>());
                }

                if (!this.vehiclePointsForEachSession[this.selectedSession.SessionKey].ContainsKey(this.selectedVehicle.Key))
                {
                    this.vehiclePointsForEachSession[this.selectedSession.SessionKey].Add(this.selectedVehicle.Key, this.vehiclePoints);
                    this.vehicleBrushesForEachSession[this.selectedSession.SessionKey].Add(this.selectedVehicle.Key, this.fillBrush);
                }
                else
                {
                    this.vehiclePointsForEachSession[this.selectedSession.SessionKey][this.selectedVehicle.Key] = this.vehiclePoints;
                    this.vehicleBrushesForEachSession[this.selectedSession.SessionKey][this.selectedVehicle.Key] = this.fillBrush;
                }
            }
            // The flag is cleared even when nothing could be stored.
            this.VehiclePointsChangedAndReadyToPush = false;
        }

        public List<VehicleType> AvailableVehicles
        {
            get
            {
                return this.availableVehicles;
            }
            private set
            {
                if(this.availableVehicles != value)
                {
                    this.availableVehicles = value;
                    this.PropertyChanged?.Raise(this, "AvailableVehicles");
                }
            }
        }

        /// <summary>
        /// Builds the vehicle list for the new session and fills missing cache entries from session
        /// data, then selects its main vehicle.
        /// </summary>
        public PluginLevelSessionInfo SelectedSession
        {
            get
            {
                return this.selectedSession;
            }
            set
            {
                if (this.selectedSession != value)
                {
                    // Pending edits are stored under the old session before selectedSession
                    // changes.
                    if (this.VehiclePointsChangedAndReadyToPush)
                    {
                        this.PushCurrentVehiclePointsAndBrushInTempMemory();
                    }
                    this.selectedSession = value;
                    // Only sessions with other vehicles fill cache entries here; other sessions
                    // keep what the constructor stored, and their vehicle list is null.
                    if (this.selectedSession != null &&
                        this.selectedSession.Session.OtherVehiclesAvailable != null &&
                        this.selectedSession.Session.OtherVehiclesAvailable.Count > 0)
                    {
                        List<VehicleType> vTypes = new List<VehicleType>() { new VehicleType(MainVehicleName, MainVehicleName) };
                        vTypes.AddRange(this.selectedSession.Session.OtherVehiclesAvailable.Select(c => (selectedSession.Session.IsTargetVehicle) ? new VehicleType(c, "sv") : new VehicleType(c, c)));
                        this.AvailableVehicles = vTypes;
                        if (!this.vehiclePointsForEachSession.ContainsKey(this.selectedSession.SessionKey))
                        {
                            this.vehiclePointsForEachSession.Add(this.selectedSession.SessionKey, new Dictionary<string, ObservableCollection<VehiclePoint>>());
                            this.vehicleBrushesForEachSession.Add(this.selectedSession.SessionKey, new Dictionary<string, SolidColorBrush>());
                        }
                        if (!this.vehiclePointsForEachSession[this.selectedSession.SessionKey].ContainsKey(MainVehicleName))
                        {
                            // A missing main entry is cloned from the session, or started empty
                            // when the session has no points.
                            ObservableCollection<VehiclePoint> collection = new ObservableCollection<VehiclePoint>(this.ClonePoints(this.selectedSession.SessionData.VehiclePoints ?? new List<VehiclePoint>()));
                            collection.CollectionChanged += VehiclePoints_CollectionChanged;
                            this.vehiclePointsForEachSession[this.selectedSession.SessionKey].Add(MainVehicleName, collection);
                            this.vehicleBrushesForEachSession[this.selectedSession.SessionKey].Add(MainVehicleName, this.selectedSession.SessionData.VehicleFillBrush);
                        }

                        if (this.selectedSession.SessionData.OtherVehiclePoints != null)
                        {
                            foreach (string vehicle in this.selectedSession.SessionData.OtherVehiclePoints.Keys)
                            {
                                if (!this.vehiclePointsForEachSession[this.selectedSession.SessionKey].ContainsKey(vehicle))
                                {
                                    var cachedPointsAndColour = this.selectedSession.SessionData.OtherVehiclePoints[vehicle];
                                    ObservableCollection<VehiclePoint> collection = new ObservableCollection<VehiclePoint>(this.ClonePoints(cachedPointsAndColour.vehiclePoints ?? new List<VehiclePoint>()));
                                    collection.CollectionChanged += VehiclePoints_CollectionChanged;
                                    this.vehiclePointsForEachSession[this.selectedSession.SessionKey].Add(vehicle, collection);
                                    // A missing colour falls back to the session's main vehicle
                                    // brush.
                                    this.vehicleBrushesForEachSession[this.selectedSession.SessionKey].Add(vehicle, cachedPointsAndColour.vehicleColour.HasValue ? new SolidColorBrush(cachedPointsAndColour.vehicleColour.Value.ToMediaColour()) : this.selectedSession.SessionData.VehicleFillBrush);
                                }
                            }
                        }
                    }
                    else
                    {
                        this.AvailableVehicles = null;
                    }
                    // Clearing the field makes the setter below see a change even when the same
                    // vehicle object is chosen again. It also turns the setter's own push into a
                    // no-op, because a null vehicle cannot be stored.
                    this.selectedVehicle = null;
                    this.SelectedVehicle = this.AvailableVehicles?.FirstOrDefault(c => c.Key == MainVehicleName);
                    if (this.SelectedVehicle == null)
                    {
                        // Sessions without other vehicles still need a main selection so that the
                        // main points get bound.
                        this.SelectedVehicle = new VehicleType(MainVehicleName, MainVehicleName);
                    }
                }
            }
        }

        /// <summary>
        /// Treats exactly four points with two distinct X, two distinct Y and one shared
        /// radius-of-turn value, or a single point at the origin, as normal mode; any other
        /// non-empty list is advanced. For the default corners, X is 2.162 and -2.162, which gives
        /// Length 4.324 and FromBack 2.162.
        /// </summary>
        private void DecideNormalOrAdvancedMode()
        {
            if (this.vehiclePoints != null && this.vehiclePoints.Count > 0)
            {
                bool isNormalMode = false;

                if (this.vehiclePoints.Count == 4)
                {
                    List<double> uniqueX = this.vehiclePoints.Select(c => c.X).Distinct().ToList();
                    List<double> uniqueY = this.vehiclePoints.Select(c => c.Y).Distinct().ToList();
                    int radiusOfTurnCount = this.vehiclePoints.Select(c => c.RadiusOfTurn).Distinct().Count();
                    if(uniqueX.Count == 2 && uniqueY.Count == 2 && radiusOfTurnCount == 1)
                    {
                        isNormalMode = true;
                        // Backing fields are written directly because the setters would clear and
                        // rebuild the very points being read.
                        this.length = Math.Abs(uniqueX[0] - uniqueX[1]);
                        this.PropertyChanged.Raise(this, "Length");
                        this.width = Math.Abs(uniqueY[0] - uniqueY[1]);
                        this.PropertyChanged.Raise(this, "Width");
                        this.fromBack = Math.Abs(Math.Min(uniqueX[0], uniqueX[1]));
                        this.PropertyChanged.Raise(this, "FromBack");
                        this.fromLeft = Math.Abs(Math.Min(uniqueY[0], uniqueY[1]));
                        this.PropertyChanged.Raise(this, "FromLeft");
                    }
                }
                else if(this.vehiclePoints.Count == 1 && this.vehiclePoints[0].X == 0 && this.vehiclePoints[0].Y == 0)
                {
                    this.length = 0;
                    this.width = 0;
                    this.fromBack = 0;
                    this.fromLeft = 0;
                    this.PropertyChanged.Raise(this, "Length");
                    this.PropertyChanged.Raise(this, "Width");
                    this.PropertyChanged.Raise(this, "FromBack");
                    this.PropertyChanged.Raise(this, "FromLeft");
                    isNormalMode = true;
                }
                if (isNormalMode)
                {
                    // Written to the field so that the setter does not overwrite each point's
                    // RadiusOfTurn.
                    radiusOfTurnForAllPoints = this.vehiclePoints.Any(c => c.RadiusOfTurn);
                    this.PropertyChanged.Raise(this, "RadiusOfTurnForAllPoints");
                    this.Advanced = false;
                }
                else
                {
                    this.Advanced = true;
                    this.DrawVehicle();
                }
            }
            else if (this.resetToDefaultsAutomatically)
            {
                this.Reset();
                this.Advanced = false;
            }
        }

        /// <summary>
        /// Uses the same shape rules as DecideNormalOrAdvancedMode without touching any state. A
        /// null or empty list counts as not advanced.
        /// </summary>
        private bool IsAdvancedMode(ObservableCollection<VehiclePoint> pts)
        {
            if (pts != null && pts.Count > 0)
            {
                bool isNormalMode = false;
                if (pts.Count == 4)
                {
                    List<double> uniqueX = pts.Select(c => c.X).Distinct().ToList();
                    List<double> uniqueY = pts.Select(c => c.Y).Distinct().ToList();
                    int radiusOfTurnCount = pts.Select(c => c.RadiusOfTurn).Distinct().Count();
                    if (uniqueX.Count == 2 && uniqueY.Count == 2 && radiusOfTurnCount == 1)
                    {
                        isNormalMode = true;
                    }
                }
                else if (pts.Count == 1 && pts[0].X == 0 && pts[0].Y == 0)
                {
                    isNormalMode = true;
                }
                
                return isNormalMode ? false : true;                
            }
            return false;
        }

        /// <summary>
        /// In online mode the no-session entry comes first, followed by the parent's sessions;
        /// offline, the parent's own list is returned.
        /// </summary>
        public List<PluginLevelSessionInfo> SessionsList
        {
            get
            {
                if (this.parent.IsInOnlineMode)
                {
                    List<PluginLevelSessionInfo> pls = new List<PluginLevelSessionInfo> { this.parent.OnlineNoSessionPluginLevelSessionInfo };
                    pls.AddRange(this.parent.SessionInfoList);
                    return pls;
                }
                else
                {
                    return this.parent.SessionInfoList;
                }
                
            }
        }

        public List<DrawingBoardPolygon> Polygons
        {
            get { return this.polygons; }
        }

        public List<DrawingBoardPoint> Points
        {
            get { return this.points; }
        }

        public MelmevoCommand HideCommand
        {
            get
            {
                return this.hideCommand ?? (this.hideCommand = new Melmevo.Core.Win.MelmevoCommand(this.OhHide, this.CanHide));
            }
        }

        private bool CanHide(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Records that the hide button closed the dialog and closes it with a false result.
        /// </summary>
        private void OhHide(object parameter)
        {
            this.hideDimensionsPressed = true;
            DialogService.MyInstance.CloseDialog(this, false);
        }

        public MelmevoCommand OKCommand
        {
            get
            {
                return this.okCommand ?? (this.okCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnOK, this.CanOK));
            }
        }

        private bool CanOK(object parameter)
        {
            // Normal mode always allows OK. Advanced mode needs at least four points or none at
            // all, so two or three points disable it.
            return !this.advanced || (this.vehiclePoints != null && (this.vehiclePoints.Count >= 4 || this.vehiclePoints.Count == 0));
        }

        /// <summary>
        /// Pushes pending edits and records radius-of-turn changes before writing. Each cached
        /// session that resolves to local or empty online session info then has its main and other
        /// vehicle points, colours and file settings replaced and saved.
        /// </summary>
        internal void OnOK(object parameter)
        {
            UserLevelSettingsForAllPlugins.Settings.ShowCursorDimensionPoints = this.ShowCornerPointsOnMap;
            PushCurrentVehiclePointsAndBrushInTempMemory();
            this.DetectRotConfigurationChanges();
            foreach (string sessionKey in vehiclePointsForEachSession.Keys)
            {
                PluginLevelSessionInfo sessionInfo = null;
                // This literal session key stands for the online no-session entry, which is not
                // held in SessionInfos.
                if (sessionKey == "OnlineEmptySession")
                {
                    sessionInfo = parent.OnlineNoSessionPluginLevelSessionInfo;
                }
                else if (parent.SessionInfos.ContainsKey(sessionKey))
                {
                    sessionInfo = parent.SessionInfos[sessionKey];
                }

                // Online sessions other than the empty one are skipped and keep their stored
                // points.
                if (sessionInfo != null && (!(sessionInfo.Session is OnlineSession) || sessionInfo.Session is OnlineEmptySession))
                {
                    // A session with no stored points always counts as changed, even if the user
                    // edited nothing.
                    if (sessionInfo.SessionData.VehiclePoints == null)
                    {
                        this.vehiclePointsChanged = true;
                    }
                    // Needs a main entry for every cached session; the indexer throws if one is
                    // missing. CalculatePoints turns an empty list into the default rectangle.
                    sessionInfo.SessionData.VehiclePoints = CalculatePoints(vehiclePointsForEachSession[sessionInfo.SessionKey][MainVehicleName]);
                    sessionInfo.SessionData.VehicleFillBrush = vehicleBrushesForEachSession[sessionInfo.SessionKey][MainVehicleName];
                    // Rebuilt from scratch, so vehicles no longer in the cache are dropped. Each
                    // entry gets no trace style and line width 1.
                    sessionInfo.SessionData.OtherVehiclePoints = new Dictionary<string, (List<VehiclePoint> points, Color? colour, PositionTraceStyle? style, int lineWidth)>();
                    foreach (string vType in vehiclePointsForEachSession[sessionInfo.SessionKey].Keys)
                    {
                        if (vType != MainVehicleName)
                        {
                            ObservableCollection<VehiclePoint> ps = vehiclePointsForEachSession[sessionInfo.SessionKey][vType];
                            SolidColorBrush nextMedColor = vehicleBrushesForEachSession[sessionInfo.SessionKey][vType];
                            System.Windows.Media.Color? nextMediaColor = nextMedColor?.Color;
                            sessionInfo.SessionData.OtherVehiclePoints.Add(vType, (CalculatePoints(ps), nextMediaColor?.ToDrawingColour(), null, 1));
                        }
                    }                

                    sessionInfo.SessionData.SaveVbsesExceptSessionData();
                }  
            }
             DialogService.MyInstance.CloseDialog(this, true);
        }

        /// <summary>
        /// A session is recorded only if its main vehicle had or now has any radius-of-turn point
        /// and its ordered (No, X, Y, flag) tuples differ. Moving points of a session that never
        /// used radius of turn is not recorded.
        /// </summary>
        private void DetectRotConfigurationChanges()
        {
            foreach (KeyValuePair<string, Dictionary<string, ObservableCollection<VehiclePoint>>> kvp in this.vehiclePointsForEachSession)
            {
                ObservableCollection<VehiclePoint> mainPts = kvp.Value.ContainsKey(MainVehicleName) ? kvp.Value[MainVehicleName] : null;
                
                List<(int No, double X, double Y, bool RotOfTurn)> current = mainPts?.Select(p => (p.No, p.X, p.Y, p.RadiusOfTurn)).ToList() ?? new List<(int, double, double, bool)>();
                
                List<(int No, double X, double Y, bool RotOfTurn)> original = initialRotSnapshot.ContainsKey(kvp.Key) ? initialRotSnapshot[kvp.Key] : new List<(int, double, double, bool)>();

                bool originalHadRot = original.Any(p => p.RotOfTurn);
                bool currentHasRot = current.Any(p => p.RotOfTurn);

                if (originalHadRot || currentHasRot)
                {
                    if (original.Count != current.Count || !original.SequenceEqual(current))
                    {
                        this.rotChangedSessionKeys.Add(kvp.Key);
                    }
                }
            }
        }

        public MelmevoCommand ExportCommand
        {
            get
            {
                return this.exportCommand ?? (this.exportCommand = new Melmevo.Core.Win.MelmevoCommand(this.Export, this.CanExport));
            }
        }

        private bool CanExport(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Writes the selected session's main and other vehicle points to a .veh file named after
        /// the session title.
        /// </summary>
        private void Export(object parameter)
        {
            this.PushCurrentVehiclePointsAndBrushInTempMemory();
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "(*.veh)|*.veh";
            dialog.FileName = selectedSession.SessionTitle.RemoveInvalidFileNameCharacters() + ".veh";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // In normal mode the corners are rebuilt in the bound collection, which after the
                // push is the cached main or other vehicle entry.
                if (!this.Advanced)
                {
                    this.CalculatePoints(true);
                }
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(dialog.FileName))
                {
                    CommonFunctions.Instance.WriteVehiclePointsToXML(writer, 
                        vehiclePointsForEachSession[selectedSession.SessionKey][MainVehicleName].ToList(), vehiclePointsForEachSession[selectedSession.SessionKey]
                        .Where(d => d.Key != MainVehicleName)
                        .ToDictionary(c => c.Key,
                                      c =>
                                      {
                                          System.Windows.Media.Color? colour = vehicleBrushesForEachSession[selectedSession.SessionKey][c.Key]?.Color;
                                          // A colour equal to the session colour is written as
                                          // null, so an import falls back to the session brush.
                                          if (colour.HasValue && selectedSession.Session.Colour.HasValue && colour.Value.ToHex() == selectedSession.Session.Colour.Value.ToHex())
                                          {
                                              colour = null;
                                          }
                                          return (c.Value?.ToList(), colour, (PositionTraceStyle?)null, 1);
                                      }));
                }
            }
        }

        public MelmevoCommand ImportCommand
        {
            get
            {
                return this.importCommand ?? (this.importCommand = new Melmevo.Core.Win.MelmevoCommand(this.Import, this.CanImport));
            }
        }

        private bool CanImport(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Reads a .veh file through the XML reader, or extracts the target lanes of a .vbc file,
        /// then applies the result to the selected session.
        /// </summary>
        private void Import(object parameter)
        {           
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "All Supported Files|*.veh;*.vbc|(*.veh)|*.veh|(*.vbc)|*.vbc";
            if (openDialog.ShowDialog().GetValueOrDefault())
            {
                string xml = File.ReadAllText(openDialog.FileName);                
                List<VehiclePoint> pts = null;
                Dictionary<string, (List<VehiclePoint> points, Color? colour, PositionTraceStyle? style, int lineWidth)> otherVehPts = null;
                if (openDialog.FileName.EndsWith(".veh", true, CultureInfo.InvariantCulture))
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(xml);
                    pts = CommonFunctions.Instance.GetVehiclePointsFromXML(doc, out otherVehPts);
                }
                else
                {
                    bool invalidVbcFile = false;
                    // The configuration loader reports through a callback on a worker task, and
                    // the event makes the UI thread wait until that callback has finished.
                    ManualResetEvent waitForVbcFileLoad = new ManualResetEvent(false);
                    Exception loadException = null;
                    Task.Run(() => Melmevo.FileRoutines.VBoxConfigurationFiles.Load(e =>
                    {
                      try
                      {
                        // A file without any target lane is rejected with a message and nothing is
                        // changed.
                        if (!e.Lanes.Any(c => c.StructureID == VbcStructureType.TargetVehicle ||
                                              c.StructureID == VbcStructureType.TargetExternalBox ||
                                              c.StructureID == VbcStructureType.TargetInternalBox ||
                                              c.StructureID == VbcStructureType.TargetOceanblocks))
                        {
                            invalidVbcFile = true;
                        }
                        else
                        {
                            otherVehPts = new Dictionary<string, (List<VehiclePoint> points, Color? colour, PositionTraceStyle? style, int lineWidth)>();
                            foreach (LaneDefinition lane in e.Lanes)
                            {
                                if (lane.StructureID == VbcStructureType.TargetVehicle ||
                                    lane.StructureID == VbcStructureType.TargetExternalBox ||
                                    lane.StructureID == VbcStructureType.TargetInternalBox ||
                                    lane.StructureID == VbcStructureType.TargetOceanblocks)
                                {
                                    // Needs both a main and a target antenna; lanes with fewer
                                    // settings are skipped.
                                    if (lane.Settings != null && lane.Settings.Length >= 2)
                                    {
                                        Geodetic mainAntennaPosition = lane.Settings[0].Antenna;
                                        //LH to RH conversion
                                        mainAntennaPosition = new Geodetic(mainAntennaPosition.Latitude, -mainAntennaPosition.Longitude, mainAntennaPosition.Altitude);

                                        Geodetic targeteAntennaPosition = lane.Settings[1].Antenna;
                                        //LH to RH conversion
                                        targeteAntennaPosition = new Geodetic(targeteAntennaPosition.Latitude, -targeteAntennaPosition.Longitude, targeteAntennaPosition.Altitude);

                                        // The heading is taken from the target antenna's position
                                        // relative to the main antenna in north-east-down terms,
                                        // defaulting to 90 when the two coincide.
                                        Ecef mainAntenna = mainAntennaPosition.ToEcefEGM96();
                                        LocalTangentPlane targetRelativeToMain = targeteAntennaPosition.ToEcefEGM96().ToNed(ref mainAntennaPosition);
                                        double heading = targetRelativeToMain.North == 0 && targetRelativeToMain.East == 0 ? 90 : Melmevo.Maths.Geometry.GetHeadingInDegrees(new Point(targetRelativeToMain.East, targetRelativeToMain.North), new Point(0,0));
                                        List<VehiclePoint> vpts = new List<VehiclePoint>();
                                        int count = 0;
                                        foreach (Geodetic rpt in lane.RawPoints)
                                        {
                                            // Each raw point becomes an east/north offset from the
                                            // main antenna.
                                            LocalTangentPlane rptRelativeToMain = new Geodetic(rpt.Latitude, -rpt.Longitude, rpt.Altitude).ToEcefEGM96().ToNed(ref mainAntennaPosition, ref mainAntenna);
                                            Point p = new Point(rptRelativeToMain.East, rptRelativeToMain.North);
                                            // Rotating by heading + 90 about the origin turns the
                                            // offsets into the vehicle frame. Points are numbered
                                            // from 0 here.
                                            Melmevo.Maths.Geometry.RotatePoint(ref p, new Point(0, 0), heading + 90);
                                            vpts.Add(new VehiclePoint(count, p.X, p.Y));
                                            count++;
                                        }
                                        // Each qualifying lane overwrites the previous result, so
                                        // only the last target lane is kept.
                                        if (this.SelectedVehicle.Key == MainVehicleName)
                                        {
                                            pts = vpts;
                                        }
                                        else
                                        {
                                            otherVehPts = new Dictionary<string, (List<VehiclePoint> points, Color? colour, PositionTraceStyle? style, int lineWidth)>();
                                            otherVehPts.Add(this.selectedVehicle.Key, (vpts, null, null, 1));
                                        }
                                    }
                                }
                            }
                        }                        
                      }
                      catch (Exception ex)
                      {
                          loadException = ex;
                      }
                      finally
                      {
                          waitForVbcFileLoad.Set();
                      }
                    }, openDialog.FileName));
                    waitForVbcFileLoad.WaitOne();
                    if (loadException != null)
                    {
                        // Rethrows the worker's exception on the calling thread with its original
                        // stack trace.
                        ExceptionDispatchInfo.Capture(loadException).Throw();
                    }
                    if (invalidVbcFile)
                    {
                        MessageBoxHelper.ShowMessage(string.Format(Properties.Resources.InvalidVbcFileWarning, Path.GetFileName(openDialog.FileName)));
                        return;
                    }
                }
                ApplyVehiclePointsForCurrentSession(pts, otherVehPts);
            }
        }

        /// <summary>
        /// Replaces the selected session's cached main and other vehicle points with the given
        /// lists and rebinds the current collection to the selected vehicle's points. Other
        /// vehicles that are not in AvailableVehicles are ignored.
        /// </summary>
        internal void ApplyVehiclePointsForCurrentSession(List<VehiclePoint> pts, Dictionary<string, (List<VehiclePoint> points, Color? colour, PositionTraceStyle? style, int lineWidth)> otherVehPts)
        {            
            Dictionary<string, ObservableCollection<VehiclePoint>> vpts = this.vehiclePointsForEachSession != null && this.vehiclePointsForEachSession.ContainsKey(this.selectedSession.SessionKey) ? this.vehiclePointsForEachSession[this.selectedSession.SessionKey] : null;
            Dictionary<string, SolidColorBrush> cpts = this.vehicleBrushesForEachSession != null && this.vehicleBrushesForEachSession.ContainsKey(this.selectedSession.SessionKey) ? this.vehicleBrushesForEachSession[this.selectedSession.SessionKey] : null;
            // Unhooking first stops Clear and the adds below from renumbering, repositioning or
            // redrawing point by point.
            this.vehiclePoints.CollectionChanged -= VehiclePoints_CollectionChanged;
            this.vehiclePoints.Clear();
            if (pts != null && vpts != null)
            {
                if (!vpts.ContainsKey(MainVehicleName))
                {
                    // Imported main points always take the session brush in place of any stored
                    // colour.
                    vpts.Add(MainVehicleName, new ObservableCollection<VehiclePoint>(pts ?? new List<VehiclePoint>()));
                    cpts.Add(MainVehicleName, this.selectedSession.Brush as SolidColorBrush);
                }
                else
                {
                    vpts[MainVehicleName] = new ObservableCollection<VehiclePoint>(pts ?? new List<VehiclePoint>());
                    cpts[MainVehicleName] = this.selectedSession.Brush as SolidColorBrush;
                }
            }
            if (otherVehPts != null)
            {
                otherVehPts.ForEach(c =>
                    {
                        if (c.Value.points != null && vpts != null && this.availableVehicles != null && this.availableVehicles.Any(d => d.Key == c.Key))
                        {
                            if (!vpts.ContainsKey(c.Key))
                            {
                                vpts.Add(c.Key, new ObservableCollection<VehiclePoint>(c.Value.points ?? new List<VehiclePoint>()));
                                // An imported vehicle without a colour gets a null brush.
                                cpts.Add(c.Key, c.Value.colour.HasValue ? new SolidColorBrush(c.Value.colour.Value.ToMediaColour()) : null);
                            }
                            else
                            {
                                vpts[c.Key] = new ObservableCollection<VehiclePoint>(c.Value.points ?? new List<VehiclePoint>());
                                cpts[c.Key] = c.Value.colour.HasValue ? new SolidColorBrush(c.Value.colour.Value.ToMediaColour()) : null;
                            }
                        }
                    }
                );
            }
            List<VehiclePoint> vptForSelectedVehicle = null;
            // A non-main vehicle absent from the import leaves the bound collection empty and the
            // brush unchanged.
            if (this.selectedVehicle.Key == MainVehicleName)
            {
                vptForSelectedVehicle = pts;
                this.fillBrush = this.selectedSession.Brush as SolidColorBrush;
            }
            else if (otherVehPts != null && otherVehPts.Any(c => c.Key == this.selectedVehicle.Key))
            {
                vptForSelectedVehicle = otherVehPts[this.selectedVehicle.Key].points;
                if (otherVehPts[this.selectedVehicle.Key].colour.HasValue)
                {
                    this.fillBrush = new SolidColorBrush(otherVehPts[this.selectedVehicle.Key].colour.Value.ToMediaColour());
                }
                else
                {
                    this.fillBrush = this.selectedSession.Brush as SolidColorBrush;
                }
            }
            this.PropertyChanged.Raise(this, "FillBrush");
            // The same point objects are also in the new cache entries, so edits reach both lists.
            vptForSelectedVehicle?.ForEach(c => { c.PropertyChanged += Vh_PropertyChanged; this.vehiclePoints.Add(c); });
            this.vehiclePoints.CollectionChanged += VehiclePoints_CollectionChanged;
            // Marking the points ready to push makes the next switch or OK store this bound
            // collection over the cache entry built above.
            this.VehiclePointsChangedAndReadyToPush = true;
            this.DecideNormalOrAdvancedMode();
        }

        public MelmevoCommand ProceedCommand
        {
            get
            {
                return this.proceedCommand ?? (this.proceedCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnProceed, this.CanProceed));
            }
        }

        private bool CanProceed(object parameter)
        {
            return true;
        }

        /// <summary>
        /// From advanced mode it resets to the default rectangle; from normal mode it rebuilds the
        /// corners from the current fields and opens them for free editing.
        /// </summary>
        private void OnProceed(object parameter)
        {
            if (this.Advanced)
            {
                this.Reset();
                this.Advanced = false;
            }
            else
            {
                this.CalculatePoints(true);
                this.Advanced = true;
            }
        }

        public MelmevoCommand ClearCommand
        {
            get
            {
                return this.clearCommand ?? (this.clearCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnClear, this.CanClear));
            }
        }

        private bool CanClear(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Clearing fires the collection handler, so the empty list is marked as changed and
        /// redrawn.
        /// </summary>
        private void OnClear(object parameter)
        {
            this.vehiclePoints.Clear();
        }

        /// <summary>
        /// Rebuilds the bound collection from Length, Width, FromBack and FromLeft, creating and
        /// hooking it when none exists yet. Each add fires the collection handler.
        /// </summary>
        private void CalculatePoints(bool considerZeroLengthWidthAsSinglePoint)
        {
            bool oldpointIsOneZeroPoint = false;
            if (this.vehiclePoints == null)
            {
                this.vehiclePoints = new ObservableCollection<VehiclePoint>();
                this.vehiclePoints.CollectionChanged += VehiclePoints_CollectionChanged;
                this.PropertyChanged.Raise(this, "VehiclePoints");
            }
            else
            {
                // Any single remaining point counts here, whatever its coordinates.
                oldpointIsOneZeroPoint = this.vehiclePoints.Count == 1;
                this.vehiclePoints.Clear();
            }

            // A zero length or width yields one origin point when asked for, or when a single
            // point was there before; otherwise the list stays empty.
            if (this.Length == 0 || this.Width == 0)
            {
                if (considerZeroLengthWidthAsSinglePoint || oldpointIsOneZeroPoint)
                {
                    this.vehiclePoints.Add(new VehiclePoint(1, 0, 0));
                }
                return;
            }
            // Corners run front-left offset first: with Length 4.324, Width 1.765, FromBack 2.162
            // and FromLeft 0.8825 they are (2.162,-0.8825), (2.162,0.8825), (-2.162,0.8825) and
            // (-2.162,-0.8825).
            this.vehiclePoints.Add(new VehiclePoint(1, (this.length - this.fromBack), -this.fromLeft) { RadiusOfTurn = this.radiusOfTurnForAllPoints });
            this.vehiclePoints.Add(new VehiclePoint(2, (this.length - this.fromBack), this.width - this.fromLeft) { RadiusOfTurn = this.radiusOfTurnForAllPoints });
            this.vehiclePoints.Add(new VehiclePoint(3, (-this.fromBack), this.width - this.fromLeft) { RadiusOfTurn = this.radiusOfTurnForAllPoints });
            this.vehiclePoints.Add(new VehiclePoint(4, (-this.fromBack), -this.fromLeft) { RadiusOfTurn = this.radiusOfTurnForAllPoints });
            if (this.Advanced)
            {
                this.DrawVehicle();
            }
        }

        /// <summary>
        /// Copies No, X, Y and RadiusOfTurn into new VehiclePoint objects; a null source yields
        /// nothing. The sequence is lazy, so each enumeration creates new copies.
        /// </summary>
        private IEnumerable<VehiclePoint> ClonePoints(IEnumerable<VehiclePoint> source)
        {
            if (source != null)
            {
                foreach (VehiclePoint s in source)
                    yield return new VehiclePoint(s.No, s.X, s.Y) { RadiusOfTurn = s.RadiusOfTurn };
            }
        }

        /// <summary>
        /// Returns the same point objects in a plain list, or four fresh default corners when the
        /// list is null or empty.
        /// </summary>
        private List<VehiclePoint> CalculatePoints(ObservableCollection<VehiclePoint> originalPoints)
        {
            List<VehiclePoint> vpts = new List<VehiclePoint>();
            if (originalPoints != null && originalPoints.Count > 0)
            {
                originalPoints.ForEach(c => vpts.Add(c));
            }
            else
            {
                // These fixed offsets are combined with the current length and width. With 4.324
                // and 1.765 they give X of 2.162 and -2.162 and Y of -0.8825 and 0.8825.
                double fromBack = 2.162;
                double fromLeft = 0.8825;
                vpts.Add(new VehiclePoint(1, (this.length - fromBack), -fromLeft));
                vpts.Add(new VehiclePoint(2, (this.length - fromBack), (this.width - fromLeft)));
                vpts.Add(new VehiclePoint(3, (-fromBack), (this.width - fromLeft)));
                vpts.Add(new VehiclePoint(4, (-fromBack), -fromLeft));
            }
            return vpts;
        }

        /// <summary>
        /// Rebuilds the drawing-board shapes from the bound points, in advanced mode only: a
        /// reference point "A" at the origin, one movable numbered point per vertex, and a filled
        /// polygon through them.
        /// </summary>
        private void DrawVehicle()
        {
            if (!this.advanced)
            {
                return;
            }
            if (this.drawingVehicle)
            {
                return;
            }
            this.drawingVehicle = true;
            try
            {
                List<DrawingBoardPolylinePoint> vptForPolygon = new List<DrawingBoardPolylinePoint>();
                this.points = new List<DrawingBoardPoint>();
                if (this.vehiclePoints.Count > 0)
                {
                    // Point "A" carries an empty ID, which OnShapeMoved reads as a move of the
                    // whole shape.
                    this.points.Add(new DrawingBoardPoint("A", new LocalTangentPlane(0, 0, 0), this.reference, System.Windows.Media.Brushes.Black, 2, false, null, new System.Windows.Point(10, 10), System.Guid.Empty));
                    for (int count = 0; count < this.vehiclePoints.Count; count++)
                    {
                        // Renumbering here fires point changes, which the drawingVehicle guard
                        // keeps from redrawing again.
                        this.vehiclePoints[count].No = count + 1;
                        // Places each label away from the origin on the side of its point, for
                        // example (2.162,-0.8825) gives (10,-10); a zero coordinate gives 0 on
                        // that axis.
                        System.Windows.Point directionHotPoint = new System.Windows.Point(10 * Math.Sign(this.vehiclePoints[count].X), 10 * Math.Sign(this.vehiclePoints[count].Y));

                        // X and Y go into the plane's second and first components. OnShapeMoved
                        // reads East back into X and North into Y, so the two must stay
                        // consistent.
                        this.points.Add(new DrawingBoardPoint(this.vehiclePoints[count].No.ToString(), new LocalTangentPlane(this.vehiclePoints[count].Y, this.vehiclePoints[count].X, 0), this.reference, System.Windows.Media.Brushes.Black, 1, false, null, directionHotPoint, this.vehiclePoints[count].Id) { DirectlyMovable = true });
                        vptForPolygon.Add(new DrawingBoardPolylinePoint(new LatLongAndXY(null, new LocalTangentPlane(this.vehiclePoints[count].Y, this.vehiclePoints[count].X, 0), null), new InterpolatableTime()));
                    }
                    // The fill uses the brush colour at alpha 128 and the outline uses the full
                    // brush, so FillBrush must not be null here.
                    System.Windows.Media.Brush polygon = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, this.FillBrush.Color.R, this.FillBrush.Color.G, this.FillBrush.Color.B));
                    this.polygons = new List<DrawingBoardPolygon>() { new DrawingBoardPolygon("", polygon, this.FillBrush, false, vptForPolygon, this.reference, System.Guid.Empty) };
                }
                this.PropertyChanged.Raise(this, "Polygons");
                this.PropertyChanged.Raise(this, "Points");
                this.DrawCommand?.Execute(null);
            }
            finally
            {
                this.drawingVehicle = false;
            }
        }

        public MelmevoCommand ShapeMovedCommand
        {
            get
            {
                return this.shapeMovedCommand ?? (this.shapeMovedCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnShapeMoved, this.CanShapeMoved));
            }
        }

        private bool CanShapeMoved(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A vertex with a known ID is moved to the dropped location rounded to three decimals. A
        /// shape without an ID shifts all points by minus its offset, which keeps the reference at
        /// the origin: a move of East 1, North 0.5 lowers each X by 1 and each Y by 0.5.
        /// </summary>
        private void OnShapeMoved(object parameter)
        {
            DrawingBoardPoint pt = (DrawingBoardPoint)parameter;
            if (!pt.ExternalID.Equals(Guid.Empty))
            {
                VehiclePoint v = this.vehiclePoints.FirstOrDefault(c => c.Id.Equals(pt.ExternalID));
                if (v != null)
                {
                    // The guard keeps each coordinate change from redrawing on its own; a single
                    // redraw follows below.
                    this.drawingVehicle = true;
                    try
                    {
                        v.X = Math.Round(pt.Location.Value.East, 3);
                        v.Y = Math.Round(pt.Location.Value.North, 3);
                    }
                    finally
                    {
                        this.drawingVehicle = false;
                    }
                }
            }
            else
            {
                this.drawingVehicle = true;
                try
                {
                    foreach (VehiclePoint v in this.VehiclePoints)
                    {
                        v.X = v.X - pt.Location.Value.East;
                        v.Y = v.Y - pt.Location.Value.North;
                    }
                }
                finally
                {
                    this.drawingVehicle = false;
                }
            }
            // Marked explicitly as well, although each coordinate change already marks it through
            // Vh_PropertyChanged.
            this.VehiclePointsChangedAndReadyToPush = true;
            DrawVehicle();
        }

        /// <summary>
        /// Called by the view once it is loaded, to draw points that were already in advanced mode
        /// before the board existed.
        /// </summary>
        internal void Loaded()
        {
            if (this.Advanced)
            {
                this.DrawVehicle();
            }
        }

        /// <summary>
        /// Assigning a new command redraws at once, so the board shows points that were set before
        /// the view supplied it.
        /// </summary>
        public ICommand DrawCommand
        {
            get
            {
                return this.drawCommand;
            }
            set
            {
                if (this.drawCommand != value)
                {
                    this.drawCommand = value;
                    if (this.drawCommand != null)
                    {
                        this.DrawVehicle();
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Key indexes the per-session dictionaries and is compared with MainVehicleName; Caption
        /// is only for display.
        /// </summary>
        public class VehicleType
        {
            public VehicleType(string key, string caption)
            {
                this.Key = key;
                this.Caption = caption;
            }

            public string Key { get; }

            public string Caption { get; }
        }
    }
}
