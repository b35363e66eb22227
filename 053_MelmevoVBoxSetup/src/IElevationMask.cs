/*
 * Exposes a settable elevation mask as a nullable unsigned 16-bit value.
 */
namespace Melmevo.VBox.Setup
{
    public interface IElevationMask
    {
        ushort? ElevationMask { get; set; }
    }
}
