using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class SlipAngleSensorChannel.
    /// </summary>
    public class SlipAngleSensorChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlipAngleSensorChannel" /> class.
        /// </summary>
        public SlipAngleSensorChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // This copies element by element into the existing array. Trailing slots keep their
            // old values.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
