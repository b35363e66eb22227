using System;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.FileRoutines;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// VBB specific channelInfo
    /// </summary>
    [DataContract]
    public class VbbMelmevoChannel : MelmevoChannel
    {
        [DataMember]
        private int groupId;
        [DataMember]
        private string groupName;
        [DataMember]
        private string customChannelCaption;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="groupId"></param>
        /// <param name="groupName"></param>
        public VbbMelmevoChannel(MelmevoChannel channel, int groupId, string groupName) : base(channel.Name, channel.Value, channel.StandardChannel, channel.Units)
        {
            this.GroupId = groupId;
            this.GroupName = groupName;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stdChannel"></param>
        /// <param name="name"></param>
        /// <param name="units"></param>
        /// <param name="groupId"></param>
        /// <param name="groupName"></param>
        public VbbMelmevoChannel(VBoxChannel stdChannel, String name, String units, int groupId, string groupName) : base(name, 0, stdChannel, units)
        {
            this.GroupId = groupId;
            this.GroupName = groupName;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="units"></param>
        /// <param name="value"></param>
        /// <param name="groupId"></param>
        /// <param name="groupName"></param>
        public VbbMelmevoChannel(string name, string units, double value, int groupId, string groupName) : base(name, value, VBoxChannel.None, units)
        {
            this.GroupId = groupId;
            this.GroupName = groupName;
        }

        /// <summary>
        /// Group ID
        /// </summary>
        public int GroupId { get => this.groupId; private set => this.groupId = value == 0 ? MelmevoDataFile.VbbFile.GpsGroupIdentifier : value; }

        /// <summary>
        /// Group Name
        /// </summary>
        public string GroupName { get => this.groupName; private set => this.groupName = value; }

        /// <summary>
        /// Custom channel caption 
        /// [Currently only used with channels added using script].
        /// </summary>
        public string CustomChannelCaption { get => this.customChannelCaption; internal set => this.customChannelCaption = value; }

        /// <summary>
        /// Compare MelmevoChannel objects
        /// We also need to compare the group ID.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(MelmevoChannel other)
        {
            if (other as VbbMelmevoChannel != null)
            {
                VbbMelmevoChannel otherVbbChannel = other as VbbMelmevoChannel;
                // Two grouped channels are equal only when their group ids match as well as
                // everything the base comparison checks, so the same channel in two groups stays
                // distinct.
                return otherVbbChannel.GroupId == this.GroupId && base.Equals(otherVbbChannel);
            }
            else
            {
                // Against a plain channel only the base comparison is used and the group is
                // ignored; a null argument is never equal.
                return other != null ? base.Equals(other) : false;
            }
        }

        /// <summary>
        /// hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Every input to the hash is also compared by Equals, so equal channels always hash
            // alike; a null name hashes as the empty string.
            return this.StandardChannel.GetHashCode() + (this.Name ?? String.Empty).GetHashCode() + this.GroupId.GetHashCode();
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override MelmevoChannel Clone()
        {
            // The custom caption is not passed on, so a clone starts with no caption; the value is
            // copied across after construction.
            return new VbbMelmevoChannel(this.StandardChannel, this.Name, this.Units, this.groupId, this.groupName)
            {
                Value =this.Value
            };
        }
    }
}
