using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup
{
  /// <summary>
  /// This defines the sign post configuration settings. These are the offset, angle and
  /// sign post distance that will trigger a program to configure the unit to run the ILDS.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SignpostSettings_t
  {
    /// <summary>
    /// The x lateral offset to the sign posts.
    /// This is in cm units and should not be negative unless the x axis
    /// has been inverted.
    /// </summary>
    public ByteSwapped.Single xLatOffset;

    /// <summary>
    /// The y longitudinal offset to the sign posts
    /// This is in cm units and should not be negative unless the y axis
    /// has been inverted.
    /// </summary>
    public ByteSwapped.Single yLngOffset;

    /// <summary>
    /// The minimum sign post angle.
    /// This is in degree units.
    /// </summary>
    public ByteSwapped.Single AngleMin;

    /// <summary>
    /// The maximum sign post angle.
    /// This is in degree units.
    /// </summary>
    public ByteSwapped.Single AngleMax;

    /// <summary>
    /// The minimum distance to the sign post.
    /// This is in cm units.
    /// </summary>
    public ByteSwapped.Single DistanceMin;

    /// <summary>
    /// The maximum distance to the sign post.
    /// This is in cm units.
    /// </summary>
    public ByteSwapped.Single DistanceMax;
  }
}
