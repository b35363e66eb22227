using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Flag Enum to stipulate the outputs in use
    /// </summary>
    [Flags]
    public enum OutputConfigureUsage
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Digital
        /// </summary>
        Digital1 = 1 << 0,
        /// <summary>
        /// Analog 1
        /// </summary>
        Analog1 = 1 << 1,
        /// <summary>
        /// Analog 2
        /// </summary>
        Analog2 = 1 << 2,
    }
}
