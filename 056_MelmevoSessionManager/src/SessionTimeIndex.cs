using System.Collections.Generic;

namespace Melmevo.SessionManager
{

    /// <summary>
    /// Time index entry for one group record in a session, with pointers into the other groups
    /// around it.
    /// </summary>
    public struct SessionTimeIndex
    {

        //time in seconds from the start of the month, in which the vbb file is generated
        public double UtcTimeIncludingDay { get; set; }

        /// <summary>
        /// Locates the record: position id, offset in the vbb mapping, and record offset.
        /// </summary>
        public (int positionid, long vbbmappingoffset, uint recordoffset) Pointer { get; set; }

        public byte GroupId { get; set; }

        /// <summary>
        /// Keys of the channels this group record supplies.
        /// </summary>
        public List<string> ChannelKeysCatered { get; set; }

        public List<SessionTimeIndex> OtherGroupsBefore { get; set; }

        // test has ended in one of the groups how should the other group values be considered
        public List<SessionTimeIndex> OtherGroupsAfter { get; set; }
    }
}
