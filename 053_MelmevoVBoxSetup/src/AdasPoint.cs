/*
 * Holds one ADAS point as X, Y and Z offsets stored as doubles, and each setter raises a property
 * change so bound views update. PointNotSet mirrors the EEPROM sentinel value. Reset zeroes only X
 * and Y. ForceUpdateItemIndex lets an owning collection make every item's UpdateItemIndex binding
 * re-read, which SubjectVehicleSettings does after each collection change.
 */
namespace Melmevo.VBox.Setup
{
  using Melmevo.Core;
  using Melmevo.DataSource;
  using Melmevo.Geodetics;
  using Melmevo.Libraries.Adas;
  using Melmevo.Utilities;
  using Melmevo.Utilities.Win;
  using BasePropertyChanged = Melmevo.Utilities.BasePropertyChanged;
  using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

  /// <summary>
  /// An ADAS point, with an equivalent in Eeprom represented by a ENUpoint_t.
  /// </summary>
  public class AdasPoint : BasePropertyChanged, IForceItemIndexUpdate, IDimensionPoint
  {
    /// <summary>
    /// Each sentinel coordinate passes through float before it is stored, the same cast used when
    /// points are built from ENUpoint_t values.
    /// </summary>
    public static readonly AdasPoint PointNotSet =
      new AdasPoint
      {
        x = (float)ENUpoint_t.PointNotSet.xLng,
        y = (float)ENUpoint_t.PointNotSet.yLat,
        z = (float)ENUpoint_t.PointNotSet.zUp
      };

    private double x;

    private double y;

    private double z;

    public AdasPoint()
      : this(0, 0, 0)
    { }

    public AdasPoint(double x, double y)
      : this(x, y, 0)
    { }

    public AdasPoint(double x, double y, double z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public double X
    {
      get
      {
        return this.x;
      }

      set
      {
        this.x = value;
        this.RaisePropertyChanged("X");
      }
    }

    public double Y
    {
      get
      {
        return this.y;
      }

      set
      {
        this.y = value;
        this.RaisePropertyChanged("Y");
      }
    }

    public double Z
    {
      get
      {
        return this.z;
      }

      private set
      {
        this.z = value;
        this.RaisePropertyChanged("Z");
      }
    }

    public LocalTangentPlane AsLocalTangentPlane => new LocalTangentPlane(this.Y, this.X, this.Z);

    /// <summary>
    /// Has no setter and is never assigned, so it always reads false; only the change notification
    /// raised by ForceUpdateItemIndex has an effect.
    /// </summary>
    public bool UpdateItemIndex { get; }

    public void ForceUpdateItemIndex()
    {
      this.RaisePropertyChanged("UpdateItemIndex");
    }

    public void Reset()
    {
      // Z is left as it was, so a reset point keeps its height.
      this.X = 0; this.Y = 0;
    }

    /// <summary>
    /// Displays the point as the east and north offsets
    /// from the reference point in meters.
    /// </summary>
    public override string ToString() =>
      this.X.ToString("0.00") + DistanceUnit.Metres.LocalisedString(false) + ", " + this.Y.ToString("0.00") + DistanceUnit.Metres.LocalisedString(false);
  }
}
