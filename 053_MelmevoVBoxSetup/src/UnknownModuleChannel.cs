using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class UnknownModuleChannel.
    /// </summary>
    public class UnknownModuleChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnknownModuleChannel" /> class.
        /// </summary>
        public UnknownModuleChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.NotDetected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // Slots are overwritten in place, and a longer input throws partway through.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
