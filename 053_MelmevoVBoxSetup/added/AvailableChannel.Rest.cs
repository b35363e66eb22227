namespace Melmevo.VBox.Setup
{
    public partial class AvailableChannel
    {
        /// <summary>
        /// A channel known by its index as the channel lists hold it (an int); the unit's own
        /// channels have no module serial number (0).
        /// </summary>
        public AvailableChannel(int index, object channel, bool isBeingSentOverSerial, int serialnumber = 0, short unittype = 0, byte subtype = 0)
            : this((byte)index, channel, isBeingSentOverSerial, serialnumber, unittype, subtype)
        {
        }
    }
}
