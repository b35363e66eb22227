namespace Melmevo.Core
{
    /// <summary>
    /// Channel data decoded from a message (standard channels or CAN channels).
    /// </summary>
    public interface IChannelData
    {
    }
}
