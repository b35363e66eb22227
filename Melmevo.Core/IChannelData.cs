namespace Melmevo.Core
{
    /// <summary>
    /// Data of one message received from a unit: standard channels or CAN channels.
    /// </summary>
    public interface IChannelData
    {
    }
}
