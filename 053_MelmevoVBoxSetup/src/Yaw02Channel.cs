using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class Yaw02Channel.
    /// </summary>
    public class Yaw02Channel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Yaw02Channel" /> class.
        /// </summary>
        public Yaw02Channel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
            // All descriptive fields are locked for this channel type.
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
            // An oversize data array throws after a partial copy.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
