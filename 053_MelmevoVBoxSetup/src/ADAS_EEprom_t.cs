using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
  /// <summary>
  /// This structure defines the ADAS configuration data held in the EEprom of the VBox
  /// module. All data is stored in a byte swapped format and byte swapped accesss functions
  /// should be used to read and write this data.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct ADAS_EEprom_t
  {
    /// <summary>
    /// Sequential with Pack = 1, so every field offset in the EEprom image follows from the sizes
    /// before it; do not reorder or resize fields.
    /// </summary>
    public GEODETICpoint_t Reference;

    /// <summary>
    /// ByValArray inlines exactly 99 points; a managed array of another length does not match
    /// SizeConst and cannot be marshalled into this layout.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 99)]
    public ENUpoint_t[] Signposts;
    public SignpostSettings_t SignpostSettings;

    /// <summary>
    /// The subject has three contact points while each target has one.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public ENUpoint_t[] SubjectContactPoint;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public ENUpoint_t[] SubjectVehicleShape;

    public ENUpoint_t Target1ContactPoint;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public ENUpoint_t[] Target1VehicleShape;

    public ENUpoint_t Target2ContactPoint;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public ENUpoint_t[] Target2VehicleShape;

    public ENUpoint_t Target3ContactPoint;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public ENUpoint_t[] Target3VehicleShape;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public ENUpoint_t[] StaticTarget;
    /// <summary>
    /// The mode sits after all point arrays, so its offset depends on every array size above.
    /// </summary>
    public AdasMode_t Mode;

    public ByteSwapped.Single SmoothingSpeedThreshold;
    public ByteSwapped.Single SmoothingDistanceThreshold;
    public ByteSwapped.Single RefLaneHeading;

    /// <summary>
    /// Both values are stored as byte swapped 32 bit integers like the rest of the structure.
    /// </summary>
    public ByteSwapped.Int32 TargetRxData;
    public ByteSwapped.Int32 TargetLogControl;
  }
}
