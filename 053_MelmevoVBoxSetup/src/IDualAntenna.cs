/*
 * Reports dual antenna settings, the calibration type and a nullable dual-antenna flag.
 */
namespace Melmevo.VBox.Setup
{
    public interface IDualAntenna
    {
        DualAntennaSettingsBase DualAntenna { get; }

        CalibrationType CalibrationMode { get; }

        bool? IsDualAntenna { get; }
    }
}
