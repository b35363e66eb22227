using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class SlipAngleSensorMarkIIChannel.
    /// </summary>
    public class SlipAngleSensorMarkIIChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlipAngleSensorMarkIIChannel" /> class.
        /// </summary>
        public SlipAngleSensorMarkIIChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // Element-wise copy. The input must be no longer than ExtraInformation.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
