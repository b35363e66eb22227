/*
 * Keeps the map's selection state (selected gate and polygon), builds vehicle outline shapes from
 * session data, resets tracking history, and exposes the commands that open the path/outline,
 * path-follow, vehicle-style, vehicle-dimension and polygon-category dialogs. Each command is
 * created on first access from an execute and a can-execute delegate. Accepted dialogs write their
 * results back to the parent test view model and then call RaiseConfigurationChanged or request a
 * redraw through DrawAsync. DrawAsync defers drawing while the view is inactive and otherwise runs
 * Draw on a background task. Online/offline and connection messages create or dispose the tracking
 * queue, and left-mouse mode changes are passed on to the graph view models.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Map;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Geodetics;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using static Melmevo.WPF.Controls.DrawingBoard;
using Melmevo.WPF.Controls.Extensions;
using Melmevo.WPF.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using Messages = PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

/// <summary>
/// Map area view model.
/// </summary>
public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Gets or sets the selected gate.
    /// </summary>
    /// <value>The selected gate.</value>
    public DrawingBoardPolyline SelectedGate
    {
        get
        {
            return this.selectedGate;
        }

        set
        {
            // The setter does nothing unless a different reference is assigned, so re-selecting
            // the same gate raises no notification and does not look the gate up again.
            if (this.selectedGate != value)
            {
                this.selectedGate = value;
                this.PropertyChanged.Raise(this, "SelectedGate");

                if (this.selectedGate != null)
                {
                    // The polyline's Tag must hold the gate key as a string, because the explicit
                    // cast throws on any other type. The key is then matched against the Key of
                    // the parent's gate settings.
                    var tag = (string)this.selectedGate.Tag;
                    // FirstOrDefault yields null when no gate in MySetting.Gates has this key.
                    parent.CurrentlySelectedGate = parent.MySetting.Gates.FirstOrDefault(c => c.Key == tag);
                }
                else
                {
                    // When the selection is cleared, the parent's current gate falls back to the
                    // first GatesDataSource entry flagged IsEmpty, or to null if there is none.
                    parent.CurrentlySelectedGate = parent.GatesDataSource.FirstOrDefault(c => c.IsEmpty == true);
                }
            }
        }
    }

    /// <summary>
    /// Gets show cursor dimension points.
    /// </summary>
    public bool ShowCursorDimensionPoints => UserLevelSettingsForAllPlugins.Settings.ShowCursorDimensionPoints;

    /// <summary>
    /// Refresh show cursor dimension points
    /// </summary>
    internal void RefreshShowCursorDimensionPoints()
    {
        this.PropertyChanged.Raise(this, "ShowCursorDimensionPoints");
    }

    /// <summary>
    /// Gets the vehicle dimensions.
    /// </summary>
    public List<CursorDimension> VehicleDimensions
    {
        get
        {
            // The shapes are built lazily and cached. When the cache is null and the toggle is
            // off, the getter returns null. ClearDimensionsIfNotToggled and
            // RefreshVehicleDimensionOnMap set the cache back to null, so the next read rebuilds
            // it.
            if (this.vehicleDimensions == null && this.vehicleDimensionToggled)
            {
                this.vehicleDimensions = new List<CursorDimension>();
                if (this.parent != null && this.parent.SessionInfoList != null)
                {
                    // For each session that has data, the subject vehicle's shape is added first,
                    // followed by one shape for each entry in OtherVehiclePoints.
                    for (int i = 0; i < this.parent.SessionInfoList.Count; i++)
                    {
                        if (this.parent.SessionInfoList[i].SessionData != null)
                        {
                            if (this.parent.SessionInfoList[i].SessionData.VehiclePoints != null)
                            {
                                SessionBase session = this.parent.SessionInfoList[i].Session;
                                // Each vehicle point becomes a named tuple: its No as the name and
                                // its X/Y as a Point. An empty point list adds no shape.
                                var points = this.parent.SessionInfoList[i].SessionData.VehiclePoints.Select(c => (name: c.No.ToString(), new Point(c.X, c.Y))).ToList();
                                if (points.Count != 0)
                                {
                                    // The subject shape is keyed by the session key, uses the
                                    // session's vehicle fill brush, and takes its default heading
                                    // from the session's FirstBestHeading.
                                    var subjectVehicleDim = new CursorDimension(this.parent.SessionInfoList[i].SessionKey, points, 90, this.parent.SessionInfoList[i].SessionData.VehicleFillBrush)
                                    {
                                        DefaultHeadingInDegree = session.FirstBestHeading,
                                    };
                                    this.vehicleDimensions.Add(subjectVehicleDim);
                                }
                            }

                            // Each value in OtherVehiclePoints pairs a point list (Item1) with an
                            // optional colour (Item2).
                            if (this.parent.SessionInfoList[i].SessionData.OtherVehiclePoints != null)
                            {
                                foreach (string targetKey in this.parent.SessionInfoList[i].SessionData.OtherVehiclePoints.Keys)
                                {
                                    // The null-conditional operator makes points null when Item1
                                    // is null, and the check below skips that target.
                                    var points = this.parent.SessionInfoList[i].SessionData.OtherVehiclePoints[targetKey].Item1?.Select(c => (name: c.No.ToString(), new Point(c.X, c.Y))).ToList();
                                    SolidColorBrush targetFillBrush;
                                    // A target with its own colour gets a new brush made from that
                                    // colour. Otherwise it reuses the session's vehicle fill
                                    // brush.
                                    if (this.parent.SessionInfoList[i].SessionData.OtherVehiclePoints[targetKey].Item2 is not null)
                                    {
                                        targetFillBrush = new SolidColorBrush(this.parent.SessionInfoList[i].SessionData.OtherVehiclePoints[targetKey].Item2.Value.ToMediaColour());
                                    }
                                    else
                                    {
                                        targetFillBrush = this.parent.SessionInfoList[i].SessionData.VehicleFillBrush;
                                    }

                                    if (points is not null && points.Count != 0)
                                    {
                                        // The key joins the session key and the target key with a
                                        // dash (for example "A" and "T1" give "A-T1"), so targets
                                        // in the same session stay distinct. The label is
                                        // SubjectVehicleLabel when the session itself is a
                                        // target-vehicle session, otherwise the target key.
                                        this.vehicleDimensions.Add(new CursorDimension(this.parent.SessionInfoList[i].SessionKey + "-" + targetKey, points, 90, targetFillBrush, 1, true, CursorDimension.CoOrdinateUnit.Pixels, this.parent.SessionInfoList[i].Session.IsTargetVehicle ? SubjectVehicleLabel : targetKey));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return this.vehicleDimensions;
        }
    }

    /// <summary>
    /// Gets the cursor shapes.
    /// </summary>
    /// <value>The cursor shapes.</value>
    public List<CursorDimension> CursorShapes => this.parent.ParentWindowViewModel.UserConfigCursorDefinition.Dimensions;

    /// <summary>
    /// Gets or sets the tracking points.
    /// </summary>
    public List<RealTimePoint> TrackingPoints
    {
        get
        {
            return this.trackingPoints;
        }

        set
        {
            this.trackingPoints = value;
            // Assigning null also clears the per-vehicle tracking history (yaw-rate filters,
            // previous time/heading, locations and best headings), so the next tracking run starts
            // without old samples. Accepting new path-follow settings performs the same reset.
            this.PropertyChanged.Raise(this, "TrackingPoints");

            if (this.trackingPoints == null)
            {
                this.yawRateFilters.Clear();
                this.previousTimeAndHeading.Clear();
                this.previousTrackingLocations.Clear();
                this.previousTrackingBestHeadings.Clear();
            }
        }
    }

    /// <summary>
    /// Gets or sets the selected polygon.
    /// </summary>
    /// <value>The selected polygon.</value>
    public DrawingBoardPolygon SelectedPolygon
    {
        get
        {
            return this.selectedPolygon;
        }

        set
        {
            // This is the same reference guard as SelectedGate, so an unchanged selection raises
            // no notifications.
            if (this.selectedPolygon != value)
            {
                this.selectedPolygon = value;
                this.PropertyChanged.Raise(this, "SelectedPolygon");

                if (this.selectedPolygon != null)
                {
                    if (this.parent.MySetting != null && this.parent.MySetting.Areas != null)
                    {
                        // The area is matched by comparing its AreaKey with the polygon's
                        // ExternalID, and becomes null when nothing matches. If MySetting or Areas
                        // is null, selectedAreaSetting is left as it was.
                        this.selectedAreaSetting = this.parent.MySetting.Areas.FirstOrDefault(c => c.AreaKey.Equals(this.selectedPolygon.ExternalID));
                        this.PropertyChanged.Raise(this, "SelectedAreaSetting");
                    }
                }
                else
                {
                    this.selectedAreaSetting = null;
                    this.PropertyChanged.Raise(this, "SelectedAreaSetting");
                }

                if (this.parent != null && this.parent.MySetting != null && this.selectedAreaSetting != null)
                {
                    // The category shown is the available category whose CategoryKey equals the
                    // area's CategoryKey. Without an area setting it is cleared to null.
                    this.MapRegionSelectedCategory = this.MapRegionAvailableCategories.FirstOrDefault(c => c.CategoryKey == this.selectedAreaSetting.CategoryKey);
                }
                else
                {
                    this.MapRegionSelectedCategory = null;
                }

                // SelectedPolygonText is notified on every actual change, including deselection.
                this.PropertyChanged.Raise(this, "SelectedPolygonText");
            }
        }
    }

    /// <summary>
    /// Gets the selected area setting.
    /// </summary>
    /// <value>The selected area setting.</value>
    public AreaSettings SelectedAreaSetting
    {
        get
        {
            return this.selectedAreaSetting;
        }
    }

    /// <summary>
    /// Gets the map points.
    /// </summary>
    /// <value>The map points.</value>
    public List<DrawingBoardPoint> MapPoints
    {
        get
        {
            return this.mapPoints;
        }
    }

    /// <summary>
    /// Gets the mouse left button mode command.
    /// </summary>
    /// <value>The mouse left button mode command.</value>
    public MelmevoCommand MouseLeftButtonModeCommand
    {
        get
        {
            // The command is created on first access and the same instance is reused afterwards.
            // The other command properties here follow the same pattern.
            if (this.mouseLeftButtonModeCommand == null)
            {
                this.mouseLeftButtonModeCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnMouseLeftButtonMode, this.CanMouseLeftButtonMode);
            }

            return this.mouseLeftButtonModeCommand;
        }
    }

    /// <summary>
    /// Executes MouseLeftButtonMode.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void OnMouseLeftButtonMode(object parameter)
    {
        // The parameter must be a boxed eLeftMouseMode, because unboxing any other type throws.
        // Passing false marks the change as user-initiated, so the graphs are updated too.
        eLeftMouseMode mode = (eLeftMouseMode)parameter;

        this.SetLeftMouseButtonMode(mode, false);
    }

    /// <summary>
    /// Returns true if can execute MouseLeftButtonMode.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if can execute.</returns>
    private bool CanMouseLeftButtonMode(object parameter)
    {
        // Mouse modes are enabled only while the default zoom command exists and can execute.
        return this.MapZoomDefaultCommand != null && this.MapZoomDefaultCommand.CanExecute(null);
    }

    /// <summary>
    /// Gets the path or outline command.
    /// </summary>
    /// <value>The path or outline command.</value>
    public MelmevoCommand PathOrOutlineCommand
    {
        get
        {
            if (this.pathOrOutlineCommand == null)
            {
                this.pathOrOutlineCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnPathOrOutline, this.CanPathOrOutline);
            }

            return this.pathOrOutlineCommand;
        }
    }

    /// <summary>
    /// Returns true if can execute PathOrOutline.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if can execute.</returns>
    private bool CanPathOrOutline(object parameter)
    {
        return true;
    }

    /// <summary>
    /// This stays null until the first OnPathOrOutline call, which seeds it from the outline files.
    /// </summary>
    internal bool? ShowLabelForPathOrOutline { get; set; }

    /// <summary>
    /// Executes PathOrOutline.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void OnPathOrOutline(object parameter)
    {
        if (!this.ShowLabelForPathOrOutline.HasValue)
        {
            // The first seed is true if any outline file currently shows its caption on the map.
            this.ShowLabelForPathOrOutline = this.outlineFiles.Any(c => c.ShowCaptionOnMap);
        }

        PathOrOutlineDialogViewModel vm = new PathOrOutlineDialogViewModel(this, this.ShowLabelForPathOrOutline.Value);
        // The dialog is modal, so its result flags are read only after it closes.
        DialogService.MyInstance.ShowDialog(this, vm);

        if (vm.SomeThingChanged)
        {
            this.ShowLabelForPathOrOutline = vm.ShowLabel;

            // One label choice is applied to every outline file, which keeps them in step with
            // ShowLabelForPathOrOutline.
            this.outlineFiles.ForEach(o => o.ShowCaptionOnMap = vm.ShowLabel);

            // Listeners are told about the configuration change first, and then a full redraw is
            // requested.
            this.parent.RaiseConfigurationChanged(null, null, false);
            this.DrawAsync(true);
        }
    }

    internal void DrawAsync(bool mainMapContentsChanged = true)
    {
        // Outside a WPF application no drawing is attempted.
        if (Melmevo.Core.Win.Helper.IsNotWpfApplication)
        {
            return;
        }
        
        // While inactive, the request is only remembered. The next call made while active is
        // forced to a full redraw. For example, DrawAsync(false) while inactive followed by
        // DrawAsync(false) after activation results in Draw(true).
        if (!this.isActive)
        {
            this.drawPending = true;
            return;
        }

        if (this.drawPending)
        {
            mainMapContentsChanged = true;
            this.drawPending = false;
        }

        // Loading is set on the calling thread before Draw starts on the thread pool. The task is
        // not awaited, so this method returns immediately.
        this.Loading = true;

        Task.Run(() => this.Draw(mainMapContentsChanged));
    }

    /// <summary>
    /// Gets or sets a value indicating whether vehicle dimension Toggled.
    /// </summary>
    /// <value><c>true</c> if vehicle dimension Toggled; otherwise false.</value>
    public bool VehicleDimensionToggled
    {
        get
        {
            return this.vehicleDimensionToggled;
        }
        set
        {
            // Changing the toggle only notifies. Dropping the cached shapes is left to
            // ClearDimensionsIfNotToggled.
            if (this.vehicleDimensionToggled != value)
            {
                this.vehicleDimensionToggled = value;
                this.PropertyChanged.Raise(this, "VehicleDimensionToggled");
            }
        }
    }

    /// <summary>
    /// Clears the dimensions if not toggled.
    /// </summary>
    internal void ClearDimensionsIfNotToggled()
    {
        // Only when the toggle is off is the cache cleared, which makes VehicleDimensions return
        // null until the toggle is turned back on.
        if (!this.vehicleDimensionToggled)
        {
            this.vehicleDimensions = null;
            this.PropertyChanged.Raise(this, "VehicleDimensions");

            // When the parent rescans on dimension changes and is a multi-run test, a
            // configuration change is raised for the selected grid session's key, unless that
            // session is an OnlineEmptySession. The key is null when no grid session is selected.
            if (this.Parent.RescanSessionOnVehicleDimensionChange)
            {
                if (this.parent is MultipleRunsTestViewModel multi)
                {
                    if (multi.SelectedGridSession?.Session?.Session is not OnlineEmptySession)
                    {
                        var key = multi.SelectedGridSession?.Session?.Session?.SessionKey;
                        this.parent.RaiseConfigurationChanged(key, null, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the path follow command.
    /// </summary>
    /// <value>The path follow command.</value>
    public MelmevoCommand PathFollowCommand
    {
        get
        {
            if (this.pathFollowCommand == null)
            {
                this.pathFollowCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnPathFollow, this.CanPathFollow);
            }

            return this.pathFollowCommand;
        }
    }

    /// <summary>
    /// Returns true if can execute PathFollow.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if can execute.</returns>
    private bool CanPathFollow(object parameter)
    {
        return true;
    }

    /// <summary>
    /// Executes PathFollow.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void OnPathFollow(object parameter)
    {
        this.PropertyChanged.Raise(this, "PathFollow");
        // The state from before the dialog is kept so that turning path follow off can still
        // trigger reconfiguration below.
        bool oldPathFollow = PathFollow;

        var vm = new PathFollowSettingsViewModel(this);
        bool? dialogResult = DialogService.MyInstance.ShowDialog(this, vm);
        // A cancelled or null dialog result turns path follow off.
        if (dialogResult.GetValueOrDefault())
        {
            this.PathFollow = true;
            // A clone of the dialog's settings is stored, not the dialog's own instance.
            this.pathFollowSettings = vm.Settings.Clone();
            // New settings start with empty tracking history, the same reset TrackingPoints
            // performs on null.
            this.previousTimeAndHeading.Clear();
            this.previousTrackingLocations.Clear();
            this.previousTrackingBestHeadings.Clear();
            this.yawRateFilters.Clear();
        }
        else
        {
            this.PathFollow = false;
        }

        // A reconfiguration happens when path follow is on now or was on before, outline files
        // exist, and the parent is offline. Off before and off after causes no reconfiguration.
        if ((PathFollow | oldPathFollow) && HasOutlineFiles && !parent.IsInOnlineMode)
        {
            this.parent.RaiseConfigurationChanged();
        }
    }

    /// <summary>
    /// Gets the vehicle style command.
    /// </summary>
    /// <value>The vehicle style command.</value>
    public MelmevoCommand VehicleStyleCommand
    {
        get
        {
            if (this.vehicleStyleCommand == null)
            {
                this.vehicleStyleCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnVehicleStyle, this.CanVehicleStyle);
            }

            return this.vehicleStyleCommand;
        }
    }

    /// <summary>
    /// Returns true if can execute VehicleStyle.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if can execute.</returns>
    private bool CanVehicleStyle(object parameter)
    {
        // Vehicle style is available only offline and only once sessions exist.
        return this.sessions != null && (this.parent != null && !(this.parent.IsInOnlineMode));
    }

    /// <summary>
    /// Executes VehicleStyle.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void OnVehicleStyle(object parameter)
    {
        var vehStyVm = new VehicleStyleDialogViewModel(this);

        // The dialog starts with the current target visibility. Its result is stored inverted as
        // HideTargetsInMap.
        vehStyVm.ShowTargets = this.TargetsVisible;
        var res = DialogService.MyInstance.ShowDialog(this, vehStyVm);

        if (res.GetValueOrDefault())
        {
            UserLevelSettingsForAllPlugins.Settings.ShowVerticesInMap = vehStyVm.ShowVertices;
            UserLevelSettingsForAllPlugins.Settings.HideTargetsInMap = !vehStyVm.ShowTargets;

            this.parent.ParentWindowViewModel.UserConfigCursorDefinition = vehStyVm.CurrentCursorDefinition;

            // User settings are saved before the per-session line styles are applied and saved.
            this.parent.ParentWindowViewModel.SaveUserSettings();
            foreach (string sessionKey in vehStyVm.SubjectTargetTraceSettingsPerSession.Keys)
            {
                // Every session key returned by the dialog is used to look up this.sessions
                // directly, and that session's line styles are then saved with
                // SaveVbsesExceptSessionData.
                this.sessions[sessionKey].SetLineStyles(vehStyVm.SubjectTargetTraceSettingsPerSession[sessionKey]);
                
                this.sessions[sessionKey].SessionData.SaveVbsesExceptSessionData();
            }

            // The broadcast lets other recipients redraw with the new line styles.
            WeakReferenceMessenger.Default.Send(new Messages.MapDrawingLineStyleChangedMessage());
        }
    }

    /// <summary>
    /// Gets the vehicle dimension command.
    /// </summary>
    /// <value>The vehicle dimension command.</value>
    public MelmevoCommand VehicleDimensionCommand
    {
        get
        {
            if (this.vehicleDimensionCommand == null)
            {
                this.vehicleDimensionCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnVehicleDimension, this.CanVehicleDimension);
            }

            return this.vehicleDimensionCommand;
        }
    }

    /// <summary>
    /// Executes VehicleDimension.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void OnVehicleDimension(object parameter)
    {
        // The dialog receives the parent and its rescan-on-dimension-change flag.
        var vd = new VehicleDimensionsDialogViewModel(this.parent, this.parent.RescanSessionOnVehicleDimensionChange, false);
        var res = DialogService.MyInstance.ShowDialog(this, vd);
        if (res.GetValueOrDefault())
        {
            // Accepting always turns dimensions on, so the next VehicleDimensions read builds the
            // shapes.
            this.VehicleDimensionToggled = true;
            WeakReferenceMessenger.Default.Send(new Messages.MapDrawingLineStyleChangedMessage());

            // If vehicle points changed and rescanning is enabled, the dialog's selected session
            // is reprocessed. An OnlineEmptySession is passed to the service. An offline session
            // with data is removed through the service and then reconfigured under its key, which
            // is captured before the removal.
            if (vd.VehiclePointsChanged && this.parent.RescanSessionOnVehicleDimensionChange)
            {
                var changedSession = vd.SessionsList.Find(c => c.SessionKey == vd.SelectedSession.SessionKey);
                if (changedSession.Session is OnlineEmptySession s)
                {
                    this.parent.GetService().OnlineEmptySessionDataChangedMain(this.parent, s);
                }
                else if (changedSession.Session is not OnlineSession && changedSession.SessionData is not null)
                {
                    var key = changedSession.Session.SessionKey;

                    this.parent.GetService().SessionRemovedMain(this.parent, changedSession.Session, false);
                    this.parent.RaiseConfigurationChanged(key);
                }
            }

            // Each key in RotChangedSessionKeys is handled on its own. When Find returns null,
            // changedSession?.Session is null, the "is not OnlineSession" test is true, and a
            // configuration change is still raised for that key.
            foreach (string changedSessionKey in vd.RotChangedSessionKeys)
            {
                var changedSession = vd.SessionsList.Find(c => c.SessionKey == changedSessionKey);
                if (changedSession?.Session is OnlineEmptySession s)
                {
                    this.parent.GetService().OnlineEmptySessionDataChangedMain(this.parent, s);
                }
                else if (changedSession?.Session is not OnlineSession)
                {
                    this.parent.RaiseConfigurationChanged(changedSessionKey);
                }
            }

            PropertyChanged?.Raise(this, "ShowCursorDimensionPoints");
        }
        else
        {
            // Cancelling with HideDimensionsPressed turns dimensions off and drops the cached
            // shapes. A plain cancel changes nothing.
            if (vd.HideDimensionsPressed)
            {
                this.VehicleDimensionToggled = false;

                this.ClearDimensionsIfNotToggled();
            }
        }
    }

    internal void RefreshVehicleDimensionOnMap()
    {
        // The tracking-dimension flag is set, and the cache is dropped so the shapes are rebuilt
        // from current session data on the next read.
        this.trackingDimesnionChanged = true;
        this.vehicleDimensions = null;
        this.PropertyChanged.Raise(this, "VehicleDimensions");
    }

    /// <summary>
    /// Returns true if can execute VehicleDimension.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if can execute.</returns>
    private bool CanVehicleDimension(object parameter)
    {
        // Offline, the command is enabled only when sessions exist. Online without rescanning, it
        // is always enabled. Online with rescanning, it is enabled for a selected
        // OnlineEmptySession in a multi-run test, or otherwise only when no sessions are loaded
        // and no online test is running.
        if (sessions != null && sessions.Count > 0 && !parent.IsInOnlineMode)
        {
            return true;
        }

        if (this.parent.IsInOnlineMode)
        {
            if (this.parent.RescanSessionOnVehicleDimensionChange)
            {
                if (this.parent is MultipleRunsTestViewModel multi && multi.SelectedGridSession?.Session?.Session is OnlineEmptySession)
                {
                    return true;
                }
                
                return this.Parent.SessionInfoList.Count == 0 && !this.Parent.ParentWindowViewModel.IsRunningTestInOnlineMode;
            }
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the change polygon category command.
    /// </summary>
    /// <value>The change polygon category command.</value>
    public MelmevoCommand ChangePolygonCategoryCommand
    {
        get
        {
            if (this.changePolygonCategoryCommand == null)
            {
                this.changePolygonCategoryCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnChangePolygonCategory, this.CanChangePolygonCategory);
            }

            return this.changePolygonCategoryCommand;
        }
    }

    /// <summary>
    /// Executes ChangePolygonCategory.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void OnChangePolygonCategory(object parameter)
    {
        // The parameter must be an AreaCategoryInfo. CanChangePolygonCategory ensures an area is
        // selected before the category is written to it, the polygon is restyled, the shown
        // category is updated and the map is refreshed.
        this.selectedAreaSetting.CategoryKey = ((AreaCategoryInfo)parameter).CategoryKey;
        this.UpdatePolygonFromAreaDetail(this.selectedAreaSetting);
        this.MapRegionSelectedCategory = this.MapRegionAvailableCategories.FirstOrDefault(c => c.CategoryKey == ((AreaCategoryInfo)parameter).CategoryKey);
        if (this.RefreshMapCommand != null)
        {
            this.RefreshMapCommand.Execute(null);
        }
    }

    /// <summary>
    /// Returns true if can execute ChangePolygonCategory.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if can execute.</returns>
    private bool CanChangePolygonCategory(object parameter)
    {
        return this.selectedAreaSetting != null;
    }

    private void OnlineOfflineModeChanged(object o, Messages.OnlineOfflineModeChangedMessage message)
    {
        // The context menu is refreshed first. Going online hides the scale. Going offline shows
        // it, and also turns off satellite and road views when the host has no sessions other than
        // OnlineEmptySession ones.
        RefreshContextMenuAction?.Invoke(this);
        if (message.IsOnline)
        {
            this.HasScale = false;
        }
        else
        {
            this.HasScale = true;
            if (SessionsMaster.Instance.GetSessions(this.parent.HostId).Count(f => f is not OnlineEmptySession) == 0)
            {
                this.HasSatelliteView = false;
                this.HasRoadView = false;
            }
        }

        // Online mode creates the tracking queue if it is missing. Offline mode disposes it and
        // sets it to null, so a later initialisation creates a new one.
        if (message.IsOnline)
        {
            this.InitialiseOnlineProcessingQueueIfRequired();
        }
        else
        {
            this.trackingQueue?.Dispose();
            this.trackingQueue = null;
        }
    }

    private void OnlineConnectionBrokenChanged(object o, Messages.OnlineConnectionBrokenMessage obj)
    {
        // Restoring the connection recreates the queue when allowed. A broken connection disposes
        // it and sets it to null.
        if (!obj.Broken)
        {
            this.InitialiseOnlineProcessingQueueIfRequired();
        }
        else
        {
            this.trackingQueue?.Dispose();
            this.trackingQueue = null;
        }
    }

    private void InitialiseOnlineProcessingQueueIfRequired()
    {
        // A queue is created only if none exists, the parent and its window view model are
        // available, the parent is online, and IsOnlineConnectionBroken2 is false.
        if (this.trackingQueue == null && this.parent is not null && this.parent.ParentWindowViewModel is not null)
        {
            if (this.parent.IsInOnlineMode && !this.parent.ParentWindowViewModel.IsOnlineConnectionBroken2)
            {
                this.trackingQueue = new MapTrackQueue(this);
            }            
        }
    }

    internal void SetLeftMouseButtonMode(eLeftMouseMode value, bool setFromExternal)
    {
        // Selecting Measure while Measure is already active switches to BoxZoom, so the Measure
        // button behaves as a toggle.
        if (object.Equals(value, this.mouseLeftButtonToolMode) && value is eLeftMouseMode.Measure)
        {
            value = eLeftMouseMode.BoxZoom;
        }

        eLeftMouseMode old = this.mouseLeftButtonToolMode;
        // isChanged is computed after that adjustment. For example, Measure selected twice gives
        // BoxZoom, which counts as a change.
        bool isChanged = !Equals(value, this.mouseLeftButtonToolMode);

        this.mouseLeftButtonToolMode = value;
        // The notification is raised even when the mode has not changed.
        this.PropertyChanged.Raise(this, "MouseLeftButtonToolMode");

        // Leaving Delete mode runs ClearMeasurementCommand, if one is set.
        if (isChanged && old is eLeftMouseMode.Delete)
        {
            this.ClearMeasurementCommand?.Execute(null);
        }

        // Changes made with setFromExternal true are not passed on to the graphs. BoxZoom maps to
        // the graphs' ZoomXY and Pan to Pan, while any other mode leaves the graph tool modes
        // unchanged.
        if (!setFromExternal)
        {
            if (value is eLeftMouseMode.BoxZoom or eLeftMouseMode.Pan)
            {
                Graph.eMouseLeftButtonGraphToolMode iconMode = value == eLeftMouseMode.BoxZoom ? Graph.eMouseLeftButtonGraphToolMode.ZoomXY : Graph.eMouseLeftButtonGraphToolMode.Pan;
                foreach (Graph.GraphAreaViewModel gvm in this.parent.GraphVMCollection)
                {
                    gvm.SetLeftButtonToolMode(iconMode, true, false);
                }
            }
        }
    }
}
