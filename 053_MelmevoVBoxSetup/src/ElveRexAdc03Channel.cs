using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class ElveRexAdc03Channel.
    /// </summary>
    public class ElveRexAdc03Channel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElveRexAdc03Channel"/> class.
        /// </summary>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <param name="isLoggingEnabled">Returns whether channel logging should be enabled.</param>
        public ElveRexAdc03Channel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // data must be no longer than ExtraInformation. A longer array throws partway through
            // the loop, after earlier elements have already been copied.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
