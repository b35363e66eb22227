namespace Melmevo.FileRoutines
{
    /// <summary>
    /// The channel settings for 32 channels within a module
    /// </summary>
    public struct RcfChannelSettings
    {
        /// <summary>
        /// Name of the channel
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Units of the channel
        /// </summary>
        public readonly string Units;

        /// <summary>
        /// Scale of the channel
        /// </summary>
        public readonly float Scale;

        /// <summary>
        /// Offset of the channel
        /// </summary>
        public readonly float Offset;

        /// <summary>
        /// True if the channel is being logged
        /// </summary>
        public readonly bool IsBeingLogged;

        /// <summary>
        /// True if the channel is being sent over serial
        /// </summary>
        public readonly bool IsBeingSentOverSerial;

        /// <summary>
        /// True if the channel is being sent over CAN
        /// </summary>
        public readonly bool IsBeingSentOverCan;

        /// <summary>
        /// Stores the values exactly as given, with no range or null checks on name, units, scale
        /// or offset.
        /// </summary>
        internal RcfChannelSettings(string name, string units, float scale, float offset, bool log, bool serial, bool can)
        {
            Name = name;
            Units = units;
            Scale = scale;
            Offset = offset;
            IsBeingLogged = log;
            IsBeingSentOverSerial = serial;
            IsBeingSentOverCan = can;
        }
    }
}
