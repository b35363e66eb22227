using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class ImuChannel.
    /// </summary>
    public class ImuChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImuChannel" /> class.
        /// </summary>
        public ImuChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
            // These fields are fixed by the module, so name, units, scale and offset are all
            // read-only.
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
            // Elements beyond data.Length keep their earlier values, and a longer array overruns
            // ExtraInformation.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
