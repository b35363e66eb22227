using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup
{
  /// <summary>
  /// This defines a point in the East, North, Up coordinate system.
  /// The units of these points are in cm.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public partial struct ENUpoint_t
  {
    /// <summary>
    /// Sixteen bytes per point with Pack = 1, so a 24-point shape array occupies 384 bytes in the
    /// EEprom layout.
    /// </summary>
    public ByteSwapped.Single xLng;
    public ByteSwapped.Single yLat;
    public ByteSwapped.Single zUp;
    /// <summary>
    /// PointNotSet leaves this at 0, so heading alone cannot tell a set point from an unset one;
    /// check the x, y and z fields.
    /// </summary>
    public ByteSwapped.Single Heading;

    /// <summary>
    /// The static value that determines when a point has not been set.
    /// This is set to -6500000cm in the x, y and z fields and 0 for the heading.
    /// </summary>
    public static readonly ENUpoint_t PointNotSet = new ENUpoint_t
    {
      xLng = -6500000.0f,
      yLat = -6500000.0f,
      zUp = -6500000.0f,
      Heading = 0.0f,
    };
}
}
