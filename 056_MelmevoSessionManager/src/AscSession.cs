using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// ASC session.
    /// </summary>
    public class AscSession: InMemorySessionBase, IFileSession
    {
        /// <summary>
        /// constructor for file sessions (asc)
        /// </summary>
        public AscSession(
            string hostid,
            string sessionKey,
            string sessionDisplayName,
            List<SessionChannelInfo> availablChannels,
            string creationDateTime,
            TimeSeconds? startTime,
            IEnumerable<Sample> directFileReadForFirstIteration,
            AscFile file): base(
                hostid,
                sessionKey,
                sessionDisplayName,
                VBoxType.Unknown,
                null,
                GpsEngineType.Unknown,
                0,
                double.NaN,
                -1,
                availablChannels,
                new List<KeyValuePair<string, string>>(),
                creationDateTime,
                startTime,
                null,
                null,
                directFileReadForFirstIteration)
        {
            // Kept for later reads of the same file after the first pass.
            this.File = file;
        }

        /// <summary>
        /// If there is algorithm insufficient deta for asc, the session fails the channel validation check.
        /// To avoid failure at app launchand yet indicate to the user that the session has that error we pass this variable.
        /// </summary>
        public bool UtcTimeChannelMissing { get; internal set; }

        internal AscFile File { get; set; }

        /// <summary>
        /// Does the session have video
        /// </summary>
        public override bool HasVideo
        {
            get
            {
                return false;
            }
        }
    }
}
