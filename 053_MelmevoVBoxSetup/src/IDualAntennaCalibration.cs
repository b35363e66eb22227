/*
 * Combines the calibration contract with a description string and disposal.
 */
using System;

namespace Melmevo.VBox.Setup
{
    public interface IDualAntennaCalibration : ICalibration, IDisposable
    {
        string CalibrationDescription { get; }
    }
}
