/*
 * Carries a received record, its session and progress percentage; only this assembly sets them.
 */
namespace Melmevo.SessionManager.Messages
{
    public class DataReceivedMessage
    {
        public SessionBase Session { get; internal set; }
        public ChannelsRecord RecordReceived { get; internal set; }
        public double ProgressPercentage { get; internal set; }
    }
}
