using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    public partial class VbbSession
    {
        /// <summary>
        /// The session's file as its records: each channel group of the file with the records of the
        /// session's channels in it (read anew each time, so channels added and ranges removed count).
        /// </summary>
        internal VbbSessionFile VbbFile => new VbbSessionFile(this);
    }

    /// <summary>
    /// A session's file read as records, group by group; a group's records are read the first
    /// time they are asked for.
    /// </summary>
    internal class VbbSessionFile
    {
        internal VbbSessionFile(VbbSession session)
        {
            this.SampleRate = session.LogRate;
            this.ChannelGroupDefinitions = session.VbbFileAccess.ChannelGroups.Select(g => new VbbSessionChannelGroup(session, g.Id)).ToList();
        }

        /// <summary>Records a second, as the session was logged.</summary>
        internal double SampleRate { get; }

        internal List<VbbSessionChannelGroup> ChannelGroupDefinitions { get; }
    }

    internal class VbbSessionChannelGroup
    {
        private readonly Lazy<List<ChannelsRecord>> records;

        internal VbbSessionChannelGroup(VbbSession session, int id)
        {
            this.Id = id;
            this.records = new Lazy<List<ChannelsRecord>>(() => VbbSessionReaders.ReadGroupRecords(session, id));
        }

        internal int Id { get; }

        /// <summary>The group's records in file order, leaving out the time ranges removed from the session.</summary>
        internal List<ChannelsRecord> Record => this.records.Value;
    }
}
