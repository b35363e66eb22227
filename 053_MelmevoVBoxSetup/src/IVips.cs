/*
 * Holds the offset from the GPS antenna to VIPS and reports VIPS support and rover detection.
 */
namespace Melmevo.VBox.Setup
{
    public interface IVips
    {
        ImuLeverArmOffsets GpsAntennaToVipsOffset { get; set; }

        bool IsVipsSupported { get; }

        bool IsVipsRoverDetected { get; }
    }
}
