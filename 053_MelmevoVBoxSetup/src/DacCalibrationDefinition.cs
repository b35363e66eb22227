namespace Melmevo.VBox.Setup
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// This mimics DAC_IO_CALIBRATION_STRUCT in the DAC
    /// Value = (analogue output - offset) / scale.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
    public struct DacCalibrationDefinition
    {
        /// <summary>
        /// offset.
        /// </summary>
        public float Offset;

        /// <summary>
        /// scaling.
        /// </summary>
        public float Scale;
    }
}
