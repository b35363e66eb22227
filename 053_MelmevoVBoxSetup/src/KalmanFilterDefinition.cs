using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Kalman Filter Definition structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 2)]
    public struct KalmanFilterDefinition
    {       
        /// <summary>
        /// To Set Position Filter level
        /// </summary>
        public byte PositionFilterLevel;

        /// <summary>
        /// To Set Velocity Filter Level
        /// </summary>
        public byte VelocityFilterLevel;
    }
}
