/*
 * Extension methods for OnlineSession. Renaming of clashing CAN channel names is done here, while
 * adding records and channel-info lookups go to one shared OnlineSessionService created when the
 * class is first used.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Vbo = Melmevo.FileRoutines.Vbo;
using Kml = Melmevo.FileRoutines.Kml;
using Melmevo.Geodetics;
using Melmevo.Core;
using Melmevo.Utilities.Gps;

namespace Melmevo.SessionManager
{
    public static class OnlineSessionExtension
    {
        private static OnlineSessionService service = new OnlineSessionService();

        /// <summary>
        /// Renames channels in place: each channel matching a listed duplicate name, ignoring case,
        /// gets "_" plus a counter that starts at 1 and follows list order. For duplicate "Speed",
        /// channels "Speed" and "speed" become "Speed_1" and "speed_2".
        /// </summary>
        public static void ApplyDuplicateChannels(this OnlineSession session, List<CanChannel> availableCanChannels)
        {
            // A null DuplicateChannelNames list leaves all channels unchanged.
            if (session.DuplicateChannelNames != null)
            {
                foreach(var duplicateChannel in session.DuplicateChannelNames)
                {
                    var count = 1;
                    foreach(var canChannel in availableCanChannels)
                    {
                        if (string.Compare(canChannel.Name, duplicateChannel, true) == 0)
                        {
                            canChannel.Name = canChannel.Name + "_" + count;
                            count++;
                        }
                    }
                }
            }
        }

        public static void AddRecord(this OnlineSession session, GNSSGroupChannelsRecord record)
        {
            service.AddRecord(session, record);
        }

        public static SessionChannelInfo GetSessionChannelInfo(this OnlineSession session, MelmevoChannel channel, string contextId)
        {
            return service.GetSessionChannelInfo(session, channel, contextId);

        }



    }
}
