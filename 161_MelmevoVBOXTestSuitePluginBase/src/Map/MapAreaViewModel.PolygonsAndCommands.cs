using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
#if !IS_ELECTRON
using System.Windows.Controls.Ribbon;
using Melmevo.Utilities;
#endif

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
    {
        private void UpdatePolygonFromAreaDetail(AreaSettings area)
        {
            DrawingBoardPolygon polygon = mapPolygons.FirstOrDefault(c => c.ExternalID.Equals(area.AreaKey));
            if (polygon != null)
            {
                polygon.Description = area.Caption;
                polygon.FillColour = area.AreaBrush;
                polygon.BorderColour = area.BorderBrush;
            }
        }

        private void UpdateAreaDetailFromPolygon(DrawingBoardPolygon polygon)
        {
            var setting = parent.MySetting.Areas.FirstOrDefault(c => c.AreaKey.Equals(polygon.ExternalID));
            if (setting != null)
            {
                setting.CoOrds = polygon.Points.Select(c => c.Location.Value).ToList();
            }
        }

        internal Dictionary<string, Melmevo.Geodetics.Geodetic> ReferenceGeodetics => referenceGeodetics;

        internal bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;

                    if (positionSetWhenInvisible != null && value)
                    {
                        Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SetPositionsAt(positionSetWhenInvisible);
                            positionSetWhenInvisible = null;
                        }));
                    }

                    if (!visible)
                    {
                        Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            TrackingPoints = null;
                        }));

                    }
                }
            }
        }

        public DrawingBoard.eLeftMouseMode MouseLeftButtonToolMode => mouseLeftButtonToolMode;

        public bool HasRectangleAreaMarking
        {
            get
            {
                if (parent != null && parent.MySetting != null)
                {
                    if (parent.MySetting.AreasToBeCaptured != null)
                        return parent.MySetting.AreasToBeCaptured.Any(c => c.GeometryType == GeometryType.Rectangle);
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        public List<AreaCategoryInfo> MapRegionAvailableCategories
        {
            get
            {
                if (mapRegionAvailableCategories == null && parent != null && parent.MySetting != null && parent.MySetting.AreasToBeCaptured != null)
                {
                    mapRegionAvailableCategories = parent.MySetting.AreasToBeCaptured.ToList();
                }

                return mapRegionAvailableCategories;
            }
        }

        public AreaCategoryInfo MapRegionSelectedCategory
        {
            get { return mapRegionSelectedCategory; }
            set
            {
                if (mapRegionSelectedCategory != value)
                {
                    mapRegionSelectedCategory = value;
                    PropertyChanged.Raise(this, nameof(MapRegionSelectedCategory));
                }
            }
        }

        public bool InternalTestingMode => parent?.ParentWindowViewModel?.InternalTestingMode ?? false;

        public bool Loading
        {
            get { return loading; }
            set
            {
                if (loading != value)
                {
                    loading = value;
                    PropertyChanged.Raise(this, nameof(Loading));
                    parent?.RefreshDrawingInBackgroundProperties();
                }
            }
        }

        public bool HasAreaMarking => parent != null && parent.MySetting != null && parent.MySetting.AreasToBeCaptured != null && parent.MySetting.AreasToBeCaptured.Count() > 0;

        public string SelectedPolygonText
        {
            get => selectedAreaSetting?.Caption;
            set
            {
                if (selectedAreaSetting != null)
                {
                    selectedAreaSetting.Caption = value;
                    UpdatePolygonFromAreaDetail(selectedAreaSetting);
                    RefreshMapCommand?.Execute(null);
                }
            }
        }

        public PluginViewModelBase Parent => parent;

        public Melmevo.Core.MelmevoCommand HeatMapCommand => heatMapCommand ?? (heatMapCommand = new Melmevo.Core.Win.MelmevoCommand(OnHeatMap, CanHeatMap));

        private void OnHeatMap(object parameter)
        {
            HeatMapSettingsViewModel vm = new(this, currentHeatMapSettings);

            if (DialogService.MyInstance.ShowDialog(this, vm) == true)
            {
                HeatMapToggled = true;
                bool updated = (currentHeatMapSettings == null || !currentHeatMapSettings.Channel.Equals(vm.Channel) || currentHeatMapSettings.Absolute != vm.Absolute);

                currentHeatMapSettings = vm;

                PropertyChanged.Raise(this, nameof(HeatMapRadius));
                PropertyChanged.Raise(this, nameof(HeatMapMaxVal));
                PropertyChanged.Raise(this, nameof(HeatMapMinVal));
                PropertyChanged.Raise(this, nameof(HeatMapStartColour));
                PropertyChanged.Raise(this, nameof(HeatMapEndColour));

                if (updated)
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        RefresHeatMapCondition(HeatMapRefreshCallBack);
                    });
                }
                else if (RefreshHeatMapOnlyCommand != null)
                {
                    RefreshHeatMapOnlyCommand.Execute(null);
                }
            }
            else
            {
                HeatMapToggled = false;

                if (!heatMapToggled && RefreshHeatMapOnlyCommand != null)
                {
                    RefreshHeatMapOnlyCommand.Execute(null);
                }
            }
        }

        internal void ClearHeatMapSettings()
        {
            if (HeatMapToggled)
            {
                HeatMapToggled = false;
                currentHeatMapSettings = null;

                if (RefreshHeatMapOnlyCommand != null)
                {
                    RefreshHeatMapOnlyCommand.Execute(null);
                }
            }
        }

        private void HeatMapRefreshCallBack()
        {
            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                if (RefreshHeatMapOnlyCommand != null)
                {
                    RefreshHeatMapOnlyCommand.Execute(null);
                }
            }));
        }

        private bool CanHeatMap(object parameter) => Parent?.IsInOnlineMode == false;

        public bool HeatMapToggled
        {
            get
            {
                return heatMapToggled;
            }
            set
            {
                if (heatMapToggled != value)
                {
                    heatMapToggled = value;
                    PropertyChanged.Raise(this, nameof(HeatMapToggled));
                    PropertyChanged.Raise(this, nameof(HeatMapRadius));
                    PropertyChanged.Raise(this, nameof(HeatMapMaxVal));
                    PropertyChanged.Raise(this, nameof(HeatMapMinVal));
                }
            }
        }

        public double HeatMapRadius => heatMapToggled && currentHeatMapSettings != null ? currentHeatMapSettings.HeatMapRadius : 0;

        public double? HeatMapMaxVal => heatMapToggled && currentHeatMapSettings != null ? (currentHeatMapSettings.Auto ? default(double?) : currentHeatMapSettings.MaxVal) : default(double?);

        public double? HeatMapMinVal => heatMapToggled && currentHeatMapSettings != null ? (currentHeatMapSettings.Auto ? default(double?) : currentHeatMapSettings.MinVal) : default(double?);

        public (double H, double S, double L) HeatMapStartColour => heatMapToggled && currentHeatMapSettings != null ? currentHeatMapSettings.FromHSL : (0, 0, 0);

        public (double H, double S, double L) HeatMapEndColour => heatMapToggled && currentHeatMapSettings != null ? currentHeatMapSettings.ToHSL : (0, 0, 0);

        public bool HasScale
        {
            get
            {
                return hasScale;
            }
            set
            {
                if (hasScale != value)
                {
                    hasScale = value;

                    PropertyChanged.Raise(this, nameof(HasScale));
                }

            }

        }

        public Color SelectedGateColor => PluginViewModelBase.SelectedGateColour;

        public bool HasSatelliteView
        {
            get
            {
                return hasSatelliteView;
            }
            set
            {
                if (hasSatelliteView != value)
                {
                    hasSatelliteView = value;

                    PropertyChanged.Raise(this, nameof(HasSatelliteView));

                    satelliteViewEnabledPreviously = false;
                }
            }
        }

        public bool HasRoadView
        {
            get
            {
                return hasRoadView;
            }
            set
            {
                if (hasRoadView != value)
                {
                    hasRoadView = value;

                    PropertyChanged.Raise(this, nameof(HasRoadView));

                    roadViewEnabledPreviously = false;

                }
            }
        }

        public bool RenameMapRegion
        {
            get { return renameMapRegion; }
            set
            {
                if (renameMapRegion != value)
                {
                    renameMapRegion = value;
                    PropertyChanged.Raise(this, nameof(RenameMapRegion));
                    if (selectedPolygon != null)
                    {
                        selectedPolygon.EditingDescription = value;
                    }
                }
            }
        }

        internal Action MakeZoomToolBarInvisible { get; set; }

        public IMapPoint SelectedMapPoint
        {
            get { return selectedMapPoint; }
            set
            {
                if (selectedMapPoint != value)
                {
                    selectedMapPoint = value;

                    if (!parent.Replaying)
                    {
                        if ((DateTime.UtcNow - userClickedTime).TotalMilliseconds < 500 + (parent.CurrentDay * 500) && selectedMapPoint != null)
                        {
                            var args = new PositionChangedEventArgs(selectedMapPoint.Description, selectedMapPoint.OccuredAt.Time, false, false);

                            WeakReferenceMessenger.Default.Send(new Messages.MapPositionChangedByUserMessage(this, args));
                        }
                    }


                }
            }
        }

        public List<DrawingBoardPoint> NewCursorLocations
        {
            get { return newCursorLocations; }
            set
            {
                newCursorLocations = value;
                PropertyChanged.Raise(this, nameof(NewCursorLocations));
            }
        }

        public List<PluginLevelSessionInfo> Sessions => parent.SessionInfos.Values.Cast<PluginLevelSessionInfo>().ToList();

        public Melmevo.Core.MelmevoCommand DeleteSelectedPolygonCommand => deleteSelectedPolygonCommand ?? (deleteSelectedPolygonCommand = new Melmevo.Core.Win.MelmevoCommand(DeleteSelectedPolygon, CanDeleteSelectedPolygon));

        private void DeleteSelectedPolygon(object parameter)
        {
            var result = MessageBoxHelper.ShowMessage(parent?.ParentWindowViewModel?.MainWindow, string.Format(Properties.Resources.DelelteAreaConfirmation, selectedPolygon.Description), Properties.Resources.Delete, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                parent.MySetting.RemoveArea(selectedPolygon.ExternalID);
                SelectedPolygon.PropertyChanged -= DgPolygon_PropertyChanged;
                MapPolygons.Remove(selectedPolygon);
                RefreshMapCommand?.Execute(null);
            }
        }

        private bool CanDeleteSelectedPolygon(object parameter) => selectedPolygon != null;

        public Melmevo.Core.MelmevoCommand DeleteAllPolygonCommand => deleteAllPolygonCommand ?? (deleteAllPolygonCommand = new Melmevo.Core.Win.MelmevoCommand(DeleteAllPolygon, CanDeleteAllPolygon));

        private void DeleteAllPolygon(object parameter)
        {
            var result = MessageBoxHelper.ShowMessage(parent?.ParentWindowViewModel?.MainWindow, Properties.Resources.DelelteAllAreaConfirmation, Properties.Resources.Delete, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                while (MapPolygons.Count > 0)
                {
                    DrawingBoardPolygon polygon = MapPolygons[0];
                    parent.MySetting.RemoveArea(polygon.ExternalID);
                    polygon.PropertyChanged -= DgPolygon_PropertyChanged;
                    MapPolygons.Remove(polygon);
                }

                RefreshMapCommand?.Execute(null);
            }
        }

        private bool CanDeleteAllPolygon(object parameter) => MapPolygons != null && MapPolygons.Count > 0;

        private bool CanSwapLatLong(object parameter) => true;

        private void OnSwapLatLong(object parameter)
        {
            LatLongSwapViewModel vm = new LatLongSwapViewModel(parent);

            if (DialogService.MyInstance.ShowDialog(this, vm) == true)
            {
                bool updated = false;

                bool compareUpdated = false;

                if (vm.IsReplaceMode)
                {
                    foreach (var kvpair in vm.LatChannelsPerSession)
                    {
                        PluginLevelSessionInfo session = Sessions.Find(c => c.SessionKey == kvpair.Key);
                        Melmevo.DataSource.MelmevoChannel channel = kvpair.Value.ChannelWithContextId(parent);

                        if (!session.Session.LatitudeChannel.Equals(channel))
                        {
                            session.Session.LatitudeChannel = channel;
                            updated = true;

                            DrawingBoardPolyline polyline = mapPolyLines.Find(c => c.Description == session.Session.SessionKey);
                            if (polyline != null)
                            {
                                this.mapPolyLines.Remove(polyline);
                            }
                        }
                    }

                    foreach (var kvpair in vm.LngChannelsPerSession)
                    {
                        PluginLevelSessionInfo session = Sessions.Find(c => c.SessionKey == kvpair.Key);
                        Melmevo.DataSource.MelmevoChannel channel = kvpair.Value.ChannelWithContextId(parent);

                        if (!session.Session.LongitudeChannel.Equals(channel))
                        {
                            session.Session.LongitudeChannel = channel;
                            updated = true;

                            DrawingBoardPolyline polyline = mapPolyLines.Find(c => c.Description == session.Session.SessionKey);
                            if (polyline != null)
                            {
                                this.mapPolyLines.Remove(polyline);
                            }
                        }
                    }

                    foreach (var kvpair in vm.InversionPerSession)
                    {
                        PluginLevelSessionInfo session = Sessions.Find(c => c.SessionKey == kvpair.Key);
                        bool invert = kvpair.Value;

                        if (session.Session.InvertLongitude != invert)
                        {
                            session.Session.InvertLongitude = invert;
                            updated = true;

                            DrawingBoardPolyline polyline = mapPolyLines.Find(c => c.Description == session.Session.SessionKey);
                            if (polyline != null)
                            {
                                this.mapPolyLines.Remove(polyline);
                            }
                        }
                    }

                    foreach (string channelName in xyComparisonSettings.Keys.ToList())
                    {
                        var item = xyComparisonSettings[channelName];

                        if (item != null && item.IsActive)
                        {
                            item.LatitudeChannel = null;
                            item.LongitudeChannel = null;
                            compareUpdated = true;
                            RemoveOutlineFile("XYCompare_" + channelName);
                        }
                    }
                }

                if (vm.IsCompareMode)
                {
                    foreach (var kvpair in vm.CompareSettingsPerSession)
                    {
                        xyComparisonSettings.TryGetValue(kvpair.Key, out XYComparisonSettings currentSetting);

                        XYComparisonSettings newSetting = kvpair.Value;

                        if (newSetting != null)
                        {
                            double logRate = Sessions.Find(c => c.SessionKey == kvpair.Key)?.Session?.LogRate ?? 100d;

                            if (logRate > 0)
                            {
                                double logPeriod = 1 / logRate;

                                double newLag = Math.Round(newSetting.TimeLagSeconds / logPeriod) * logPeriod;

                                newLag = Math.Round(newLag * logRate) / logRate;

                                if (newLag != newSetting.TimeLagSeconds)
                                {
                                    newSetting.TimeLagSeconds = newLag;
                                }
                            }

                        }

                        bool equalLat = object.Equals(currentSetting?.LatitudeChannel, newSetting?.LatitudeChannel);
                        bool equalLng = object.Equals(currentSetting?.LongitudeChannel, newSetting?.LongitudeChannel);
                        bool equalCourse = object.Equals(currentSetting?.HeadingChannel, newSetting?.HeadingChannel);
                        bool equalInv = (currentSetting?.InvertLongitude ?? false) == (newSetting?.InvertLongitude ?? false);
                        bool equalLag = (currentSetting?.TimeLagSeconds ?? 0) == (newSetting?.TimeLagSeconds ?? 0);
                        bool equalAuto = (currentSetting?.AutoDetectTimeLag ?? false) == (newSetting?.AutoDetectTimeLag ?? false);

                        if (!(equalLat && equalLng && equalCourse && equalInv && equalLag && equalAuto))
                        {
                            xyComparisonSettings[kvpair.Key] = newSetting;

                            compareUpdated = true;

                            bool activeBefore = currentSetting != null && currentSetting.IsActive;
                            bool activeAfter = newSetting != null && newSetting.IsActive;

                            if (!activeBefore && activeAfter)
                            {
                                autoAddXYCompareChannelPending = true;
                            }

                            RemoveOutlineFile("XYCompare_" + kvpair.Key);
                        }
                    }
                }

                bool refColourChanged = CompareReferenceColour != vm.SelectedReferenceColour;

                if (refColourChanged)
                {
                    CompareReferenceColour = vm.SelectedReferenceColour;
                }

                if (updated)
                {
                    parent.RaiseConfigurationChanged(null, null, true);
                }
                else if (compareUpdated)
                {
                    parent.RaiseConfigurationChanged(null, null, false);
                }
                else if (refColourChanged)
                {
                    foreach (OutlineFile outlineFile in outlineFiles.Where(o => o.Id != null && o.Id.StartsWith("XYCompare_")).ToList())
                    {
                        outlineFile.Colour = CompareReferenceColour;
                        outlineFile.ColourPreAssigned = true;
                    }

                    foreach (DrawingBoardPolyline polyline in mapPolyLines.Where(c => c.ExternalTextId != null && c.ExternalTextId.StartsWith("XYCompare_")).ToList())
                    {
                        mapPolyLines.Remove(polyline);
                    }

                    Draw(false);
                }
            }
        }

        public Melmevo.Core.MelmevoCommand SwapLatLongCommand => swapLatLongCommand ?? (swapLatLongCommand = new Melmevo.Core.Win.MelmevoCommand(OnSwapLatLong, CanSwapLatLong));

        public Melmevo.Core.MelmevoCommand MeasureResultsCommand => measureResultsCommand ?? (measureResultsCommand = new Melmevo.Core.Win.MelmevoCommand(OnMeasurementResult, CanMeasurementResult));

        private bool CanMeasurementResult(object parameter) => true;

        private void OnMeasurementResult(object parameter)
        {
        }

        private void CursorDefenition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged.Raise(this, nameof(CursorShapes));
        }

        private bool CanMapCursor(object parameter)
        {
            return true;
        }

        public ICommand RefreshMapCommand
        {
            get { return refreshMapCommand; }
            set
            {
                if (value != null)
                    refreshMapCommand = value;
            }
        }

        public ICommand ClearMeasurementCommand
        {
            get { return clearMeasurementCommand; }
            set
            {
                if (value != null)
                    clearMeasurementCommand = value;
            }
        }

        public ICommand RefreshHeatMapOnlyCommand
        {
            get { return refreshHeatMapOnlyCommand; }
            set
            {
                if (value != null)
                    refreshHeatMapOnlyCommand = value;
            }
        }

        public ICommand RotateSelectedPolygonAntiClockwiseCommand
        {
            get { return rotateSelectedPolygonAntiClockwiseCommand; }
            set
            {
                if (value != null)
                    rotateSelectedPolygonAntiClockwiseCommand = value;
            }
        }

        public ICommand RotateSelectedPolygonClockwiseCommand
        {
            get { return rotateSelectedPolygonClockwiseCommand; }
            set
            {
                if (value != null)
                    rotateSelectedPolygonClockwiseCommand = value;
            }
        }

        public ICommand MapZoomDefaultCommand
        {
            get { return mapZoomDefaultCommand; }
            set
            {
                if (value != null)
                    mapZoomDefaultCommand = value;
            }
        }

        public ICommand MapZoomInCommand
        {
            get { return mapZoomInCommand; }
            set
            {
                if (value != null)
                    mapZoomInCommand = value;
            }
        }

        public ICommand MapZoomOutCommand
        {
            get { return mapZoomOutCommand; }
            set
            {
                if (value != null)
                    mapZoomOutCommand = value;
            }
        }

        public ICommand ClearTrackingPointsCommand
        {
            get { return clearTrackingPointsCommand; }
            set
            {
                if (value != null)
                    clearTrackingPointsCommand = value;
            }
        }

        public ICommand ClearMapToolTipCommand
        {
            get
            {
                return clearMapToolTipCommand;
            }
            set
            {
                if (value != null)
                    clearMapToolTipCommand = value;
            }
        }

        public Melmevo.Core.MelmevoCommand PolygonPointsTransformedCommand => polygonPointsTransformedCommand ?? (polygonPointsTransformedCommand = new Melmevo.Core.Win.MelmevoCommand(PolygonPointsTransformed, CanPolygonPointsTransformed));

        private bool CanPolygonPointsTransformed(object parameter) => true;

        private void PolygonPointsTransformed(object parameter)
        {
            DrawingBoardPolygon polygon = (DrawingBoardPolygon)parameter;
            UpdateAreaDetailFromPolygon(polygon);
        }

        public List<DrawingBoardPolyline> MapPolyLines => mapPolyLines;

        public List<DrawingBoardPolyline> MarkerLines => markerLines;

        public List<DrawingBoardPolylineRegion> MapPolyLineRegions => mapPolyLineRegions;

        public List<DrawingBoardPolygon> MapPolygons => mapPolygons;
    }
}
