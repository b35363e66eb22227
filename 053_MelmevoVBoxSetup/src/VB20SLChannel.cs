using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class VB20SLChannel.
    /// </summary>
    public class VB20SLChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VB20SLChannel" /> class.
        /// </summary>
        public VB20SLChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // Element-wise copy. The input length must not exceed ExtraInformation.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
