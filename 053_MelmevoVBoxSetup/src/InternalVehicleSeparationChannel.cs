using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class InternalVehicleSeparationChannel.
    /// </summary>
    public class InternalVehicleSeparationChannel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalVehicleSeparationChannel" /> class.
        /// </summary>
        public InternalVehicleSeparationChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled)
        {
            // Name, units, scale and offset are all fixed for these channels.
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
            // data longer than ExtraInformation throws an index error partway through the copy.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
