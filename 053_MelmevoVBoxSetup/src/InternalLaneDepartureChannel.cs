using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class InternalLaneDepartureChannel.
    /// </summary>
    public class InternalLaneDepartureChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalLaneDepartureChannel" /> class.
        /// </summary>
        public InternalLaneDepartureChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
            // Every descriptive field is locked for this channel type.
            this.CanEditName = false;
            this.CanEditUnits = false;
            this.CanEditScale = false;
            this.CanEditOffset = false;
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // This is an element-wise copy. data must fit inside ExtraInformation.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
