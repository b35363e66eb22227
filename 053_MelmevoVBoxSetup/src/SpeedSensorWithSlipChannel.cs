using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class SpeedSensorWithSlipChannel.
    /// </summary>
    public class SpeedSensorWithSlipChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedSensorWithSlipChannel" /> class.
        /// </summary>
        public SpeedSensorWithSlipChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // Overwrites only the leading slots. An oversize input throws after a partial copy.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
