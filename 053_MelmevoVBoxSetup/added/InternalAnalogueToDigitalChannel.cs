using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of the unit's internal analogue to digital converter.
    /// </summary>
    public class InternalAnalogueToDigitalChannel : BasePropertyChanged
    {
        public InternalAnalogueToDigitalChannel(int channelIndex)
        {
            ChannelIndex = channelIndex;
        }

        public int ChannelIndex { get; }
    }
}
