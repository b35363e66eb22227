/*
 * Runs the vehicle outline survey: vehicle contact points and line reference points are collected
 * in SurveyedPoints by manual entry, from a loaded configuration file, or from live positions
 * measured against a chosen origin and forward heading. VehicleSurveyType acts as the state
 * machine. Leaving None clears the points and either starts a file load or starts comms, while
 * entering EnterManually seeds blank rows to edit. On OK, the vehicle points are compared with
 * their concave hull order and tested for crossing outline edges. A valid set goes to the
 * SetVehicleData callback; otherwise the mode becomes Special so the user can choose the original
 * or the hull-ordered points, and OldVehicleSurveyType lets Cancel step back. Save runs the same
 * checks before writing the points and both origin references to a file.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using Melmevo.FileRoutines.Win;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Comms.Serial;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melmevo.VBox.Setup.Properties;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Vehicle survey data model
    /// </summary>
    public class VehicleSurvey : SurveyBase
    {
        #region Public Properties

        /// <summary>
        /// The forward direction of the vehicle
        /// </summary>
        public double ForwardDirection { get; private set; } = 90d;

        /// <summary>
        /// The current position; once the origin is set the distance to the origin is updated too
        /// </summary>
        public override Geodetic CurrentPosition
        {
            get => base.CurrentPosition;
            protected internal set
            {
                base.CurrentPosition = value;
                // Once IsOriginSet is true, each new position also recomputes DistanceToOrigin as
                // the surface distance from Origin. That distance feeds CurrentPositionIsAtOrigin
                // and so decides whether the forward direction can be set.
                if (IsOriginSet)
                {
                    DistanceToOrigin = Origin.SurfaceDistance(ref value);
                }
            }
        }

        private double distanceToOrigin;
        public double DistanceToOrigin
        {
            get => distanceToOrigin;
            private set
            {
                // Only a real change notifies. The requery is sent through the application
                // dispatcher so CommandManager re-evaluates command states on the UI thread,
                // because CanSetForwardDirection depends on this distance.
                if (value != distanceToOrigin)
                {
                    distanceToOrigin = value;
                    RaisePropertyChanged(nameof(DistanceToOrigin));
                    Application.Current.Dispatcher.Invoke(() => CommandManager.InvalidateRequerySuggested());
                }
            }
        }

        /// <summary>
        /// The identifier of the surveyed vehicle
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Add surveyed point command
        /// </summary>
        public ICommand AddSurveyedPoint { get; private set; }

        /// <summary>
        /// Clear surveyed points command
        /// </summary>
        public ICommand ClearSurveyedPoints { get; private set; }

        /// <summary>
        /// Remove a surveyed point
        /// </summary>
        public ICommand RemoveSurveyedPoint { get; private set; }

        /// <summary>
        /// The current position (X, Y)
        /// </summary>
        public LocalTangentPlane CurrentPositionXY { get; private set; }

        private bool isForwardDirectionSet;
        /// <summary>
        /// Gets whether the forward direction has been set
        /// </summary>
        public bool IsForwardDirectionSet
        {
            get => isForwardDirectionSet;
            private set
            {
                if (isForwardDirectionSet != value)
                {
                    isForwardDirectionSet = value;
                    RaisePropertyChanged(nameof(IsForwardDirectionSet));
                    // IsOkSupported is raised as well, because in LivePosition mode the OK button
                    // only appears once the forward direction is set.
                    RaisePropertyChanged(nameof(IsOkSupported));
                }
            }
        }

        /// <summary>
        /// Gets whether the save settings button is visible to the user
        /// </summary>
        public override bool IsSaveSupported => VehicleSurveyType != SurveyModeDataEntryType.None && VehicleSurveyType != SurveyModeDataEntryType.Special;

        /// <summary>
        /// Gets whether the ok button is shown for the current survey type
        /// </summary>
        public override bool IsOkSupported => (VehicleSurveyType == SurveyModeDataEntryType.EnterManually) ||
                                              (VehicleSurveyType == SurveyModeDataEntryType.LoadFromFile) ||
                                              (VehicleSurveyType == SurveyModeDataEntryType.Special) ||
                                              (VehicleSurveyType == SurveyModeDataEntryType.LivePosition) && IsForwardDirectionSet;

        /// <summary>
        /// Gets whether the RTK button is shown for the current survey type
        /// </summary>
        public override bool IsRtkSupported
        {
            // RTK is offered only in LivePosition mode. The setter passes its value to the base,
            // but this getter derives the answer from the mode alone.
            get => (VehicleSurveyType == SurveyModeDataEntryType.LivePosition);
            protected internal set { base.IsRtkSupported = value; }
        }

        /// <summary>
        /// Refreshed as a side effect of CanSaveSettings, so it reflects the outline check from the
        /// most recent save-enabled query.
        /// </summary>
        private bool lineOrderError;
        /// <summary>
        /// Gets whether there is a line order error and the points need to be reordered
        /// </summary>
        public bool LineOrderError
        {
            get => lineOrderError;
            private set
            {
                if (lineOrderError != value)
                {
                    lineOrderError = value;
                    RaisePropertyChanged(nameof(LineOrderError));
                }
            }
        }

        /// <summary>
        /// Set the forward direction command
        /// </summary>
        public ICommand SetForwardDirection { get; private set; }

        /// <summary>
        /// Set the origin command
        /// </summary>
        public ICommand SetOrigin { get; private set; }

        /// <summary>
        /// The set vehicle survey mode command
        /// </summary>
        public ICommand SetVehicleSurveyMode { get; private set; }

        /// <summary>
        /// Enter the points manually command
        /// </summary>
        public ICommand EnterManually { get; private set; }

        /// <summary>
        /// Load from file command
        /// </summary>
        public ICommand LoadFromFile { get; private set; }

        /// <summary>
        /// The maximum number of line points allowed
        /// </summary>
        public int MaximumLinePointsAllowed { get; private set; }

        /// <summary>
        /// The maximum number of vehicle points allowed
        /// </summary>
        public int MaximumVehiclePointsAllowed { get; private set; }

        /// <summary>
        /// The surveyed points
        /// </summary>
        public ObservableCollection<SurveyedPoint> SurveyedPoints { get; private set; }

        /// <summary>
        /// Holds the hull-ordered vehicle points offered in Special mode. A non-null value also
        /// marks a pending reorder choice, which ExecuteCancel uses to decide between returning to
        /// the previous mode and cancelling the whole survey.
        /// </summary>
        private List<AdasPoint> reorderedVehiclePoints;
        /// <summary>
        /// Gets the set of reordered vehicle points
        /// </summary>
        public List<AdasPoint> ReorderedVehiclePoints
        {
            get => reorderedVehiclePoints;
            private set
            {
                reorderedVehiclePoints = value;
                RaisePropertyChanged(nameof(ReorderedVehiclePoints));
            }
        }

        /// <summary>
        /// The survey from live position command
        /// </summary>
        public ICommand SurveyFromLivePosition { get; private set; }

        private SurveyModeDataEntryType vehicleSurveyType;
        /// <summary>
        /// The type of mode the user has selected for the vehicle points
        /// </summary>
        public SurveyModeDataEntryType VehicleSurveyType
        {
            get => vehicleSurveyType;
            set
            {
                vehicleSurveyType = value;
                RaisePropertyChanged(nameof(VehicleSurveyType));
                RaisePropertyChanged(nameof(IsRtkSupported));
                RaisePropertyChanged(nameof(IsSaveSupported));
                // The side effects below all depend on OldVehicleSurveyType. It is None for a
                // normal user choice and holds the earlier mode only while a reorder choice is
                // pending, so entering or leaving Special neither clears, reloads nor reseeds the
                // points.
                switch (value)
                {
                    case SurveyModeDataEntryType.EnterManually:
                        // Seeding happens only when coming from None. For example, if a file load
                        // brought in three corner line points and no vehicle point, one blank
                        // vehicle point at (0,0) is added so the user has a row to edit.
                        if (OldVehicleSurveyType == SurveyModeDataEntryType.None)
                        {
                            // Check we have one vehicle point
                            bool somethingAdded = false;
                            if (SurveyedPoints.Sum(sp => sp.PointType == SurveyedPointType.Vehicle ? 1 : 0) == 0)
                            {
                                SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.Vehicle, new AdasPoint(), new Geodetic()));
                                somethingAdded = true;
                            }
                            // Check we have a line point (for user lines)
                            if (LinesDefined)
                            {
                                // A blank line reference row is only needed when the owner
                                // reported at least one defined line.
                                if (SurveyedPoints.Sum(p => p.PointType == SurveyedPointType.LineReference ? 1 : 0) == 0)
                                {
                                    SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.LineReference, new AdasPoint(), new Geodetic()));
                                    somethingAdded = true;
                                }
                            }
                            if (somethingAdded)
                            {
                                RaisePropertyChanged(nameof(SurveyedPoints));
                            }
                        }
                        break;
                    default:
                        // Any other mode chosen from None starts with an empty list. Switching to
                        // None, LoadFromFile or LivePosition therefore drops points that were
                        // handed to the constructor.
                        if (OldVehicleSurveyType == SurveyModeDataEntryType.None)
                        {
                            SurveyedPoints.Clear();
                        }
                        RaisePropertyChanged(nameof(SurveyedPoints));
                        if (OldVehicleSurveyType == SurveyModeDataEntryType.None)
                        {
                            // Load is given OnVbcFilleLoaded as its completion callback, which
                            // later refills the points and moves the mode to EnterManually or back
                            // to None.
                            if (value == SurveyModeDataEntryType.LoadFromFile)
                            {
                                Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(OnVbcFilleLoaded);
                            }
                            else if (value == SurveyModeDataEntryType.LivePosition)
                            {
                                StartCommsRunning();
                            }
                        }
                        break;
                }
                // Both the OK visibility and the command states depend on the mode, so they are
                // refreshed after the points have been adjusted.
                RaisePropertyChanged(nameof(IsOkSupported));
                CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Remembers the mode that was active before the switch to Special for reordering. It is
        /// None in every other state, and ExecuteCancel restores from it.
        /// </summary>
        private SurveyModeDataEntryType OldVehicleSurveyType { get; set; }

        private VehicleSurveySelectedPoints selectedPoints;
        public VehicleSurveySelectedPoints SelectedPoints
        {
            get => selectedPoints;
            set
            {
                selectedPoints = value;
                RaisePropertyChanged(nameof(SelectedPoints));
                // In Special mode CanExecuteOk needs a selection other than None, so the OK state
                // is refreshed on every assignment.
                RaisePropertyChanged(nameof(IsOkSupported));
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region Private / Internal properties
        /// <summary>
        /// The survey kind passed to the constructor. It forms part of the window title and tags
        /// every point message sent from ExecuteAddSurveyedPoint.
        /// </summary>
        private readonly SurveyModeType SurveyMode;
        /// <summary>
        /// Second reference position that, together with Origin, defines the forward heading. It is
        /// set from a live position or derived in OnVbcFilleLoaded, and ExecuteSaveSettings writes
        /// it out.
        /// </summary>
        private Geodetic OriginPoint2 { get; set; }
        /// <summary>
        /// Callback that receives Id and the final vehicle and line points when OK is accepted.
        /// </summary>
        private Action<(Guid Id, IList<AdasPoint> vehiclePts, IList<AdasPoint> linePts)> SetVehicleData { get; set; }
        private VbcStructureType VbcStructureType { get; set; }
        /// <summary>
        /// True when numberOfLinesDefined is above zero. It decides whether blank line reference
        /// rows are seeded and whether the last line point is protected from removal.
        /// </summary>
        private readonly bool LinesDefined;
        #endregion

        public VehicleSurvey(SurveyModeType surveyMode,
                              Guid id,
                              VbcStructureType vbcStructureType,
                              (int maximumVehicle, int maximumLine) maximumPointsAllowed,
                              (IList<AdasPoint> vehiclePoints, IList<AdasPoint> linePoints) points,
                              Action<(Guid Id, IList<AdasPoint> vehicle, IList<AdasPoint> line)> setVehicleData,
                              int numberOfLinesDefined,
                              Action cancelSurveyMode,
                              ComPort port,
                              IVBoxApi api,
                              bool isImuIntegrationEnabled)
            : base($"{((SurveyModeType)surveyMode).LocalisedString()} {BaseModulesResources.Shape}", cancelSurveyMode, port, api, isImuIntegrationEnabled)
        {
            SurveyMode = surveyMode;
            VbcStructureType = vbcStructureType;
            Id = id;
            MaximumLinePointsAllowed = maximumPointsAllowed.maximumLine;
            MaximumVehiclePointsAllowed = maximumPointsAllowed.maximumVehicle;
            // The CollectionChanged handler is attached before the initial points are added, so
            // each point gets its item index refreshed as it arrives.
            SurveyedPoints = new ObservableCollection<SurveyedPoint>();
            SurveyedPoints.CollectionChanged += SurveyedPoints_CollectionChanged;
            // Add any vehicle points
            points.vehiclePoints?.ForEach(vp => SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.Vehicle, vp, new Geodetic())));
            // Add any line points
            points.linePoints?.ForEach(lrp => SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.LineReference, lrp, new Geodetic())));
            LinesDefined = numberOfLinesDefined > 0;
            SetVehicleData = setVehicleData;
            // Instantiate commands
            AddSurveyedPoint = new MelmevoCommand(ExecuteAddSurveyedPoint, CanAddSurveyedPoint);
            ClearSurveyedPoints = new MelmevoCommand(ExecuteClearSurveyedPoints, CanClearSurveyedPoints);
            RemoveSurveyedPoint = new MelmevoCommand(ExecuteRemoveSurveyedPoint, CanRemoveSurveyedPoint);
            SetForwardDirection = new MelmevoCommand(ExecuteSetForwardDirection, CanSetForwardDirection);
            SetOrigin = new MelmevoCommand(ExecuteSetOrigin, CanSetOrigin);
            SetVehicleSurveyMode = new MelmevoCommand(ExecuteSetVehicleSurveyMode, CanSetVehicleSurveyMode);
            // This registration is undone in DisposeOfThis.
            Messenger.Default.Register<SurveyedPoint>(this, OnSurveyedPointChanged);
        }

        /// <summary>
        /// OK needs a chosen mode. Special needs a selection between original and reordered points;
        /// LivePosition accepts any point, since ExecuteOk fills in the missing kinds; every other
        /// mode needs at least one vehicle point.
        /// </summary>
        protected internal override bool CanExecuteOk(object param)
        {
            // Ensure we have a valid VehicleSurveyType
            switch (VehicleSurveyType)
            {
                case SurveyModeDataEntryType.None:
                    return false;
                case SurveyModeDataEntryType.Special:
                    return SelectedPoints != VehicleSurveySelectedPoints.None;
                case SurveyModeDataEntryType.LivePosition:
                    return SurveyedPoints.Count > 0;
                default:
                    return SurveyedPoints.Any(sp => sp.PointType == SurveyedPointType.Vehicle);
            }
        }

        protected internal override bool CanSaveSettings(object param)
        {
            // Shouldn't be able save a file with swapped points
            if (!CanExecuteOk(param))
            {
                return false;
            }
            // Save also needs a consistent outline. Storing the check's result in LineOrderError
            // lets the view show why Save is disabled.
            LineOrderError = CheckForLineOrderError();
            return LineOrderError == false;
        }

        /// <summary>
        /// Tests whether the vehicle points already run around their outline. The footprint's
        /// concave hull, built from its convex hull, is rotated to start at the first input point
        /// and compared point by point. Example: input A,C,B,D with a hull yielding B,C,D,A. The
        /// rotated hull A,B,C,D differs, so the reversed input D,B,C,A is tried against the hull
        /// rotated to D, namely D,A,B,C. That also differs, so the result is false with D,A,B,C as
        /// the suggested order.
        /// </summary>
        private (bool CheckPointsAreInOrder, List<AdasPoint>) CheckPointsAreInOrder(List<AdasPoint> points)
        {
            AdasPointComparer comparer = new AdasPointComparer();
            List<double[]> vehicleFootprint = new List<double[]>(points.Select(p => new double[] { p.X, p.Y }));
            List<double[]> concaveHull = ConcaveHull.GetConcaveHull(ConvexHull.GetConvexHull(vehicleFootprint), vehicleFootprint, 80);
            List<AdasPoint> orderedList = GetOrderedList(points[0], concaveHull.Select(p => new AdasPoint(p[0], p[1])).ToList(), comparer);

            var isEqual = orderedList.SequenceEqual(points, comparer);

            // A hull walked in the opposite rotation still counts as in order. The reversed input
            // is therefore compared with the hull rotated to the reversed start, and the returned
            // list comes from whichever attempt ran last.
            if (!isEqual)
            {
                List<AdasPoint> reversedPoints = new List<AdasPoint>(points);
                reversedPoints.Reverse();
                orderedList = GetOrderedList(reversedPoints[0], concaveHull.Select(p => new AdasPoint(p[0], p[1])).ToList(), comparer);
                isEqual = orderedList.SequenceEqual(reversedPoints, comparer);
            }

            return (isEqual, orderedList);

            // When the hull has dropped the given point, for example a point left out by the
            // concave hull, index 0 is used so the comparison fails and the hull order is offered.
            int GetFirstIndex(AdasPoint firstPoint, List<AdasPoint> list, AdasPointComparer comparer)
            {
                try
                {
                    return list.IndexOf(list.First(p => comparer.Equals(p, firstPoint)));
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            List<AdasPoint> GetOrderedList(AdasPoint firstPoint, List<AdasPoint> list, AdasPointComparer comparer)
            {
                var FirstIndex = GetFirstIndex(firstPoint, list, comparer);
                // Rotates the hull so it begins at firstPoint. For five points and index 2 the
                // result is P2,P3,P4,P0,P1, because Take(list.Count - FirstIndex) keeps the whole
                // tail.
                return list.Skip(FirstIndex).Take(list.Count - FirstIndex).Concat(list.Take(FirstIndex)).ToList();
            }
        }

        protected internal override void ExecuteCancel(object param)
        {
            // When re-odering, we need to be able to cancel out.
            if (ReorderedVehiclePoints != null)
            {
                // Order matters here. The mode is restored while OldVehicleSurveyType still holds
                // the earlier mode, so the setter's from-None branches neither clear nor reload
                // nor reseed. Only afterwards is it reset to None.
                ReorderedVehiclePoints = null;
                VehicleSurveyType = OldVehicleSurveyType;
                OldVehicleSurveyType = SurveyModeDataEntryType.None;
                SelectedPoints = VehicleSurveySelectedPoints.None;
            }
            else
            {
                // With no reorder pending, Cancel ends the whole survey through the base class.
                base.ExecuteCancel(param);
            }
        }

        protected internal override void ExecuteOk(object param)
        {
            // Ensure we have a valid VehicleSurveyType
            if (CanExecuteOk(param))
            {
                // In live mode OK is allowed with only one kind of point. A blank vehicle point,
                // and a blank line point when lines exist, are added before the data is handed
                // over.
                if (VehicleSurveyType == SurveyModeDataEntryType.LivePosition)
                {
                    // Add any missing points (we should have at least one of each)
                    if (!SurveyedPoints.Any(sp => sp.PointType == SurveyedPointType.Vehicle))
                    {
                        SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.Vehicle, new AdasPoint(), new Geodetic()));
                    }
                    if (LinesDefined)
                    {
                        if (!SurveyedPoints.Any(p => p.PointType == SurveyedPointType.LineReference))
                        {
                            SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.LineReference, new AdasPoint(), new Geodetic()));
                        }
                    }
                }

                // Special means the user has chosen between the original and the hull-ordered
                // vehicle points. Line points are always passed as surveyed.
                if (VehicleSurveyType == SurveyModeDataEntryType.Special)
                {
                    SetVehicleData?.Invoke((Id,
                                            (IList<AdasPoint>)(SelectedPoints == VehicleSurveySelectedPoints.Reordered
                                                ? ReorderedVehiclePoints
                                                : SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.Vehicle).Select(p => new AdasPoint(p.Point.X, p.Point.Y, p.Point.Z)).ToList()),
                                            SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.LineReference).Select(p => new AdasPoint(p.Point.X, p.Point.Y, p.Point.Z)).ToList()));
                    // Clearing the reorder first makes the following ExecuteCancel take the base
                    // path and close the survey, instead of returning to the previous mode.
                    ReorderedVehiclePoints = null;
                    ExecuteCancel(param);
                    return;
                }

                // Check that the points follow the outline of the vehicle
                var vehiclePts = SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.Vehicle).Select(p => new AdasPoint(p.Point.X, p.Point.Y, p.Point.Z)).ToList();

                bool isInOrder;
                List<AdasPoint> reorderedPoints;
                // Two or fewer vehicle points have no outline to check, and CheckForLineOrderError
                // only looks at more than three. Such sets are always accepted.
                if (vehiclePts.Count > 2)
                {
                    (isInOrder, reorderedPoints) = CheckPointsAreInOrder(vehiclePts);
                }
                else
                {
                    isInOrder = true;
                    reorderedPoints = null;
                }

                // Points are handed over here only when they follow the hull order and no outline
                // edges cross. The callback receives new AdasPoint values built from each point's
                // X, Y and Z.
                if (isInOrder && CheckForLineOrderError() == false)
                {
                    SetVehicleData?.Invoke((Id,
                                             SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.Vehicle)
                                                 .Select(p => new AdasPoint(p.Point.X, p.Point.Y, p.Point.Z)).ToList(),
                                             SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.LineReference)
                                                 .Select(p => new AdasPoint(p.Point.X, p.Point.Y, p.Point.Z)).ToList()));
                    ExecuteCancel(param);
                    return;
                }

                // We have points but they're not in order so change to Special so vehicle points can be replaced with a new set.
                ReorderedVehiclePoints = new List<AdasPoint>(reorderedPoints);
                // Reaching here implies more than two vehicle points, so reorderedPoints came from
                // CheckPointsAreInOrder and is not null. OldVehicleSurveyType must be set before
                // the mode changes to Special, so the setter keeps the existing points and starts
                // no load or comms.
                OldVehicleSurveyType = VehicleSurveyType;
                SelectedPoints = VehicleSurveySelectedPoints.None;
                VehicleSurveyType = SurveyModeDataEntryType.Special;
            }
        }

        private void ReplaceVehiclePoints(List<AdasPoint> newVehiclePoints)
        {
            // Remove all vehicle points
            for (int i = 0; i < SurveyedPoints.Count;)
            {
                // The index advances only when a line point is kept, because RemoveAt shifts the
                // next item into position i. The replacement vehicle points carry only X and Y.
                if (SurveyedPoints[i].PointType == SurveyedPointType.LineReference)
                {
                    i++;
                }
                else
                {
                    SurveyedPoints.RemoveAt(i);
                }
            }

            // Now add points from newVehiclePoints
            newVehiclePoints.ForEach(pt => SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.Vehicle, new AdasPoint(pt.X, pt.Y), new Geodetic())));
        }

        protected internal override void ExecuteSaveSettings(object param)
        {
            if (CanSaveSettings(param))
            {
                // The save dialog opens only after the same checks that OK and Save use have
                // passed. A blank or whitespace filename writes nothing.
                var filename = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Resources.VbcFilter);
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    // Vehicle points are written from their raw values and line points as local
                    // tangent plane coordinates, together with both origin references and the
                    // structure type.
                    Melmevo.FileRoutines.VBoxConfigurationFiles.SaveVehiclePoints(filename,
                                                             Origin,
                                                             OriginPoint2,
                                                             VbcStructureType,
                                                             SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.Vehicle).Select(s => s.RawPoint).ToList(),
                                                             SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.LineReference).Select(s => s.Point.AsLocalTangentPlane).ToList());
                }
            }
        }

        #region Can / Execute / Event Handlers
        private bool CanAddSurveyedPoint(object param)
        {
            // && binds tighter than ||. Outside live mode only the per-type cap applies; in live
            // mode the satellite count must also be adequate and the forward direction set. For
            // example, with MaximumVehiclePointsAllowed of 8 and 8 vehicle points present, a
            // further vehicle point is refused.
            if (VehicleSurveyType != SurveyModeDataEntryType.LivePosition || IsSatellitesCountOk && IsForwardDirectionSet)
            {
                if (param is SurveyedPointType pointType)
                {
                    // Check we can add vehicle / line points
                    switch (pointType)
                    {
                        case SurveyedPointType.Vehicle:
                            return SurveyedPoints.Sum(p => p.PointType == pointType ? 1 : 0) < MaximumVehiclePointsAllowed;
                        default:
                            // Every type other than Vehicle is capped by MaximumLinePointsAllowed.
                            return SurveyedPoints.Sum(p => p.PointType == pointType ? 1 : 0) < MaximumLinePointsAllowed;
                    }
                }
            }
            return false;
        }

        private bool CanClearSurveyedPoints(object param)
        {
            bool CanDeleteLinePoints()
            {
                // When no lines are defined, line points are optional, so any number of them can
                // be cleared.
                if (!LinesDefined)
                {
                    return PointsCount(SurveyedPointType.LineReference) > 0;
                }

                return CanDeletePoints(SurveyedPointType.LineReference);
            }

            bool CanDeletePoints(SurveyedPointType requiredPointType)
            {
                var count = PointsCount(requiredPointType);

                if (count > 1)
                {
                    return true;
                }

                // A single remaining point can be cleared in live mode. In the other modes it can
                // be cleared only if it is not the blank (0,0) placeholder, since clearing would
                // just add that placeholder back.
                if (count == 1)
                {
                    if (VehicleSurveyType == SurveyModeDataEntryType.LivePosition)
                    {
                        return true;
                    }
                    // If it's the only point and it's 0,0 then we shouldn't be able to delete it.
                    var pt = SurveyedPoints.First(sp => sp.PointType == requiredPointType).Point;
                    return pt.X != 0 || pt.Y != 0;
                }

                return false;
            }

            int PointsCount(SurveyedPointType pt)
            {
                return SurveyedPoints.Sum(p => p.PointType == pt ? 1 : 0);
            }

            var r = false;
            // A param that is not a SurveyedPointType leaves the command disabled.
            if (param is SurveyedPointType pt_type)
            {
                switch (pt_type)
                {
                    case SurveyedPointType.LineReference:
                        r = CanDeleteLinePoints();
                        break;
                    default:
                        r = CanDeletePoints(SurveyedPointType.Vehicle);
                        break;
                }
            }
            return r;
        }

        private bool CanRemoveSurveyedPoint(object param)
        {
            bool CanRemovePoint(SurveyedPoint point)
            {
                // A point may go in live mode, when others of its type remain, or when it is away
                // from (0,0). In effect only the last (0,0) placeholder of a type is kept.
                return VehicleSurveyType == SurveyModeDataEntryType.LivePosition ||
                       SurveyedPoints.Sum(sp => sp.PointType == point.PointType ? 1 : 0) > 1 ||
                       (point.Point.X != 0 || point.Point.Y != 0);
            }

            if (param is SurveyedPoint point)
            {
                switch (point.PointType)
                {
                    case SurveyedPointType.LineReference:
                        // Without defined lines, line points are always removable.
                        if (LinesDefined == false)
                        {
                            return true;
                        }

                        return CanRemovePoint(point);
                    default:
                        return CanRemovePoint(point);
                }
            }
            return false;
        }

        private bool CanSetForwardDirection(object param)
        {
            // The heading needs a second live reading: the origin fixed, the heading not yet set,
            // enough satellites, and at least 0.01 of surface distance from the origin. Origin and
            // the current position then give a usable bearing.
            return VehicleSurveyType == SurveyModeDataEntryType.LivePosition &&
                    IsOriginSet &&
                    IsForwardDirectionSet == false &&
                    IsSatellitesCountOk &&
                    CurrentPositionIsAtOrigin == false;
        }

        private bool CanSetOrigin(object param)
        {
            // The origin can only be taken in live mode, while none is set yet, with an adequate
            // satellite count.
            return VehicleSurveyType == SurveyModeDataEntryType.LivePosition &&
                    IsOriginSet == false &&
                    IsSatellitesCountOk;
        }

        private bool CanSetVehicleSurveyMode(object param)
        {
            // There can't be any points when setting the mode
            if (param is SurveyModeDataEntryType mode)
            {
                // Returning to None is always allowed. Any other mode can only be chosen from
                // None, so the mode cannot jump directly from one data source to another.
                return mode == SurveyModeDataEntryType.None || VehicleSurveyType == SurveyModeDataEntryType.None;
            }
            return false;
        }

        private void ExecuteAddSurveyedPoint(object param)
        {
            if (CanAddSurveyedPoint(param))
            {
                // Live points are built from Origin, ForwardDirection and the current position.
                // The other modes add a (0,0,0) placeholder for the user to edit.
                if (VehicleSurveyType == SurveyModeDataEntryType.LivePosition)
                {
                    SurveyedPoints.Add(new SurveyedPoint((SurveyedPointType)param, Origin, ForwardDirection, CurrentPosition));
                }
                else
                {
                    SurveyedPoints.Add(new SurveyedPoint((SurveyedPointType)param, new AdasPoint(0, 0, 0), new Geodetic()));
                }
                RaisePropertyChanged(nameof(SurveyedPoints));
                CommandManager.InvalidateRequerySuggested();
                // The new point is sent together with SurveyMode as one tuple message, so a
                // recipient can tell which survey kind it came from.
                Messenger.Default.Send((SurveyMode, SurveyedPoints.Last()));
            }
        }

        private void ExecuteClearSurveyedPoints(object param)
        {
            if (param is SurveyedPointType pointType)
            {
                // ToList takes a snapshot first, so removing items does not alter the sequence
                // being enumerated.
                SurveyedPoints.Where(p => p.PointType == pointType).ToList().ForEach(pointToRemove => SurveyedPoints.Remove(pointToRemove));
                if (VehicleSurveyType != SurveyModeDataEntryType.LivePosition)
                {
                    // If it's a line point, the live position doesn't allow you to remove all line points so we don't need to re-add.
                    // Otherwise an empty point is added back for manual entry.
                    switch (pointType)
                    {
                        case SurveyedPointType.Vehicle:
                            SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.Vehicle, new AdasPoint(), new Geodetic()));
                            break;
                        default:
                            // Without defined lines, the line list may stay empty.
                            if (LinesDefined)
                            {
                                SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.LineReference, new AdasPoint(), new Geodetic()));
                            }
                            break;
                    }
                }
                RaisePropertyChanged(nameof(SurveyedPoints));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void ExecuteRemoveSurveyedPoint(object param)
        {
            void AddPointIfRequired(SurveyedPointType requiredPointType)
            {
                // After a removal in a manual mode, an emptied type gets a blank placeholder back
                // so one editable row remains. In live mode the list may go empty.
                if (VehicleSurveyType != SurveyModeDataEntryType.LivePosition &&
                    SurveyedPoints.Sum(sp => sp.PointType == requiredPointType ? 1 : 0) == 0)
                {
                    SurveyedPoints.Add(new SurveyedPoint(requiredPointType, new AdasPoint(), new Geodetic()));
                }
            }
            if (CanRemoveSurveyedPoint(param))
            {
                var point = (SurveyedPoint)param;
                SurveyedPoints.Remove(point);
                switch (point.PointType)
                {
                    case SurveyedPointType.Vehicle:
                        AddPointIfRequired(SurveyedPointType.Vehicle);
                        break;
                    default:
                        if (LinesDefined)
                        {
                            AddPointIfRequired(SurveyedPointType.LineReference);
                        }
                        break;
                }
                RaisePropertyChanged(nameof(SurveyedPoints));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void ExecuteSetForwardDirection(object param)
        {
            if (CanSetForwardDirection(param))
            {
                // The current position becomes the second reference, and SetOriginPoint2 derives
                // the heading from it.
                SetOriginPoint2(CurrentPosition);
            }
        }

        /// <summary>
        /// The threshold is 0.01 in SurfaceDistance units. Before an origin is set,
        /// DistanceToOrigin keeps its initial 0, so the position counts as at the origin.
        /// </summary>
        private bool CurrentPositionIsAtOrigin => DistanceToOrigin < 0.01;

        private void SetOriginPoint2(Geodetic value)
        {
            // Weirdly, users want to press this button which is enabled when they're at (0,0) 
            // This is not actually useful, so we don't do it in proper line lists with a point 2.
            if (VehicleSurveyType == SurveyModeDataEntryType.LoadFromFile ||
                CurrentPositionIsAtOrigin == false)
            {
                OriginPoint2 = value;
                // The heading runs from Origin towards OriginPoint2. A NaN heading raises no
                // notification and does not set IsForwardDirectionSet.
                ForwardDirection = StaticTargetSurvey.GetReferenceHeading(Origin, OriginPoint2, 0);
                if (double.IsNaN(ForwardDirection) == false)
                {
                    RaisePropertyChanged(nameof(ForwardDirection));
                    IsForwardDirectionSet = true;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        private void ExecuteSetOrigin(object param)
        {
            if (CanSetOrigin(param))
            {
                // Origin is built from the current latitude, longitude and altitude. Setting
                // IsOriginSet then makes every later CurrentPosition assignment update
                // DistanceToOrigin.
                Origin = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
                RaisePropertyChanged(nameof(Origin));
                IsOriginSet = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void ExecuteSetVehicleSurveyMode(object param)
        {
            if (param is SurveyModeDataEntryType mode)
            {
                switch (mode)
                {
                    // Live mode is not set directly. A callback is sent under the
                    // IsImuIntegrationEnabled token, and the recipient registered for it answers
                    // through OnImuIntegrationStatusChecked with a DialogResult.
                    case SurveyModeDataEntryType.LivePosition:
                        // Check for IMU Integration enabled options
                        Messenger.Default.Send<Action<System.Windows.Forms.DialogResult>>(OnImuIntegrationStatusChecked, "IsImuIntegrationEnabled");
                        break;
                    case SurveyModeDataEntryType.LoadFromFile:
                        // File loading skips the IMU question by passing Ignore, which
                        // OnImuIntegrationStatusChecked maps to LoadFromFile.
                        OnImuIntegrationStatusChecked(System.Windows.Forms.DialogResult.Ignore);
                        break;
                    case SurveyModeDataEntryType.None:
                    case SurveyModeDataEntryType.EnterManually:
                        VehicleSurveyType = mode;
                        break;
                }
            }
        }

        private void OnImuIntegrationStatusChecked(System.Windows.Forms.DialogResult result)
        {
            // Abort leaves the survey mode unchanged
            if (result == System.Windows.Forms.DialogResult.Abort)
            {
                return;
            }
            // Ignore selects LoadFromFile; any other result except Abort selects LivePosition.
            var mode = result == System.Windows.Forms.DialogResult.Ignore ? SurveyModeDataEntryType.LoadFromFile : SurveyModeDataEntryType.LivePosition;
            // DefaultIfEmpty supplies a (0,0) point for an empty list, which fails the non-zero
            // test, so an empty list counts as having no data. The prompt appears only when some
            // vehicle or line point lies away from (0,0).
            if (SurveyedPoints.DefaultIfEmpty(new SurveyedPoint(SurveyedPointType.Vehicle, new AdasPoint(0, 0), new Geodetic()))
                                    .FirstOrDefault(sp => sp.PointType == SurveyedPointType.Vehicle && (sp.Point.X != 0 || sp.Point.Y != 0)) != null ||
                SurveyedPoints.DefaultIfEmpty(new SurveyedPoint(SurveyedPointType.LineReference, new AdasPoint(0, 0), new Geodetic()))
                                    .FirstOrDefault(sp => sp.PointType == SurveyedPointType.LineReference && (sp.Point.X != 0 || sp.Point.Y != 0)) != null)
            {
                // We have non-zero value vehicle or line points
                // If they don't select yes to the message box, the survey is cancelled.
                if (MessageBox.Show($"{Setup.Properties.BaseModulesResources.VehicleSurveyWarning}{Environment.NewLine}{Setup.Properties.BaseModulesResources.DoYouWantToContinue}", Setup.Properties.BaseModulesResources.Confirmation, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    VehicleSurveyType = mode;
                }
                else
                {
                    base.ExecuteCancel(null);
                }
            }
            else
            {
                VehicleSurveyType = mode;
            }
        }

        /// <summary>
        /// If we're loading a file, we store the points in memory to overwrite some points.
        /// After a successful load from file, we move to manual entry so the points can be edited
        /// </summary>
        /// <param name="args">Load complete args which contains the corners</param>
        private void OnVbcFilleLoaded(LoadCompleteEventArgs args)
        {
            // File.Exists returns false for a null path. A missing args or file therefore skips
            // the import and goes straight to the mode reset below.
            var result = File.Exists(args?.TheFile?.FullName);

            if (result)
            {
                if (args.Lanes?.Length > 0)
                {
                    // Only the first lane that contains vehicle contact points is used.
                    var vehicleLane = args.Lanes.FirstOrDefault(l => l.ContainsVehicleContactPoints());
                    if (vehicleLane != null)
                    {
                        if (vehicleLane.RawPoints?.Count > 0)
                        {
                            // The lane needs at least two Settings entries. Their antennas are the
                            // two reference positions, and the heading from the first to the
                            // second, in radians, drives the rotation applied to each raw point.
                            Origin = vehicleLane.Settings[0].Antenna;
                            var destinationPoint = new Geodetic(vehicleLane.Settings[1].Antenna.Latitude, vehicleLane.Settings[1].Antenna.Longitude, vehicleLane.Settings[1].Antenna.Altitude);
                            var rotationPoint = new Geodetic(Origin.Latitude, Origin.Longitude, Origin.Altitude);
                            var forwardDirection = StaticTargetSurvey.GetReferenceHeading(Origin, vehicleLane.Settings[1].Antenna, 0).ToRadians();
                            var rotationSin = Math.Sin(forwardDirection);
                            var rotationCos = Math.Cos(forwardDirection);
                            var surfaceDistance = Origin.SurfaceDistance(ref destinationPoint);
                            // When the two references are within 0.01 of each other, raw points
                            // are kept unchanged and OriginPoint2 is the second reference.
                            // Otherwise OriginPoint2 is placed by SurfaceTravel from Origin at a
                            // bearing of 90 degrees and a distance of 1.
                            if (surfaceDistance < 0.01)
                            {
                                OriginPoint2 = destinationPoint;
                            }
                            else
                            {
                                OriginPoint2 = Origin.SurfaceTravel(90.0.ToRadians(), 1);
                            }
                            vehicleLane.RawPoints.ForEach(rp =>
                            {
                                // A raw point is added only while the vehicle cap allows, so
                                // points beyond MaximumVehiclePointsAllowed are dropped. Because
                                // the mode is still LoadFromFile, the live-mode conditions in
                                // CanAddSurveyedPoint do not apply.
                                if (CanAddSurveyedPoint(SurveyedPointType.Vehicle))
                                {
                                    // Each point becomes north and east offsets from Origin and is
                                    // then rotated by the heading: first component N·sin − E·cos,
                                    // second N·cos + E·sin, height 0, before conversion back to
                                    // geodetic. At heading 0 (sin 0, cos 1), a point 2 north and 1
                                    // east becomes (−1, 2).
                                    var rotation_points_ned = rp.ToNed(ref rotationPoint);
                                    SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.Vehicle,
                                                       Origin,
                                                       ForwardDirection,
                                                       surfaceDistance < 0.01 ?
                                                                rp :
                                                                new LocalTangentPlane(-(-rotation_points_ned.North * rotationSin + rotation_points_ned.East * rotationCos),
                                                                   rotation_points_ned.North * rotationCos + rotation_points_ned.East * rotationSin,
                                                                   0).ToEcef(ref rotationPoint).ToGeodetic()));
                                }
                            });
                        }
                    }
                    // Corners from the CornerInfo lane become line reference points, subject to
                    // MaximumLinePointsAllowed.
                    var lineLane = args.Lanes.FirstOrDefault(l => l.StructureID == VbcStructureType.CornerInfo);
                    lineLane?.Corners?.ForEach(AddCornerAsPoint);
                }
            }
            // OldVehicleSurveyType is still None here. Choosing EnterManually seeds a blank
            // vehicle point if only corners were loaded, and a blank line point if lines are
            // defined and none came in. Choosing None clears the list.
            VehicleSurveyType = SurveyedPoints.Count == 0 ? SurveyModeDataEntryType.None : SurveyModeDataEntryType.EnterManually;
            RaisePropertyChanged(nameof(SurveyedPoints));
            CommandManager.InvalidateRequerySuggested();
            // The no-data notice is only shown when the file existed. A missing file returns to
            // None without it.
            if (result && VehicleSurveyType == SurveyModeDataEntryType.None)
            {
                FileDidNotContainAnyValidData();
            }
        }

        private void OnSurveyedPointChanged(SurveyedPoint obj)
        {
        }

        private void SurveyedPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add or remove refreshes every point's index, so each change costs one pass over
            // the list.
            SurveyedPoints.ForEach(sp => sp.ForceUpdateItemIndex());
        }
        #endregion

        private bool CheckForLineOrderError()
        {
            bool HasOrderError()
            {
                var result = false;
                // Check if any lines overlap
                var lines = GetLines(SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.Vehicle).ToArray());
                for (int ourLine = 0; ourLine < lines.Count; ourLine++)
                {
                    if (result)
                        break;

                    for (int testLine = 0; testLine < lines.Count; testLine++)
                    {
                        if (result)
                            break;

                        // Every ordered pair of segments is tried, except pairs that Check
                        // rejects. A pair counts only when the intersection lies strictly inside a
                        // segment rather than at its ends.
                        if (Check(ourLine, testLine, lines.Count) &&
                            HelperFunctions.IsIntersecting(lines[ourLine].ned1, lines[ourLine].ned2, lines[testLine].ned1, lines[testLine].ned2, out LocalTangentPlane? intersection))
                        {
                            if ((IntersectsLine(lines[ourLine], intersection.Value) ||
                                IntersectsLine(lines[testLine], intersection.Value)))
                            {
                                // Writes both segments and the crossing point to the console
                                // before the search stops.
                                System.Console.WriteLine($"L1 : sp {lines[ourLine].antenna1.X},{lines[ourLine].antenna1.Y}   ep {lines[ourLine].antenna2.X},{lines[ourLine].antenna2.Y}{Environment.NewLine}" +
                                    $"L2 : sp {lines[testLine].antenna1.X},{lines[testLine].antenna1.Y}   ep {lines[testLine].ned2.North},{lines[testLine].ned2.East}{Environment.NewLine}" +
                                    $"intersect : {intersection.Value.East}, {intersection.Value.North}");
                                result = true;
                                break;
                            }
                        }
                    }
                }
                return result;

                // Please don't fix to ExtensionMethods.IsWithinTolerance as there are 2000 files with errors where points have been swapped that have been saved
                // with this implementation.
                bool IsWithinTolerance(double d1, double d2, double value)
                {
                    // The first end is compared with a tolerance of 0.001 and the second with
                    // 0.01.
                    return Core.Maths.Compare(value, d1, 0.001) == Core.ValueIs.Equal || Core.Maths.Compare(value, d2, 0.01) == Core.ValueIs.Equal;
                }

                bool IntersectsLine((LocalTangentPlane ned1, LocalTangentPlane ned2, AdasPoint antenna1, AdasPoint antenna2) line, LocalTangentPlane intersect)
                {
                    var result = false;
                    // An intersection counts when its North lies strictly between the segment's
                    // end norths and is not within tolerance of either end; otherwise the same
                    // test is applied to East. For example, with segment norths 0 and 4, an
                    // intersection north of 2 passes the range test, while 4 itself does not.
                    if (intersect.North > Math.Min(line.ned1.North, line.ned2.North) && intersect.North < Math.Max(line.ned1.North, line.ned2.North) && IsWithinTolerance(line.ned1.North, line.ned2.North, intersect.North) == false)
                    {
                        result = true;
                    }
                    else if (intersect.East > Math.Min(line.ned1.East, line.ned2.East) && intersect.East < Math.Max(line.ned1.East, line.ned2.East) && IsWithinTolerance(line.ned1.East, line.ned2.East, intersect.East) == false)
                    {
                        result = true;
                    }
                    return result;
                }

                List<(LocalTangentPlane ned1, LocalTangentPlane ned2, AdasPoint antenna1, AdasPoint antenna2)> GetLines(SurveyedPoint[] vehiclePoints)
                {
                    var result = new List<(LocalTangentPlane, LocalTangentPlane, AdasPoint, AdasPoint)>();

                    // For n points this yields n segments, the last one closing the shape from the
                    // final point back to the first. Four points give 0-1, 1-2, 2-3 and 3-0.
                    for (int i = 0; i < vehiclePoints.Length - 1; i++)
                    {
                        result.Add((vehiclePoints[i].Point.AsLocalTangentPlane, vehiclePoints[i + 1].Point.AsLocalTangentPlane, vehiclePoints[i].Point, vehiclePoints[i + 1].Point));
                    }
                    result.Add((vehiclePoints[vehiclePoints.Length - 1].Point.AsLocalTangentPlane, vehiclePoints[0].Point.AsLocalTangentPlane, vehiclePoints[vehiclePoints.Length -1].Point, vehiclePoints[0].Point));
                    return result;
                }
            }

            var result = false;
            // Needs more than three vehicle points. The hull order test runs first, and only an
            // in-order set goes on to the edge-crossing test in HasOrderError.
            if (SurveyedPoints.Sum(p => p.PointType == SurveyedPointType.Vehicle ? 1 : 0) > 3)
            {
                var vehiclePts = SurveyedPoints.Where(sp => sp.PointType == SurveyedPointType.Vehicle).Select(p => new AdasPoint(p.Point.X, p.Point.Y, p.Point.Z)).ToList();

                var (checkPointsAreInOrder, _) = CheckPointsAreInOrder(vehiclePts);

                if (checkPointsAreInOrder == false)
                {
                    result = true;
                }
                else if (HasOrderError())
                {
                    result = true;
                }
            }

            // The first two clauses reject a segment paired with itself, and a segment that
            // directly precedes the test segment in the closed ring (wrapping from the last
            // segment to segment 0), since those share an end point.
            bool Check(int line1, int line2, int lineCount)
                => line1 != line2 &&
                   (line2 == 0 ? line1 != (lineCount - 1) : line1 != (line2 - 1)) &&
                   (line2 == lineCount ? line1 != (line2 + 1) : line1 != 0);

            return result;
        }

        protected override void DisposeOfThis()
        {
            // Both subscriptions made in the constructor are released before the base class
            // disposes.
            SurveyedPoints.CollectionChanged -= SurveyedPoints_CollectionChanged;
            Messenger.Default.Unregister<SurveyedPoint>(this, OnSurveyedPointChanged);
            base.DisposeOfThis();
        }

        private int PointsCount(SurveyedPointType pt)
        {
            return SurveyedPoints.Sum(p => p.PointType == pt ? 1 : 0);
        }

        private void AddCornerAsPoint(Corner c)
        {
            if (CanAddSurveyedPoint(SurveyedPointType.LineReference))
            {
                // Corner Width, Length and Height become the X, Y and Z of a line reference point.
                // Corners beyond MaximumLinePointsAllowed are skipped.
                SurveyedPoints.Add(new SurveyedPoint(SurveyedPointType.LineReference, new AdasPoint(c.Width, c.Length, c.Height), new Geodetic()));
            }
        }
    }
}
