using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The session's best heading channel, in the order of the file details' GetBestHeadingChannel:
    /// the named true-heading and IMU heading channels first, else the standard heading.
    /// </summary>
    public static class SessionHeadingExtensions
    {
        private static readonly string[] HeadingChannelNames =
        {
            ChannelNames.RobotHead, ChannelNames.TrueHeadFil, ChannelNames.TrueHeading2, ChannelNames.TrueHeading, ChannelNames.HeadingImu, ChannelNames.HeadingImu2
        };

        /// <summary>The first heading channel the session has; null when it has none.</summary>
        public static SessionChannelInfo GetBestHeadingChannel(this SessionBase session)
        {
            foreach (string name in HeadingChannelNames)
            {
                SessionChannelInfo info = session.GetSessionChannelInfo(name);
                if (info != null)
                {
                    return info;
                }
            }

            return session.GetSessionChannelInfo(VBoxChannel.Heading, null);
        }
    }
}
