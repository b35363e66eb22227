namespace Melmevo.VBox.Setup
{
    using System;
    using System.Linq;

    /// <summary>
    /// The VBOX III module names each standard output's channels by their text only. The
    /// message's eight data bytes are then shared evenly between them (one name: all 64 bits).
    /// </summary>
    public partial class StandardCanOutputChannel
    {
        public StandardCanOutputChannel(short unitType, Version unitFirmwareVersion, uint defaultIdentifier, uint identifier, bool isInUse, Func<CanBusType, bool> isInUseEnabled, CanBusType canBus, string[] channelNames)
            : this(unitType, unitFirmwareVersion, defaultIdentifier, identifier, isInUse, isInUseEnabled, canBus, channelNames.Select(name => new ChannelNameAndLength(name, 64 / channelNames.Length, name)).ToArray())
        {
        }
    }
}
