/*
 * Draws ADAS scene data on two drawing boards and keeps them redrawn and selected in step: a
 * subject vehicle and target vehicles on vehiclesBoard, and lanes, static targets and sign posts
 * on lanesBoard. Each collection property's change callback moves item, collection and
 * dimension-point event hooks from the old value to the new one, so later edits all lead to Draw,
 * which rebuilds the shapes from scratch. Selection runs both ways. A board-level selection in
 * SelectedPointOrLine or SelectedPolygon is copied into the typed selection properties while
 * selectionChangedByControl is set, and a typed property set from outside pushes a selection onto
 * a board through MakeSelection. Resize, splitter, lane-change and tab events wait on short delays
 * or timers before they redraw, zoom or broadcast.
 */
#region Using Directives

using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using GMap.NET.WindowsPresentation;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.WPF.Controls.Properties;
using Visibility = System.Windows.Visibility;
using Point = Melmevo.Maths.Point;
using Geometry = Melmevo.Maths.Geometry;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

#endregion

namespace Melmevo.WPF.Controls
{
    public partial class ADASVisualiser : UserControl, IDisposable
    {
        #region Control Events
        #region Live Data
        #region Control

        /// <summary>
        /// Registered without change metadata, so setting it runs no redraw or selection logic in
        /// this control.
        /// </summary>
        public static readonly DependencyProperty LiveDataControlProperty =
            DependencyProperty.Register("LiveDataControl", typeof(UserControl), typeof(ADASVisualiser));

        public UserControl LiveDataControl
        {
            get
            {
                return (UserControl)GetValue(LiveDataControlProperty);
            }

            set
            {
               SetValue(LiveDataControlProperty, value);
            }
        }
        #endregion

        #region SelectedObjects

        #region SelectedVehicle

        /// <summary>
        /// An outside change of this value highlights the matching polygon on vehiclesBoard through
        /// the callback below.
        /// </summary>
        public static readonly DependencyProperty SelectedVehicleProperty =
            DependencyProperty.Register("SelectedVehicle", typeof(IVehicle), typeof(ADASVisualiser),
               new PropertyMetadata(null, SelectedVehicleChanged));
        /// <summary>
        /// Finds the vehiclesBoard polygon whose ExternalID equals the vehicle's Id and asks the
        /// board to select it. It returns at once while the control is itself copying a board
        /// selection into this property, so a board click does not echo a MakeSelection back to the
        /// board. When the vehicle is null or has no polygon, MakeSelection receives null.
        /// </summary>
        private static void SelectedVehicleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = d as ADASVisualiser;
            if (ctl.selectionChangedByControl)
            {
                return;
            }

            // Polygons are matched on ExternalID, which GetPolygonsOfVehicles fills with each
            // vehicle's Id.
            var polygon = ctl.SelectedVehicle != null ? ctl.vehiclesBoard.Polygons.Find(c => c.ExternalID == ctl.SelectedVehicle.Id) : null;
            // A polygon that is already selected needs no call, so the same shape is not selected
            // twice.
            if (polygon != null && polygon.Selected)
            {
                return;
            }

            ctl.vehiclesBoard.MakeSelection(polygon);

        }

        public IVehicle SelectedVehicle
        {
            get
            {
                return (IVehicle)GetValue(SelectedVehicleProperty);
            }

            set
            {
               SetValue(SelectedVehicleProperty, value);
            }
        }
        #endregion
        #region SelectedLaneKey

        public static readonly DependencyProperty SelectedLaneKeyProperty =
            DependencyProperty.Register("SelectedLaneKey", typeof(string), typeof(ADASVisualiser),
               new PropertyMetadata(null, SelectedLaneKeyChanged));

        /// <summary>
        /// Copies an outside lane-key change onto lanesBoard. Every polyline whose
        /// ExternalReferenceKey equals the key and is not yet selected is passed to MakeSelection.
        /// An empty key while a lane polyline is selected clears the board selection instead.
        /// </summary>
        private static void SelectedLaneKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = d as ADASVisualiser;
            if (ctl.selectionChangedByControl)
            {
                return;
            }
            // Lazy query, and null for an empty key; it is only enumerated by the ForEach further
            // down.
            var polylines = !string.IsNullOrEmpty(ctl.SelectedLaneKey) ? ctl.lanesBoard.PolyLines.Where(c => c.ExternalReferenceKey == ctl.SelectedLaneKey) : null;
            // True only when the board's selected shape is a polyline whose key matches a lane in
            // Lanes, so a selected point is left alone by the clearing branch.
            var polylineAlreadySelected = ctl.lanesBoard.SelectedShape != null && ctl.lanesBoard.SelectedShape is DrawingBoardPolyline ? ctl.Lanes.Any(c => c.Item1== ((DrawingBoardPolyline)ctl.lanesBoard.SelectedShape).ExternalReferenceKey) : false;

            if (polylines == null && polylineAlreadySelected)
            {
                ctl.lanesBoard.MakeSelection(null);
                return;
            }

            if (polylines != null)
            {
                // Only polylines not yet selected are passed on, so shapes that are already
                // highlighted are not selected again.
                polylines.Where(c => !c.Selected).ToList().ForEach(f =>
                {
                    ctl.lanesBoard.MakeSelection(f);

                });
            }

        }

        public string SelectedLaneKey
        {
            get
            {
                return (string)GetValue(SelectedLaneKeyProperty);
            }

            set
            {
               SetValue(SelectedLaneKeyProperty, value);
            }
        }
        #endregion
        #region SelectedStarticTarget

        public static readonly DependencyProperty SelectedStarticTargetProperty =
            DependencyProperty.Register("SelectedStarticTarget", typeof(IStaticTarget), typeof(ADASVisualiser),
               new PropertyMetadata(null, SelectedStarticTargetChanged));
        /// <summary>
        /// Pushes an outside static-target selection onto lanesBoard, whose Points list holds both
        /// static targets and sign posts matched by ExternalID. The local named signPost holds the
        /// StaticTargets entry whose Id equals the board's selected shape. Because &amp;&amp; binds
        /// before ||, the board is cleared (point is null) when a static target is shown selected
        /// and the new value has no point. A point that is found is selected only if it is not
        /// already selected.
        /// </summary>
        private static void SelectedStarticTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = d as ADASVisualiser;
            if (ctl.selectionChangedByControl)
            {
                return;
            }

            // Null when nothing is selected or the target has no drawn point, for example because
            // it had no location when Draw ran.
            DrawingBoardPoint point = ctl.SelectedStarticTarget != null ? ctl.lanesBoard.Points.Find(c => c.ExternalID == ctl.SelectedStarticTarget.Id) : null;
            var signPost = ctl.lanesBoard.SelectedShape != null ? ctl.StaticTargets.FirstOrDefault(c => c.Id == ctl.lanesBoard.SelectedShape.ExternalID) : null;

            if (point == null && signPost != null || point != null && !point.Selected)
            {
                ctl.lanesBoard.MakeSelection(point);
            }
        }

        public IStaticTarget SelectedStarticTarget
        {
            get
            {
                return (IStaticTarget)GetValue(SelectedStarticTargetProperty);
            }

            set
            {
               SetValue(SelectedStarticTargetProperty, value);
            }
        }
        #endregion
        #region SelectedSignPost

        public static readonly DependencyProperty SelectedSignPostProperty =
            DependencyProperty.Register("SelectedSignPost", typeof(ISignPost), typeof(ADASVisualiser),
               new PropertyMetadata(null, SelectedSignPostChanged));
        /// <summary>
        /// Same rule as the static-target callback, checked against SignPosts. It clears the board
        /// when the board's current selection is a sign post and the new value has no point, and
        /// otherwise selects the found point unless it is already selected.
        /// </summary>
        private static void SelectedSignPostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = d as ADASVisualiser;
            if (ctl.selectionChangedByControl)
            {
                return;
            }

            DrawingBoardPoint point = ctl.SelectedSignPost != null ? ctl.lanesBoard.Points.Find(c => c.ExternalID == ctl.SelectedSignPost.Id) : null;
            var signPost = ctl.lanesBoard.SelectedShape != null ? ctl.SignPosts.FirstOrDefault(c => c.Id== ctl.lanesBoard.SelectedShape.ExternalID) : null;

            if (point == null && signPost != null || point != null && !point.Selected)
            {
                ctl.lanesBoard.MakeSelection(point);
            }
        }

        public ISignPost SelectedSignPost
        {
            get
            {
                return (ISignPost)GetValue(SelectedSignPostProperty);
            }

            set
            {
               SetValue(SelectedSignPostProperty, value);
            }
        }
        #endregion

        #region SelectedPointOrLine

        /// <summary>
        /// Holds a board shape; its callback spreads that shape over the typed lane, static-target
        /// and sign-post selections.
        /// </summary>
        public static readonly DependencyProperty SelectedPointOrLineProperty =
            DependencyProperty.Register("SelectedPointOrLine", typeof(IMapObject), typeof(ADASVisualiser),
               new PropertyMetadata(null, SelectedPointOrLineChanged));

        /// <summary>
        /// Turns a board-level selection into the typed properties. A polyline sets SelectedLaneKey
        /// from its ExternalReferenceKey and clears both point selections. A point is looked up by
        /// ExternalID in both StaticTargets and SignPosts, and each lookup gives null when nothing
        /// matches. Null clears all three, and any other IMapObject type leaves them as they were.
        /// </summary>
        private static void SelectedPointOrLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            // Stays set for the whole update, so the typed callbacks return early instead of
            // calling MakeSelection on the board that produced this selection; finally resets it
            // even when a lookup throws.
            ctl.selectionChangedByControl = true;
            try
            {
                if (ctl.SelectedPointOrLine != null)
                {
                    if (ctl.SelectedPointOrLine is DrawingBoardPolyline)
                    {
                        ctl.SelectedLaneKey = (ctl.SelectedPointOrLine as DrawingBoardPolyline).ExternalReferenceKey;
                        ctl.SelectedStarticTarget = null;
                        ctl.SelectedSignPost = null;
                    }
                    else if (ctl.SelectedPointOrLine is DrawingBoardPoint)
                    {
                        var pointId = (ctl.SelectedPointOrLine as DrawingBoardPoint).ExternalID;
                        // A null collection gives a null selection rather than a lookup.
                        ctl.SelectedStarticTarget = ctl.StaticTargets == null ? null : ctl.StaticTargets.FirstOrDefault(c => c.Id == pointId);
                        ctl.SelectedSignPost = ctl.SignPosts == null ? null : ctl.SignPosts.FirstOrDefault(c => c.Id == pointId);
                        ctl.SelectedLaneKey = null;
                    }
                }
                else
                {
                    ctl.SelectedLaneKey = null;
                    ctl.SelectedStarticTarget = null;
                    ctl.SelectedSignPost = null;
                }
            }
            finally
            {
                ctl.selectionChangedByControl = false;

            }
        }

        public IMapObject SelectedPointOrLine
        {
            get
            {
                return (IMapObject)GetValue(SelectedPointOrLineProperty);
            }

            set
            {
               SetValue(SelectedPointOrLineProperty, value);
            }
        }
        #endregion
        #region SelectedPolygon

        /// <summary>
        /// Holds a board polygon; its callback turns it into SelectedVehicle.
        /// </summary>
        public static readonly DependencyProperty SelectedPolygonProperty =
            DependencyProperty.Register("SelectedPolygon", typeof(IMapObject), typeof(ADASVisualiser),
               new PropertyMetadata(null, SelectedPolygonChanged));

        /// <summary>
        /// Maps a selected polygon to SelectedVehicle. An ExternalID equal to the subject vehicle's
        /// Id selects the subject. Otherwise the first target with that Id is chosen, or null when
        /// none matches. Null, or anything that is not a DrawingBoardPolygon, clears
        /// SelectedVehicle.
        /// </summary>
        private static void SelectedPolygonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            // Makes SelectedVehicleChanged return early, so writing SelectedVehicle here does not
            // call MakeSelection on vehiclesBoard.
            ctl.selectionChangedByControl = true;
            try
            {
                if (ctl.SelectedPolygon != null)
                {
                    if (ctl.SelectedPolygon is DrawingBoardPolygon)
                    {
                        var polygonId = (ctl.SelectedPolygon as DrawingBoardPolygon).ExternalID;
                        // This dereferences TargetVehicles with no null check, so it must be set
                        // whenever a target polygon can be selected.
                        if (ctl.SubjectVehicle != null && ctl.SubjectVehicle.Id == polygonId)
                        {
                            ctl.SelectedVehicle = ctl.SubjectVehicle;
                        }
                        else
                        {
                            ctl.SelectedVehicle = ctl.TargetVehicles.FirstOrDefault(c => c.Id == polygonId);
                        }
                    }
                    else
                    {
                        ctl.SelectedVehicle = null;
                    }

                }
                else
                {
                    ctl.SelectedVehicle = null;
                }
            }
            finally
            {
                ctl.selectionChangedByControl = false;

            }
        }

        public IMapObject SelectedPolygon
        {
            get
            {
                return (IMapObject)GetValue(SelectedPolygonProperty);
            }

            set
            {
               SetValue(SelectedPolygonProperty, value);
            }
        }
        #endregion
        #region DeleteSelectionCommand
        /// <summary>
        /// Created on first read of DeleteSelectionCommand and reused after that.
        /// </summary>
        private Core.MelmevoCommand deleteSelectionCommand;

        public Core.MelmevoCommand DeleteSelectionCommand
        {
            get
            {
                // OnDeleteSelection is the action and CanDeleteSelection decides whether it can
                // run.
                return deleteSelectionCommand ?? (deleteSelectionCommand = new Core.Win.MelmevoCommand(OnDeleteSelection, CanDeleteSelection));
            }
        }

        /// <summary>
        /// True when a lane key, a sign post or a static target is selected; the Delete key handler
        /// uses the same test before deleting.
        /// </summary>
        private bool CanDeleteSelection(object parameter)
        {
            return !string.IsNullOrEmpty(SelectedLaneKey) || SelectedSignPost != null || SelectedStarticTarget != null;
            
        }

        /// <summary>
        /// Removes at most one selected item from its source collection, checking lane, then sign
        /// post, then static target, so a lane selection wins when several are set. Removal happens
        /// only when the bound collection also implements the non-generic IList; other sequences
        /// are not touched. The display is updated through that collection's own change
        /// notification, if it has one, not by a Draw call here.
        /// </summary>
        private void OnDeleteSelection(object parameter)
        {
            {
                if (!string.IsNullOrEmpty(SelectedLaneKey))
                {
                    if (Lanes is System.Collections.IList lanes)
                    {
                        // Lanes are tuples keyed by Item1, so the tuple is found by its key before
                        // it is removed.
                        var laneToRemove = Lanes.FirstOrDefault(c => c.Item1== SelectedLaneKey);
                        lanes.Remove(laneToRemove);
                    }
                }
                else if (SelectedSignPost != null)
                {
                    if (SignPosts is System.Collections.IList SignPostsList)
                    {
                        SignPostsList.Remove(SelectedSignPost);
                    }
                }
                else if(SelectedStarticTarget!=null)
                {
                    if (StaticTargets is System.Collections.IList StaticTargetsList)
                    {
                        StaticTargetsList.Remove(SelectedStarticTarget);
                    }
                }
            }

        }

       
        #endregion

        #region SubjectVehicle

        /// <summary>
        /// Any new subject vehicle redraws, and its later edits redraw through the hooks attached
        /// in the callback.
        /// </summary>
        public static readonly DependencyProperty SubjectVehicleProperty =
            DependencyProperty.Register("SubjectVehicle", typeof(IVehicle), typeof(ADASVisualiser),
               new PropertyMetadata(null, SubjectVehicleChanged));
        /// <summary>
        /// Moves event hooks from the old subject vehicle to the new one: the vehicle's
        /// PropertyChanged, its Dimensions CollectionChanged when that collection notifies, and
        /// each dimension point's PropertyChanged. Unhooking first stops a replaced vehicle from
        /// triggering redraws. A null new value only unhooks and does not redraw.
        /// </summary>
        private static void SubjectVehicleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as ADASVisualiser;
            var oldValue = e.OldValue as IVehicle;
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= sender.SubjectVehicle_PropertyChanged;
                if (oldValue.Dimensions != null)
                {
                    if (oldValue.Dimensions is INotifyCollectionChanged notifyOld)
                    {
                        notifyOld.CollectionChanged -= sender.SubjectVehicleDimesions_CollectionChanged;
                    }

                    // ToList takes a snapshot of the points, so handlers are detached from the
                    // points present now.
                    oldValue.Dimensions.ToList().ForEach(f => {
                        f.PropertyChanged -= sender.SubjectVehicle_PropertyChanged;
                    });
                }
            }
            var newValue = e.NewValue as IVehicle;
            if (newValue != null)
            {
                newValue.PropertyChanged += sender.SubjectVehicle_PropertyChanged;
                if (newValue.Dimensions != null)
                {
                    // Records that the dimension hooks are in place, so
                    // SubjectVehicle_PropertyChanged does not attach them a second time.
                    sender.subjectDimesnionsChecked = true;
                    if (newValue.Dimensions is INotifyCollectionChanged notifyNew)
                    {
                        notifyNew.CollectionChanged += sender.SubjectVehicleDimesions_CollectionChanged;
                    }

                    newValue.Dimensions.ToList().ForEach(f =>
                    {
                        f.PropertyChanged += sender.SubjectVehicle_PropertyChanged;
                    });
                }
                sender.Draw();
            }
        }

        /// <summary>
        /// Set once the subject's dimension hooks are attached, either when the vehicle is assigned
        /// with Dimensions present or on its first property change after Dimensions appears.
        /// </summary>
        private bool subjectDimesnionsChecked;

        /// <summary>
        /// Keeps the per-point hooks in step with the subject's Dimensions collection: removed
        /// points are unhooked, added points are hooked, then the scene is redrawn. Items must be
        /// IDimensionPoint, or the foreach cast throws.
        /// </summary>
        private void SubjectVehicleDimesions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
              if (e.OldItems != null)
            {
                foreach (IDimensionPoint item in e.OldItems)
                {
                    item.PropertyChanged -= SubjectVehicle_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (IDimensionPoint item in e.NewItems)
                {
                    item.PropertyChanged += SubjectVehicle_PropertyChanged;
                }
            }
            Draw();
        }

        /// <summary>
        /// Handles changes from both the subject vehicle and its dimension points and redraws every
        /// time. For a dimension point the sender is not an IVehicle, so vehicle is null. Points
        /// are hooked only after subjectDimesnionsChecked has become true, so for them the
        /// &amp;&amp; stops before vehicle is read.
        /// </summary>
        private void SubjectVehicle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vehicle = sender as IVehicle;
            // A vehicle assigned while its Dimensions was null gets its dimension hooks here, on
            // the first change after Dimensions is set.
            if (!subjectDimesnionsChecked && vehicle.Dimensions != null)
            {
                subjectDimesnionsChecked = true;
                if (vehicle.Dimensions is INotifyCollectionChanged notifyNew)
                {
                    notifyNew.CollectionChanged += SubjectVehicleDimesions_CollectionChanged;
                }

                vehicle.Dimensions.ToList().ForEach(f =>
                {
                    f.PropertyChanged += SubjectVehicle_PropertyChanged;
                });
            }
            Draw();
        }

        public IVehicle SubjectVehicle
        {
            get
            {
                return (IVehicle)GetValue(SubjectVehicleProperty);
            }

            set
            {
               SetValue(SubjectVehicleProperty, value);
            }
        }
        #endregion

        #region TargetVehicles

        /// <summary>
        /// A new target sequence is hooked item by item and then drawn; see the callback below.
        /// </summary>
        public static readonly DependencyProperty TargetVehiclesProperty =
            DependencyProperty.Register("TargetVehicles", typeof(IEnumerable<IVehicle>), typeof(ADASVisualiser),
               new PropertyMetadata(null, TargetVehiclesChanged));
        /// <summary>
        /// Applies the same hook transfer as the subject vehicle to every target in the old and new
        /// sequences, and to the sequence itself when it notifies. Targets_CollectionChanged is
        /// attached both to the outer sequence and to each target's Dimensions collection, so it
        /// handles vehicles and dimension points alike. A new non-null value triggers one Draw.
        /// </summary>
        private static void TargetVehiclesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            var oldValue = e.OldValue as IEnumerable<IVehicle>;
            if (oldValue != null)
            {
                // The snapshot lets handlers be removed from each old target and its points before
                // the old sequence's own hook is dropped.
                oldValue.ToList().ForEach(c =>
                {
                    c.PropertyChanged -= ctl.Target_PropertyChanged;
                    if (c.Dimensions != null)
                    {
                        if (c.Dimensions is INotifyCollectionChanged notifyDimensions)
                        {
                            notifyDimensions.CollectionChanged -= ctl.Targets_CollectionChanged;
                        }

                        c.Dimensions.ToList().ForEach(f => {
                            f.PropertyChanged -= ctl.Target_PropertyChanged;
                        });
                    }
                });
                if (oldValue is INotifyCollectionChanged notifyOld)
                {
                    notifyOld.CollectionChanged -= ctl.Targets_CollectionChanged;
                }

            }
            var newValue = e.NewValue as IEnumerable<IVehicle>;
            if (newValue != null)
            {
                newValue.ToList().ForEach(c =>
                    {
                        c.PropertyChanged += ctl.Target_PropertyChanged;
                        if (c.Dimensions != null)
                        {
                            if (c.Dimensions is INotifyCollectionChanged notifyDimensions)
                            {
                                notifyDimensions.CollectionChanged += ctl.Targets_CollectionChanged;
                            }

                            c.Dimensions.ToList().ForEach(f =>
                            {
                                f.PropertyChanged += ctl.Target_PropertyChanged;
                            });
                        }
                    });
                if (newValue is INotifyCollectionChanged notifyNew)
                {
                    notifyNew.CollectionChanged += ctl.Targets_CollectionChanged;
                }

                ctl.Draw();

            }
        }

        /// <summary>
        /// Any property change on a target or one of its dimension points redraws; there is no
        /// filter on property names here.
        /// </summary>
        private void Target_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Draw();
        }
        /// <summary>
        /// Serves two kinds of collection: the target list, whose items are vehicles, and each
        /// vehicle's Dimensions, whose items are points. Every item is cast to
        /// INotifyPropertyChanged and hooked to Target_PropertyChanged. Only items that are an
        /// IVehicle with Dimensions also have their dimension collection and points hooked or
        /// unhooked. Example: adding a target with four points attaches five PropertyChanged
        /// handlers, plus one CollectionChanged handler if its Dimensions notifies, then redraws.
        /// </summary>
        private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= Target_PropertyChanged;
                    if (item is IVehicle && ((IVehicle)item).Dimensions != null)
                    {
                        if (((IVehicle)item).Dimensions is INotifyCollectionChanged notifyOld)
                        {
                            notifyOld.CollectionChanged -= Targets_CollectionChanged;
                        }

                        ((IVehicle)item).Dimensions.ToList().ForEach(f => {
                            f.PropertyChanged -= Target_PropertyChanged;
                        });
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {

                    item.PropertyChanged += Target_PropertyChanged;
                    if (item is IVehicle && ((IVehicle)item).Dimensions != null)
                    {
                        if (((IVehicle)item).Dimensions is INotifyCollectionChanged notifyOld)
                        {
                            notifyOld.CollectionChanged += Targets_CollectionChanged;
                        }

                        ((IVehicle)item).Dimensions.ToList().ForEach(f => {
                            f.PropertyChanged += Target_PropertyChanged;
                        });
                    }
                }
            }
            Draw();
        }

        public IEnumerable<IVehicle> TargetVehicles
        {
            get
            {
                return (IEnumerable<IVehicle>)GetValue(TargetVehiclesProperty);
            }

            set
            {
               SetValue(TargetVehiclesProperty, value);
            }
        }
        #endregion

        #region ShowDefaultLabelsWhenNotSpecified

        /// <summary>
        /// Defaults to false, so items without a label or caption are drawn with empty captions
        /// until this is turned on.
        /// </summary>
        public static readonly DependencyProperty ShowDefaultLabelsWhenNotSpecifiedProperty =
            DependencyProperty.Register("ShowDefaultLabelsWhenNotSpecified", typeof(bool), typeof(ADASVisualiser),
               new PropertyMetadata(false, ShowDefaultLabelChanged));

        /// <summary>
        /// Default labels affect polygon, polyline and point captions, so any change redraws
        /// everything.
        /// </summary>
        private static void ShowDefaultLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            ctl.Draw();
        }

        public bool ShowDefaultLabelsWhenNotSpecified
        {
            get
            {
                return (bool)GetValue(ShowDefaultLabelsWhenNotSpecifiedProperty);
            }

            set
            {
               SetValue(ShowDefaultLabelsWhenNotSpecifiedProperty, value);
            }
        }
        #endregion
        #region Lanes

        /// <summary>
        /// Each entry pairs a lane key (Item1) with its LaneDefinition; the key drives selection,
        /// deletion and default captions.
        /// </summary>
        public static readonly DependencyProperty LanesProperty =
            DependencyProperty.Register("Lanes", typeof(IEnumerable<(string, LaneDefinition)>), typeof(ADASVisualiser),
               new PropertyMetadata(null, LanesChanged));

        /// <summary>
        /// Lane entries are value tuples and raise no property events, so only the collection's
        /// CollectionChanged is moved from the old value to the new one before a redraw.
        /// </summary>
        private static void LanesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            var oldValue = e.OldValue as IEnumerable<(string, LaneDefinition)>;
            if (oldValue != null)
            {
                if (oldValue is INotifyCollectionChanged notifyOld)
                {
                    notifyOld.CollectionChanged -= ctl.Lanes_CollectionChanged;
                }

            }
            var newValue = e.NewValue as IEnumerable<(string, LaneDefinition)>;
            if (newValue != null)
            {
                if (newValue is INotifyCollectionChanged notifyNew)
                {
                    notifyNew.CollectionChanged += ctl.Lanes_CollectionChanged;
                }

                ctl.Draw();

            }

        }
        /// <summary>
        /// Waits for lane edits to stop before redrawing. Each change disposes any pending timer
        /// and starts a fresh one-shot timer due in 1000 ms (a period of -1 means it does not
        /// repeat). Example: five lanes added within half a second cancel four timers and cause a
        /// single Draw about one second after the last addition.
        /// </summary>
        private void Lanes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lanesChangedDelayTimer?.Dispose();
            lanesChangedDelayTimer = new Timer(DrawWithDelayOnLaneChange, null, 1000, -1);
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires, so it clears the timer field and
        /// hands Draw to Helper.TryInvokeOnOwningDispatcher for the control's dispatcher.
        /// </summary>
        private void DrawWithDelayOnLaneChange(object state)
        {
            lanesChangedDelayTimer?.Dispose();
            lanesChangedDelayTimer = null;

            Helper.TryInvokeOnOwningDispatcher(this, () =>
            {
                Draw();
            });
        }

        public IEnumerable<(string, LaneDefinition)> Lanes
        {
            get
            {
                return (IEnumerable<(string, LaneDefinition)>)GetValue(LanesProperty);
            }

            set
            {
               SetValue(LanesProperty, value);
            }
        }
        #endregion
        #region LiveDataRequired

        /// <summary>
        /// Defaults to true and has no change callback.
        /// </summary>
        public static readonly DependencyProperty LiveDataRequiredProperty =
            DependencyProperty.Register("LiveDataRequired", typeof(bool), typeof(ADASVisualiser),
               new PropertyMetadata(true));

        public bool LiveDataRequired
        {
            get
            {
                return (bool)GetValue(LiveDataRequiredProperty);
            }

            set
            {
                SetValue(LiveDataRequiredProperty, value);
            }
        }
        #endregion
        #region NumberOfVboxTargetsInUse

        public static readonly DependencyProperty NumberOfVboxTargetsInUseProperty =
            DependencyProperty.Register("NumberOfVboxTargetsInUse", typeof(int), typeof(ADASVisualiser),
               new PropertyMetadata(0, NumberOfVboxTargetsChanged));

        /// <summary>
        /// Any change in the count redraws; the as-cast and null check skip the call for any other
        /// object type.
        /// </summary>
        private static void NumberOfVboxTargetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = d as ADASVisualiser;
            if (ctl != null)
            {
                ctl.Draw();
            }
        }

        public int NumberOfVboxTargetsInUse
        {
            get
            {
                return (int)GetValue(NumberOfVboxTargetsInUseProperty);
            }

            set
            {
                SetValue(NumberOfVboxTargetsInUseProperty, value);
            }
        }
        #endregion


        #region StaticTargets

        /// <summary>
        /// A new static-target sequence is hooked and drawn by the callback below.
        /// </summary>
        public static readonly DependencyProperty StaticTargetsProperty =
            DependencyProperty.Register("StaticTargets", typeof(IEnumerable<IStaticTarget>), typeof(ADASVisualiser),
               new PropertyMetadata(null, StatictargetsChanged));
        /// <summary>
        /// Hooks each static target's PropertyChanged and the collection's CollectionChanged,
        /// removing them from the old value first, then redraws once for a non-null new value.
        /// </summary>
        private static void StatictargetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            var oldValue = e.OldValue as IEnumerable<IStaticTarget>;
            if (oldValue != null)
            {
                oldValue.ToList().ForEach(c =>
                {
                    c.PropertyChanged -= ctl.StaticTarget_PropertyChanged;
                });
                if (oldValue is INotifyCollectionChanged notifyOld)
                {
                    notifyOld.CollectionChanged -= ctl.StaticTargets_CollectionChanged;
                }

            }
            var newValue = e.NewValue as IEnumerable<IStaticTarget>;
            if (newValue != null)
            {
                newValue.ToList().ForEach(c =>
                {
                    c.PropertyChanged += ctl.StaticTarget_PropertyChanged;
                });
                if (newValue is INotifyCollectionChanged notifyNew)
                {
                    notifyNew.CollectionChanged += ctl.StaticTargets_CollectionChanged;
                }

                ctl.Draw();

            }

        }

        /// <summary>
        /// Redraws only for the position, heading and label properties that Draw uses for static
        /// targets; other property changes are ignored.
        /// </summary>
        private void StaticTarget_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Latitude" || e.PropertyName == "Longitude" || e.PropertyName == "Altitude" || e.PropertyName == "Heading" || e.PropertyName== "Label")
            {
                Draw();
            }
        }
        /// <summary>
        /// Keeps the item hooks in step with the collection and redraws after every change.
        /// </summary>
        private void StaticTargets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IStaticTarget item in e.OldItems)
                {
                    item.PropertyChanged -= StaticTarget_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (IStaticTarget item in e.NewItems)
                {
                    item.PropertyChanged += StaticTarget_PropertyChanged;
                }
            }
            Draw();
        }

        public IEnumerable<IStaticTarget> StaticTargets
        {
            get
            {
                return (IEnumerable<IStaticTarget>)GetValue(StaticTargetsProperty);
            }

            set
            {
               SetValue(StaticTargetsProperty, value);
            }
        }
        #endregion

        #region SignPosts

        /// <summary>
        /// A new sign-post sequence is hooked and drawn by the callback below.
        /// </summary>
        public static readonly DependencyProperty SignPostsProperty =
            DependencyProperty.Register("SignPosts", typeof(IEnumerable<ISignPost>), typeof(ADASVisualiser),
               new PropertyMetadata(null, SignPostsChanged));
        /// <summary>
        /// Same hook transfer as StaticTargets: item PropertyChanged and collection
        /// CollectionChanged move from the old value to the new one, followed by one Draw.
        /// </summary>
        private static void SignPostsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ADASVisualiser)d;
            var oldValue = e.OldValue as IEnumerable<ISignPost>;
            if (oldValue != null)
            {
                oldValue.ToList().ForEach(c =>
                {
                    c.PropertyChanged -= ctl.SignPost_PropertyChanged;
                });
                if (oldValue is INotifyCollectionChanged notifyOld)
                {
                    notifyOld.CollectionChanged -= ctl.SignPosts_CollectionChanged;
                }

            }
            var newValue = e.NewValue as IEnumerable<ISignPost>;
            if (newValue != null)
            {
                newValue.ToList().ForEach(c =>
                {
                    c.PropertyChanged += ctl.SignPost_PropertyChanged;
                });
                if (newValue is INotifyCollectionChanged notifyNew)
                {
                    notifyNew.CollectionChanged += ctl.SignPosts_CollectionChanged;
                }

                ctl.Draw();

            }

        }

        /// <summary>
        /// Same filter as for static targets but without Heading, which Draw does not pass for
        /// sign-post points.
        /// </summary>
        private void SignPost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Latitude" || e.PropertyName == "Longitude" || e.PropertyName == "Altitude" || e.PropertyName== "Label")
            {
                Draw();
            }
        }
        /// <summary>
        /// Keeps the sign-post item hooks in step with the collection, then redraws.
        /// </summary>
        private void SignPosts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ISignPost item in e.OldItems)
                {
                    item.PropertyChanged -= SignPost_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ISignPost item in e.NewItems)
                {
                    item.PropertyChanged += SignPost_PropertyChanged;
                }
            }
            Draw();
        }

        public IEnumerable<ISignPost> SignPosts
        {
            get
            {
                return (IEnumerable<ISignPost>)GetValue(SignPostsProperty);
            }

            set
            {
               SetValue(SignPostsProperty, value);
            }
        }
        #endregion

        #endregion

        #region Drawing Utity
        /// <summary>
        /// Turns a path-like lane key into a short caption: the text after the last backslash, cut
        /// at its first dot. Example: C:\data\Lane_A.vbc gives Lane_A, and x\a.b.c gives a. Input
        /// with no backslash, or ending in one such as dir\, is returned unchanged.
        /// </summary>
        private string TrimIfItsAFileName(string inp)
        {
            if (inp.Contains("\\"))
            {
                var lastOccurance = inp.LastIndexOf("\\");
                if (inp.Length > lastOccurance + 1)
                {
                    string shortName = inp.Substring(lastOccurance + 1);
                    if (shortName.Contains("."))
                    {
                        shortName = shortName.Split('.')[0];
                    }

                    return shortName;
                }
            }
            return inp;
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        private void Draw()
        {
            // Nothing is drawn until a DataContext exists and StaticTargets, SignPosts and Lanes
            // are all set; callbacks that fire before then just return here.
            if(DataContext == null)
            {
                return;
            }
            if ( StaticTargets == null || SignPosts == null || Lanes == null)
            {
                return;
            }

            // Vehicle polygons are rebuilt from scratch on every call, and the vehicle board is
            // re-zoomed to fit them.
            vehiclesBoard.Polygons = GetPolygonsOfVehicles();
            vehiclesBoard.ZoomDefaultCommand?.Execute(null);

            List<DrawingBoardPolyline> lines;
            // Only lanes with at least one data point become polylines; when there are none, the
            // else branch clears lanesBoard.PolyLines.
            if (Lanes != null && Lanes.Any(li => li.Item2.Data.Count > 0))
            {
                lines = new List<DrawingBoardPolyline>();
                foreach (var lane in Lanes.Where(li => li.Item2.Data.Count > 0))
                {
                    // Each lane is drawn against its own reference, converted to a geodetic. Its
                    // points are converted to local tangent-plane values and passed to
                    // FilterLaneData with the vbcTolDistannce tolerance.
                    var drawingReference = PointExtensions.ToNewGeodetic(lane.Item2.Reference);
                    var latLongdata = lane.Item2.Data.Select(c => PointExtensions.ToNewLocalTangentPlane(c)).ToList();
                    VBoxConfigurationFiles.FilterLaneData(latLongdata, vbcTolDistannce);
                    // Caption rule: an empty Caption with default labels on shows
                    // TrimIfItsAFileName of the lane key; otherwise the Caption, or an empty
                    // string. The lane key is also passed as the last argument.
                    lines.Add(new DrawingBoardPolyline(lane.Item2.Description, Brushes.Gray, 1, PolylineDrawingStyle.Standard, latLongdata.Select(point => new DrawingBoardPolylinePoint(new LatLongAndXY(null, point, null), InterpolatableTime.None)).ToList(), drawingReference, false, false, true, null, (string.IsNullOrEmpty(lane.Item2.Caption) && ShowDefaultLabelsWhenNotSpecified) ? TrimIfItsAFileName(lane.Item1) : (lane.Item2.Caption ?? ""), true, lane.Item1));
                }
                // Aspect ratio of the board, read before the new polylines are assigned; the
                // rotation search below compares the lanes' width-to-height ratio against it.
                var originalWidth = lanesBoard.ActualWidth / lanesBoard.ActualHeight;
                lanesBoard.PolyLines = lines;

                // leftMostPointX holds the largest East value over all lane points and
                // rightMostPointX the smallest; rightMostPointY and leftMostPointY hold the
                // largest and smallest North. The corners, centre and ratio below follow from
                // these.
                var leftMostPointX = lines.Select(line => line.Points.Max(c => c.Location.Value.East)).Max();
                var rightMostPointX = lines.Select(line => line.Points.Min(c => c.Location.Value.East)).Min();
                var rightMostPointY = lines.Select(line => line.Points.Max(c => c.Location.Value.North)).Max();
                var leftMostPointY = lines.Select(line => line.Points.Min(c => c.Location.Value.North)).Min();
                // A zero North extent makes the ratio below divide by zero, so this flag forces
                // rotation in that case.
                var isConstantLocationY = rightMostPointY == leftMostPointY;

                Point topLeft = new Point(rightMostPointX, rightMostPointY);
                Point topRight = new Point(leftMostPointX, rightMostPointY);
                Point bottomLeft = new Point(rightMostPointX, leftMostPointY);
                Point bottomRight = new Point(leftMostPointX, leftMostPointY);
                Point centre = new Point((rightMostPointX + leftMostPointX) / 2d, (leftMostPointY + rightMostPointY) / 2d);
                // Width over height of the lanes' bounding box; for example, 200 m East by 50 m
                // North gives 4.
                var ratio =
                    (leftMostPointX - rightMostPointX) / (rightMostPointY - leftMostPointY);
                // Once ADAS objects are defined, OrientationAngleForNewObjects (or 0) is kept;
                // otherwise the angle starts at 0 and may be searched for below.
                var startAngle = OrientationAngleForNewObjects ?? 0;
                if (!AdasObjectsDefined)
                {
                    startAngle = 0;

                    if (OrientationAngleForNewObjects == null)
                    {
                        // Runs only when OrientationAngleForNewObjects is null and
                        // AdasObjectsDefined, as left by the previous Draw, is false. Each step
                        // rotates the four bounding-box corners about the centre by one degree and
                        // recomputes the box, until its width-to-height ratio is no more than the
                        // board's. Example: a 200 by 50 box on an 800 by 400 board starts at 4
                        // against 2 and keeps turning until the rotated box's ratio is 2 or less.
                        while (isConstantLocationY || ratio > originalWidth)
                        {
                            Geometry.RotatePoint(ref topLeft, centre, 1);
                            Geometry.RotatePoint(ref topRight, centre, 1);
                            Geometry.RotatePoint(ref bottomLeft, centre, 1);
                            Geometry.RotatePoint(ref bottomRight, centre, 1);
                            startAngle++;

                            List<Point> corners = new List<Point>() { topLeft, topRight, bottomLeft, bottomRight };
                            rightMostPointX = corners.Min(c => c.X);
                            leftMostPointX = corners.Max(c => c.X);
                            leftMostPointY = corners.Min(c => c.Y);
                            rightMostPointY = corners.Max(c => c.Y);

                            isConstantLocationY = rightMostPointY == leftMostPointY;
                            ratio = (leftMostPointX - rightMostPointX) / (rightMostPointY - leftMostPointY);
                            // Stops after one full turn and falls back to 0, which also ends the
                            // loop when the extent stays flat at every angle, for example when all
                            // lane points coincide.
                            if (startAngle == 360)
                            {
                                startAngle = 0;
                                break;
                            }
                        }
                    }
                }

                // The angle that was found or kept becomes the fixed rotation of the lanes board.
                lanesBoard.SetFixedRotation(startAngle);
            }
            else
            {
                lanesBoard.PolyLines = null;
            }

            // Static targets and sign posts are rebuilt as points on every Draw, whether or not
            // any lanes were drawn.
            lanesBoard.Points = GetPointsOfStaticTargetsAndSignPosts();





            if (StaticTargets != null && SignPosts != null && Lanes != null)
            {
                // The property is static, so this value is shared by every ADASVisualiser and
                // steers the next Draw's rotation choice. It is true when any of the three
                // collections has an item.
                AdasObjectsDefined = StaticTargets.Count() > 0 || SignPosts.Count() > 0 || Lanes.Count() > 0;
                // With nothing defined, a non-null orientation is reset to 0 and the board
                // rotation is reset to match, so an empty scene starts unrotated.
                if (!AdasObjectsDefined)
                {
                    if (OrientationAngleForNewObjects != null)
                    {
                        OrientationAngleForNewObjects = 0;
                    }
                    lanesBoard.SetFixedRotation((float)(OrientationAngleForNewObjects ?? 0));
                }
            }

            if (!lanesBoard.ShowRoadMap)
            {
                // Once something is drawn while the road map is hidden, a background task waits
                // 500 ms, then turns the map on and re-zooms on the application dispatcher; the
                // map is not shown within this call.
                if (lanesBoard.PolyLines?.Count > 0 || lanesBoard.Points?.Count >0)
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(500);
                        Application.Current.Dispatcher.Invoke(() =>
                    {
                        lanesBoard.ShowRoadMap = true;
                        lanesBoard.ZoomDefaultCommand?.Execute(null);
                    });
                    });
                }
            }
            // Also zooms to fit right away, which covers calls where the map was already shown or
            // nothing was drawn.
            lanesBoard.ZoomDefaultCommand?.Execute(null);

        }

        /// <summary>
        /// Lays the vehicles out side by side in one row around a shared reference built from
        /// Geodetic(0, 0, 0). Each dimension point (X, Y) is mirrored to (X, -Y) and rotated 90
        /// degrees about the origin, and the rotated X is passed as the second LocalTangentPlane
        /// argument. A vehicle needs more than two dimension points to form a polygon; vehicles
        /// with fewer are skipped.
        /// </summary>
        private List<DrawingBoardPolygon> GetPolygonsOfVehicles()
        {
            List<DrawingBoardPolygon> polygonList = new List<DrawingBoardPolygon>();
            var referencePoint = new DataSource.Geodetic(0, 0, 0);
            // Running offset along the rotated X axis: the subject is not shifted, and each target
            // is shifted by the gap built up from the vehicles placed before it.
            double gap = 0;
            {
                //vehicle
                if (SubjectVehicle != null && SubjectVehicle.Dimensions != null && SubjectVehicle.Dimensions.Count() > 2)
                {
                    var reference = PointExtensions.ToNewGeodetic(referencePoint);

                    List<DrawingBoardPolylinePoint> list = SubjectVehicle.Dimensions.Select(c =>
                    {
                        Point po = new Point(c.X, -c.Y);
                        Geometry.RotatePoint(ref po, new Point(0, 0), 90);
                        return po;
                    }).Select(e => new DrawingBoardPolylinePoint(new LatLongAndXY(null, new LocalTangentPlane(e.Y, e.X, 0), null), InterpolatableTime.None)).ToList();
                    // The polygon carries the subject's Id as its external ID, which the selection
                    // callbacks match against.
                    var polygon = new DrawingBoardPolygon(string.IsNullOrEmpty(SubjectVehicle.Label) && ShowDefaultLabelsWhenNotSpecified ? Properties.Resources.Subject : SubjectVehicle.Label ?? "", Brushes.Orange, Brushes.Black, false, list, reference, SubjectVehicle.Id);
                    var max = SubjectVehicle.Dimensions.Select(c =>
                    {
                        Point po = new Point(c.X, -c.Y);
                        Geometry.RotatePoint(ref po, new Point(0, 0), 90);
                        return po;
                    }).Max(g => g.X);
                    // Example: a subject whose rotated X spans -2 to 2 leaves gap at 3, one unit
                    // past its right edge.
                    gap += 1 + max;
                    polygonList.Add(polygon);
                }


                if (TargetVehicles != null)
                {
                    var reference = PointExtensions.ToNewGeodetic(referencePoint);
                    // The Select is lazy and updates gap inside its lambda, so offsets are
                    // assigned in sequence order when AddRange enumerates it. Continuing the
                    // example, a target spanning -2 to 2 raises gap to 5, is drawn from 3 to 7,
                    // and leaves gap at 8; the next such target is drawn from 8 to 12.
                    var targetsPloly = TargetVehicles.Where(c => c.Dimensions != null && c.Dimensions.Count() > 2).Select(d =>
                    {
                        var min = Math.Abs(d.Dimensions.Select(c =>
                        {
                            Point po = new Point(c.X, -c.Y);
                            Geometry.RotatePoint(ref po, new Point(0, 0), 90);
                            return po;
                        }).Min(g => g.X));
                        gap += min;
                        List<DrawingBoardPolylinePoint> list = d.Dimensions.Select(c =>
                      {
                          Point po = new Point(c.X, -c.Y);
                          Geometry.RotatePoint(ref po, new Point(0, 0), 90);
                          po.X += gap;
                          return po;
                      }).Select(e => new DrawingBoardPolylinePoint(new LatLongAndXY(null, new LocalTangentPlane(e.Y, e.X, 0), null), InterpolatableTime.None)).ToList();
                        var max = d.Dimensions.Select(c =>
                        {
                            Point po = new Point(c.X, -c.Y);
                            Geometry.RotatePoint(ref po, new Point(0, 0), 90);
                            return po;
                        }).Max(g => g.X);
                        gap += 1 + max;
                        // When default labels are on, an unlabelled target is named "tg" followed
                        // by one more than TargetVehicles.IndexOf(d). The polygon carries d.Id as
                        // its external ID for the selection lookups.
                        return new DrawingBoardPolygon(string.IsNullOrEmpty(d.Label) && ShowDefaultLabelsWhenNotSpecified ? "tg" + (TargetVehicles.IndexOf(d) + 1) : d.Label ?? "", Brushes.PaleGreen, Brushes.Black, false, list, reference, d.Id);
                    });

                    polygonList.AddRange(targetsPloly);
                }
            }



            return polygonList;
        }

        /// <summary>
        /// Builds one board point for each located static target and sign post; items for which
        /// ADASInterfaaces.ToGeodetic returns null are skipped. Static targets get a normal and a
        /// selected icon, loaded from pack URIs, and their Heading, or 0 when it is null. Sign
        /// posts are plain red points. Each point's external ID is the item's Id, which the
        /// selection callbacks match against.
        /// </summary>
        private List<DrawingBoardPoint> GetPointsOfStaticTargetsAndSignPosts()
        {
            List<DrawingBoardPoint> points = new List<DrawingBoardPoint>();
            if (StaticTargets != null)
            {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/Melmevo.WPF.Controls;component/ADASVisualiser/StaticTarget.png");
                logo.EndInit();

                BitmapImage selectedLogo = new BitmapImage();
                selectedLogo.BeginInit();
                selectedLogo.UriSource = new Uri("pack://application:,,,/Melmevo.WPF.Controls;component/ADASVisualiser/SelectedStaticTarget.png");
                selectedLogo.EndInit();
                // Counts only located items, so default labels stay consecutive: if the first
                // static target has no location, the next unlabelled one is st1.
                var count = 1;
                foreach (var item in StaticTargets)
                {
                    var location = ADASInterfaaces.ToGeodetic(item);
                    if(location == null) { continue; }
                    points.Add(new DrawingBoardPoint(logo, new Size(24, 24), string.IsNullOrEmpty(item.Label) && ShowDefaultLabelsWhenNotSpecified ? "st" + count : item.Label ?? "", new LocalTangentPlane(0, 0, 0),
                        PointExtensions.ToNewGeodetic(location),
                        false, item.Heading ?? 0, null, new System.Windows.Point(8, -3), item.Id, null, false, selectedLogo));
                    count++;
                }
            }
            if (SignPosts != null)
            {
                // Sign posts are numbered separately, starting from 1, and their default label is
                // just the number.
                var count = 1;
                foreach (var item in SignPosts)
                {
                    var location = ADASInterfaaces.ToGeodetic(item);
                    if(location == null) { continue; }
                    points.Add(new DrawingBoardPoint(string.IsNullOrEmpty(item.Label) && ShowDefaultLabelsWhenNotSpecified ? count.ToString() : item.Label ?? "", new LocalTangentPlane(0, 0, 0),
                        PointExtensions.ToNewGeodetic(location),
                        Brushes.Red, 1, false, null, new System.Windows.Point(2, -2), item.Id, null, false, true));
                    count++;
                }
            }
            return points;
        }

        #endregion

        #region Tabbing
        /// <summary>
        /// Returns the tag of the selected TabItem, or Diagram when no selected tab carries an
        /// AdasVisualiserTabItem tag.
        /// </summary>
        public AdasVisualiserTabItem SelectedTab
        {
            get
            {
                // Execute the Loop on underlying tab control item collection
                foreach (var curTabItem in adasVisualiserTabControl.Items)
                {
                    // Clearly the container should be a TabItem
                    var item = curTabItem as TabItem;
                    // Check, if TabItem is Selected
                    if (item != null && item.IsSelected)
                    {
                        object objTag = item.Tag;
                        if (objTag is AdasVisualiserTabItem emm)
                        {
                            return emm;
                        }
                    }
                }

                return AdasVisualiserTabItem.Diagram;
            }
        }
        /// <summary>
        /// Runs through Dispatcher.Invoke, so it can be called from any thread. It selects the
        /// first tab whose tag equals value and leaves the selection unchanged when none matches.
        /// </summary>
        public void SetSelectedTabItem(AdasVisualiserTabItem value)
        {
            Dispatcher.Invoke(() =>
            {
                foreach (var curTabItem in adasVisualiserTabControl.Items)
                {
                    // Clearly the container should be a TabItem
                    var item = curTabItem as TabItem;
                    if (item != null)
                    {
                        object objTag = item.Tag;
                        if (objTag is AdasVisualiserTabItem emm)
                        {
                            if (emm == value)
                            {
                                adasVisualiserTabControl.SelectedItem = curTabItem;
                                break;
                            }
                        }
                    }
                }
            });

        }
        #endregion

        /// <summary>
        /// Waits for resizing to settle using the static sizeChangeCalled counter: each event adds
        /// one, waits 100 ms on a pool thread, then subtracts one, and only the call that brings it
        /// back to zero redraws. Example: three resize events 30 ms apart lead to one Draw about
        /// 100 ms after the last. Both boards are re-zoomed another 100 ms after that Draw. The
        /// parameters are not read, so callers may pass null.
        /// </summary>
        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Task.Run(() =>
            {
                sizeChangeCalled++;
                Thread.Sleep(100);
                sizeChangeCalled--;
                if (sizeChangeCalled == 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Draw();
                        Task.Run(() =>
                        {
                            Thread.Sleep(100);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                lanesBoard.ZoomDefaultCommand?.Execute(null);
                                vehiclesBoard.ZoomDefaultCommand?.Execute(null);
                            });
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Shared by all instances, so overlapping resizes of different visualisers hold back each
        /// other's redraw.
        /// </summary>
        private static int sizeChangeCalled;
        /// <summary>
        /// Board commands are initialised on load, and the hosting window's PreviewKeyDown is
        /// hooked so a Delete pressed anywhere in that window reaches this control.
        /// </summary>
        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            lanesBoard.InitialiseCommands();
            vehiclesBoard.InitialiseCommands();

            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(Main_PreviewKeyDown);
            }
        }

        /// <summary>
        /// Deletes only when CanDeleteSelection allows it, and marks the key handled only then, so
        /// Delete still reaches other controls when nothing is selected.
        /// </summary>
        private void Main_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (CanDeleteSelection(null))
                {
                    OnDeleteSelection(null);
                    e.Handled = true;
                }
            }
        }

        private Brush CurrentPositionBrush = new SolidColorBrush(Color.FromArgb(255, 142, 194, 106));
        private Brush CurrentPositionBorderBrush = new SolidColorBrush(Color.FromArgb(255, 74, 136, 55));

        /// <summary>
        /// The pending one-shot timer for lane changes; null when no redraw is scheduled.
        /// </summary>
        private Timer lanesChangedDelayTimer;
        #region Dispose
        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        protected internal bool disposed
        {
            // Set once by DisposeOfThis; OnGnssPositionUpdated checks it and ignores messages that
            // arrive after disposal.
            get; private set;
        }

        /// <summary>
        /// Releases all resource used by this object.
        /// </summary>
        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Tidies up all object resources.
        /// </summary>
        protected virtual void DisposeOfThis()
        {
            // If you need thread safety, use a lock around these  
            // so that they're only done once...
            if (!disposed)
            {
                // The flag is set before unregistering, so repeat calls do nothing; unregistering
                // stops Messenger from delivering position lists to this instance.
                disposed = true;
                //Free managed objects.
                Messenger.Default.Unregister<List<ISignPost>>(this, OnGnssPositionUpdated);

            }
        }
        #endregion

        #region Tabbing
        /// <summary>
        /// Broadcasts the newly selected tab's tag through Messenger 100 ms later, on this
        /// control's dispatcher. A selected item that is not a TabItem tagged with
        /// AdasVisualiserTabItem sends nothing.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl tc)
            {
                if (tc.SelectedItem is TabItem item)
                {
                    object objTag = item.Tag;
                    if (objTag is AdasVisualiserTabItem item0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(100);
                            this.Dispatcher.Invoke(() =>
                            {
                                Messenger.Default.Send(item0);
                            });
                        });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the resize handling as if the control had been resized, and zooms the lanes board
        /// at once.
        /// </summary>
        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            Main_SizeChanged(null, null);
            lanesBoard.ZoomDefaultCommand.Execute(null);
        }

        #region Visualizer dimensions
        /// <summary>
        /// Last reported height of a drawing board, shared by all instances; the constructor
        /// applies it to visualiserRow, so a new visualiser opens at that height.
        /// </summary>
        private static double? VisualiserRowHeight = null;
        #endregion

        /// <summary>
        /// Stores the height each time a DrawingBoard reports a size change.
        /// </summary>
        private void Visualiser_SizeChanged_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is DrawingBoard board)
            {
                VisualiserRowHeight = board.ActualHeight;
            }
        }

        /// <summary>
        /// Static, so one visualiser's Draw sets it for all of them; while it is false, the next
        /// Draw may search for a rotation.
        /// </summary>
        private static bool AdasObjectsDefined { get; set; } = false;
        #endregion
        #endregion
    }
}
