using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class InternalSlipModuleChannel.
    /// </summary>
    public class InternalSlipModuleChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSlipModuleChannel" /> class.
        /// </summary>
        public InternalSlipModuleChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // This copies data into the existing ExtraInformation slots. Slots past data.Length
            // keep their current contents.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
