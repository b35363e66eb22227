using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// What the VBB save layer (VbbSessionService.SaveFile.cs) calls in the service itself.
    /// </summary>
    internal partial class VbbSessionService
    {
        private class CoundntEnterReadLockException : Exception
        {
            public CoundntEnterReadLockException() : base("Couldn't enter read lock")
            {
            }
        }

        /// <summary>
        /// Told when a save back to the session's file has finished (SaveBackAsync takes no callback).
        /// </summary>
        internal Action<ValueTuple<Exception, bool>> SaveCompletedCallBack { get; set; }

        /// <summary>
        /// The values of a group of the file's channels, read as one source for the time-ordered merge.
        /// </summary>
        private static ChannelGroupDataHelper GetChannelGroupDataHelper(VbbSession session, ValueTuple<List<SessionChannelInfo>, List<ValueTuple<double, List<double>>>> vbbGroupData, bool dataGotFromTemporaryStorage)
        {
            var channel = vbbGroupData.Item1.FirstOrDefault();
            if (channel == null)
            {
                return null;
            }

            return new ChannelGroupDataHelper(channel.GroupId, vbbGroupData.Item1, vbbGroupData, dataGotFromTemporaryStorage, session);
        }

        /// <summary>
        /// The values of one ASC channel, read as one source for the time-ordered merge.
        /// </summary>
        private static ChannelGroupDataHelper GetChannelGroupDataHelper(VbbSession session, ValueTuple<SessionChannelInfo, List<ValueTuple<double, double>>> ascChannelData)
        {
            return ascChannelData.Item1 == null ? null : new ChannelGroupDataHelper(ascChannelData.Item1.GroupId, ascChannelData.Item1, ascChannelData.Item2);
        }
    }
}
