/*
 * Keeps the subject vehicle's outline points and line reference points as observable collections
 * that a view can edit. Initialize fills them from EEPROM ENUpoint_t arrays, UpdateEeprom writes
 * them back, and UpdateOldSettings takes a copy so that HasChanged can tell whether edits remain
 * unsaved. Collection events raise property changes and refresh every item's index binding. The
 * SetSurveyMode command hands both collections and a callback through the MVVM Light messenger,
 * and that callback replaces their contents with copies. Destroy detaches the handlers that the
 * constructor attaches.
 */
#region StyleCopSuppressions

#pragma warning disable SA1204 // Static elements must appear before instance elements

#endregion

namespace Melmevo.VBox.Setup
{
  using Melmevo.DataSource;
  using Melmevo.Geodetics;
  using Melmevo.Libraries.Adas;
  using Melmevo.Utilities;
  using Melmevo.Utilities.Win;
  using BasePropertyChanged = Melmevo.Utilities.BasePropertyChanged;
  using Geodetic = Melmevo.Geodetics.Geodetic;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Windows.Input;

  public class SubjectVehicleSettings : BasePropertyChanged, IVehicle
  {
    /// <summary>
    /// These two limits travel together in the survey mode message as one pair, with the vehicle
    /// limit first.
    /// </summary>
    public static int MaximumLinePointsAllowed { get; } = 3;

    public static int MaximumVehiclePointsAllowed { get; } = 24;

    public ObservableCollection<AdasPoint> LineReferencePoints { get; set; } = new ObservableCollection<AdasPoint>();

    public ObservableCollection<AdasPoint> VehiclePoints { get; set; } = new ObservableCollection<AdasPoint>();

    /// <summary>
    /// Null until UpdateOldSettings runs, and HavePointsChanged counts null as a change.
    /// </summary>
    private AdasPoint[] OldVehiclePoints;

    private AdasPoint[] OldLineReferencePoints;

    private System.Guid id = System.Guid.NewGuid();

    public SubjectVehicleSettings(ENUpoint_t[] subjectVehicleShape, ENUpoint_t[] subjectContactPoint)
    {
      // The collections are filled before the parameterless Initialize attaches the handlers, so
      // this first load raises no collection events.
      this.Initialize(subjectVehicleShape, subjectContactPoint);

      this.Initialize();
    }

    public ICommand SetSurveyMode { get; private set; }

    internal static bool HavePointsChanged(IList<AdasPoint> newPoints, AdasPoint[] oldPoints)
    {
      var changed = false;

      // When oldPoints is null, the right side is a null int?, which never equals a count, so a
      // missing snapshot reports a change; equal counts fall through to a pairwise check.
      if (newPoints.Count != oldPoints?.Length)
      {
        changed = true;
      }
      else
      {
        for (int i = 0; i < newPoints.Count; i++)
        {
          // Compares exactly and in order, including Z, unlike AdasPointComparer, which ignores Z
          // and allows a 1e-11 tolerance.
          if (newPoints[i].X != oldPoints[i].X || newPoints[i].Y != oldPoints[i].Y || newPoints[i].Z != oldPoints[i].Z)
          {
            changed = true;
            break;
          }
        }
      }

      return changed;
    }

    internal bool HasChanged => 
      HavePointsChanged(this.VehiclePoints, this.OldVehiclePoints) || HavePointsChanged(this.LineReferencePoints, this.OldLineReferencePoints);

    public void Initialize(ENUpoint_t[] subjectVehicleShape, ENUpoint_t[] subjectContactPoint)
    {
      this.VehiclePoints.Clear();
      this.LineReferencePoints.Clear();

      // Keeps only the points that AdasHelper.IsPointValid accepts, and casts each coordinate to
      // float before storing it as a double.
      foreach (var vehiclePoint in subjectVehicleShape.Where(p => AdasHelper.IsPointValid(p, AdasHelper.VehiclePointMaxDistance, true)))
      {
        this.VehiclePoints.Add(new AdasPoint((float)vehiclePoint.xLng, (float)vehiclePoint.yLat, (float)vehiclePoint.zUp));
      }

      // The outline always keeps at least one point, the origin, while the line list may stay
      // empty.
      if (this.VehiclePoints.Count == 0)
      {
        this.VehiclePoints.Add(new AdasPoint());
      }

      foreach (var referencePoint in subjectContactPoint.Where(p => AdasHelper.IsPointValid(p, AdasHelper.VehiclePointMaxDistance, true)))
      {
        this.LineReferencePoints.Add(new AdasPoint((float)referencePoint.xLng, (float)referencePoint.yLat, (float)referencePoint.zUp));
      }
    }

    internal void UpdateEeprom(ref ENUpoint_t[] subjectVehicleShape, ref ENUpoint_t[] subjectContactPoint, int lineCount, bool isSubject)
    {
      // Walks the array's own length rather than the collection's count, leaving
      // AdasHelper.GetVehiclePoint to supply a value for each index.
      for (int i = 0; i < subjectVehicleShape.Length; i++)
      {
        AdasHelper.SetPoint(AdasHelper.GetVehiclePoint(this.VehiclePoints, i), ref subjectVehicleShape[i]);
      }

      for (int i = 0; i < subjectContactPoint.Length; i++)
      {
        // For a vehicle that is not the subject, every index at or beyond
        // VBoxTarget.MaximumLinePointsAllowed is written as PointNotSet.
        if (isSubject || i < VBoxTarget.MaximumLinePointsAllowed)
        {
          AdasHelper.SetPoint(AdasHelper.GetLineReferencePoint(this.LineReferencePoints, i, lineCount), ref subjectContactPoint[i]);
        }
        else
        {
          AdasHelper.SetPoint(AdasPoint.PointNotSet, ref subjectContactPoint[i]);
        }
      }
    }

    internal void UpdateOldSettings()
    {
      // Stores new AdasPoint copies rather than references, so later edits to the live points
      // leave the snapshot unchanged.
      this.OldVehiclePoints = new AdasPoint[this.VehiclePoints.Count];
      for (int i = 0; i < this.VehiclePoints.Count; i++)
      {
        this.OldVehiclePoints[i] = new AdasPoint(this.VehiclePoints[i].X, this.VehiclePoints[i].Y, this.VehiclePoints[i].Z);
      }

      this.OldLineReferencePoints = new AdasPoint[this.LineReferencePoints.Count];
      for (int i = 0; i < this.LineReferencePoints.Count; i++)
      {
        this.OldLineReferencePoints[i] = new AdasPoint(this.LineReferencePoints[i].X, this.LineReferencePoints[i].Y, this.LineReferencePoints[i].Z);
      }
    }

    private bool CanSetSurveyMode(object param) => true;

    internal void Destroy()
    {
      // A new delegate for the same instance method compares equal to the one added in Initialize,
      // so this removes that handler.
      this.VehiclePoints.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.VehiclePoints_CollectionChanged);
      this.LineReferencePoints.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.LineReferencePoints_CollectionChanged);
    }

    /// <summary>
    /// The payload packs the vehicle Id, the ContactPointsSubject structure type, both limits, both
    /// live collections and SetVehiclePointsData as the callback for returning edited points.
    /// </summary>
    private void ExecuteSetSurveyMode(object param) => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((SurveyModeType.SubjectVehicle, (object)(((IVehicle)this).Id, FileRoutines.VBoxConfigurationFiles.VbcStructureType.ContactPointsSubject, (MaximumVehiclePointsAllowed, MaximumLinePointsAllowed), (this.VehiclePoints, this.LineReferencePoints), new System.Action<(System.Guid, IList<AdasPoint>, IList<AdasPoint>)>(this.SetVehiclePointsData))));

    private void SetVehiclePointsData((System.Guid id, IList<AdasPoint> shape, IList<AdasPoint> lines) points)
    {
      // The guid is not checked; both collections are emptied and refilled with copies, a null
      // list leaves its collection empty, and each Clear and Add raises the change handlers.
      this.VehiclePoints.Clear();
      this.LineReferencePoints.Clear();
      points.shape?.ForEach(p => this.VehiclePoints.Add(new AdasPoint(p.X, p.Y, p.Z)));
      points.lines?.ForEach(p => this.LineReferencePoints.Add(new AdasPoint(p.X, p.Y, p.Z)));
    }

    private void Initialize()
    {
      this.SetSurveyMode = new Core.Win.MelmevoCommand(this.ExecuteSetSurveyMode, this.CanSetSurveyMode);
      this.VehiclePoints.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.VehiclePoints_CollectionChanged);
      this.LineReferencePoints.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.LineReferencePoints_CollectionChanged);
    }

    private void LineReferencePoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Every point re-raises UpdateItemIndex, so bindings on that property re-evaluate after any
      // insert, removal or reset.
      RaisePropertyChanged("LineReferencePoints");

      foreach (AdasPoint obj in this.LineReferencePoints)
      {
        obj.ForceUpdateItemIndex();
      }
    }

    private void VehiclePoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      RaisePropertyChanged("VehiclePoints");

      foreach (AdasPoint obj in this.VehiclePoints)
      {
        obj.ForceUpdateItemIndex();
      }
    }

    private void OnVbcFilleLoaded(FileRoutines.VBoxConfigurationFiles.LoadCompleteEventArgs args)
    {
      // Leaves both collections untouched when the file is missing, there are no lanes, or no lane
      // has the ContactPointsSubject structure; otherwise the first matching lane is used.
      if (!System.IO.File.Exists(args.TheFile?.FullName) || args.Lanes == null || args.Lanes.Length == 0)
      {
        return;
      }

      var laneDefinitions = args.Lanes.Where(lane => lane.StructureID == FileRoutines.VBoxConfigurationFiles.VbcStructureType.ContactPointsSubject);
      if (laneDefinitions.Count() <= 0)
      {
        return;
      }

      var definition = laneDefinitions.ToArray()[0];
      this.VehiclePoints.Clear();
      this.LineReferencePoints.Clear();

      // Note: Reference point will always be a reference line point.
      Vector3D contactPoint = ((Geodetic)definition.Reference).ToEcef().Position;
      // The lane reference becomes the only line point, stored as its ECEF position.
      this.LineReferencePoints.Add(new AdasPoint(contactPoint.X, contactPoint.Y, contactPoint.Z));

      // Note: The rest of the points will all be vehicle points.
      foreach (FileRoutines.ContactPointSettings position in definition.Settings)
      {
        this.VehiclePoints.Add(new AdasPoint(position.Point.East, position.Point.North, position.Point.Down));
      }
    }

    #region IVehicle Members

    /// <summary>
    /// Fixed at construction by Guid.NewGuid, so it identifies this instance in the survey message.
    /// </summary>
    System.Guid IVehicle.Id => this.id;

    string IVehicle.Label { get; set; }

    IEnumerable<IDimensionPoint> IVehicle.Dimensions => this.VehiclePoints;

    Geodetic IVehicle.Location { get; set; }

    SpeedKilometresPerHour IVehicle.Speed { get; set; }

    AngleDegrees IVehicle.Heading { get; set; }

    #endregion
  }
}
