using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A message's channels given one by one (the VBOX 4 module's form, 091), big-endian as the
    /// message's default.
    /// </summary>
    public partial class StandardCanOutputChannel
    {
        public StandardCanOutputChannel(short unitType, Version unitFirmwareVersion, uint defaultIdentifier, uint identifier, bool isInUse, Func<CanBusType, bool> isInUseEnabled, CanBusType canBus, params ChannelNameAndLength[] channels)
            : this(unitType, unitFirmwareVersion, defaultIdentifier, identifier, isInUse, isInUseEnabled, canBus, channels, Melmevo.DataSource.ByteOrder.BigEndian)
        {
        }
    }
}
