namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Holds the high speed logging module settings for a single <see cref="RcfInternalModuleSettings"/>
    /// </summary>
    public struct RcfInternalModuleSettings
    {
        /// <summary>
        /// The serial number of the module.
        /// </summary>
        public readonly int SerialNumber;

        /// <summary>
        /// The settings for the 32 channels of the module.
        /// </summary>
        public readonly RcfChannelSettings[] Channels;

        /// <summary>
        /// Copies every channel into a new array so later changes by the caller are not reflected
        /// here. Throws if channels is null.
        /// </summary>
        internal RcfInternalModuleSettings(int serialNumber, RcfChannelSettings[] channels)
        {
            SerialNumber = serialNumber;
            Channels = new RcfChannelSettings[channels.Length];
            for (int i = 0; i < channels.Length; i += 1)
            {
                Channels[i] = new RcfChannelSettings(channels[i].Name, channels[i].Units, channels[i].Scale, channels[i].Offset, channels[i].IsBeingLogged, channels[i].IsBeingSentOverSerial, channels[i].IsBeingSentOverCan);
            }
        }
    }
}
