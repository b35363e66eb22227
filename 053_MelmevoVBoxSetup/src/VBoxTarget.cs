/*
 * Models one remote target as two observable point lists: the vehicle outline and a line reference
 * point. Any change in either list is forwarded as a property-changed notification for that list.
 * UpdateOldPoints copies both lists into arrays so HasChanged can compare the current points
 * against that snapshot through SubjectVehicleSettings.HavePointsChanged. The target also acts as
 * an IVehicle whose dimensions are the vehicle points and whose Id is a Guid created with the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Utilities.Win;

namespace Melmevo.VBox.Setup
{
    public partial class VBoxTarget : BasePropertyChanged, IVehicle, IForceItemIndexUpdate
    {
        public ObservableCollection<AdasPoint> VehiclePoints { get; set; } = new ObservableCollection<AdasPoint>();

        public ObservableCollection<AdasPoint> LineReferencePoints { get; set; } = new ObservableCollection<AdasPoint>();

        public VBoxTarget()
        {
            VehiclePoints.CollectionChanged += VehiclePoints_CollectionChanged;
            LineReferencePoints.CollectionChanged += LineReferencePoint_CollectionChanged;
        }

        private void LineReferencePoint_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(LineReferencePoints));
        }

        private void VehiclePoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(VehiclePoints));
        }

        ~VBoxTarget()
        {
            VehiclePoints.CollectionChanged -= VehiclePoints_CollectionChanged;
            LineReferencePoints.CollectionChanged -= LineReferencePoint_CollectionChanged;
        }

        public bool UpdateItemIndex { get; }

        /// <summary>
        /// These limits travel with the target into survey mode: up to 24 vehicle points and 1 line
        /// reference point.
        /// </summary>
        public static int MaximumLinePointsAllowed { get; } = 1;

        public static int MaximumVehiclePointsAllowed { get; } = 24;

        /// <summary>
        /// True as soon as either list differs from the arrays captured by the last UpdateOldPoints
        /// call.
        /// </summary>
        internal bool HasChanged => SubjectVehicleSettings.HavePointsChanged(VehiclePoints, OldVehiclePoints) || SubjectVehicleSettings.HavePointsChanged(LineReferencePoints, OldLineReferencePoints);

        /// <summary>
        /// UpdateItemIndex has no setter and always reads false. Raising its notification only
        /// makes bound views re-evaluate it, which VBoxTargetSettings does for every target
        /// whenever its Targets collection changes.
        /// </summary>
        public void ForceUpdateItemIndex()
        {
            RaisePropertyChanged(nameof(UpdateItemIndex));
        }

        internal void UpdateOldPoints()
        {
            // Each point is copied into a new AdasPoint built from X, Y and Z rather than storing
            // the live element. Later edits to the observable lists therefore show up as
            // differences from this snapshot.
            OldVehiclePoints = new AdasPoint[VehiclePoints.Count];

            for (int i = 0; i < VehiclePoints.Count; i++)
            {
                OldVehiclePoints[i] = new AdasPoint(VehiclePoints[i].X, VehiclePoints[i].Y, VehiclePoints[i].Z);
            }

            OldLineReferencePoints = new AdasPoint[LineReferencePoints.Count];

            for (int i = 0; i < LineReferencePoints.Count; i++)
            {
                OldLineReferencePoints[i] = new AdasPoint(LineReferencePoints[i].X, LineReferencePoints[i].Y, LineReferencePoints[i].Z);
            }
        }

        Guid IVehicle.Id => id;

        string IVehicle.Label { get; set; }

        IEnumerable<IDimensionPoint> IVehicle.Dimensions => VehiclePoints;

        Geodetic IVehicle.Location { get; set; }

        DataSource.SpeedKilometresPerHour IVehicle.Speed { get; set; }

        DataSource.AngleDegrees IVehicle.Heading { get; set; }

        private AdasPoint[] OldVehiclePoints;

        private AdasPoint[] OldLineReferencePoints;

        private Guid id = Guid.NewGuid();
    }
}
