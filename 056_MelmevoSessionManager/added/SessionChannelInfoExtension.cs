namespace Melmevo.SessionManager
{
    /// <summary>
    /// Checks on session channels.
    /// </summary>
    public static class SessionChannelInfoExtension
    {
        /// <summary>
        /// Whether the channel is the Kalman filter status of the unit.
        /// </summary>
        public static bool IsKalmanFilterStatusChannel(SessionChannelInfo channel)
        {
            return channel != null && channel.IsKalmanFilterStatusChannel;
        }
    }
}
