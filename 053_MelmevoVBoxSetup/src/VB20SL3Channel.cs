using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class VB20SL3Channel.
    /// </summary>
    public class VB20SL3Channel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VB20SL3Channel" /> class.
        /// </summary>
        public VB20SL3Channel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // Only the first data.Length slots change.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
