using System.Diagnostics;



using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Core;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;
using System.Text;


namespace Melmevo.SessionManager
{
    /// <summary>
    /// Describes one session channel: its key, name, units, scaling, and its group and master
    /// group. Built from vbb, VBO, ASC, CAN and live sources.
    /// </summary>
    [DebuggerDisplay("{!string.IsNullOrEmpty(ChannelName) ? ChannelName : StandardChannel.ToString()} {Units == null ? string.Empty : Units}")]
    public partial class SessionChannelInfo
    {
        public const string CanHubVCI1GroupName = "CAN Input - VCI 1";
        public const string CanHubVCI2GroupName = "CAN Input - VCI 2";
        public const string GNSSGroupName = "GNSS";
        public const string VbbAscChannelNamePrefix = "Asc_";
        private const string UnClassifiedMasterGroupName = "Other";
        private const string AscFileMasterGroupName = "Asc File";
        /// <summary>
        /// Lowest group id used for ASC file channels.
        /// </summary>
        public const int AscFileMinimumGroupId = 129;

        /// <summary>
        /// Fallback master group id for groups with no known mapping.
        /// </summary>
        private const int UnClassifiedMasterGroupId = 255;
        /// <summary>
        /// Every group id at or above this value is treated as ASC file data (see
        /// GetMasterGroupIdAndName).
        /// </summary>
        private const int AscFileMasterGroupId = 254;

        /// <summary>
        /// Key markers are found by substring, so a channel key must not contain them by chance.
        /// </summary>
        internal const string ContextSpecificChannelKeyPart = "_|_ContextSpecificChannel_|_";
        internal const string ReplacedChannelKeyPart = "_|_ReplacedChannel_|_";
        internal const string ConnectorString = "_|_";
        private static Dictionary<int, (string groupName, int masterGourpID, string masterGroupName)> GroupIdsAndNames;
        // need string to pass to outside
        private string channelKeyIncludingGroupId;
        private bool isCanHubChannel;
        private bool isVbbAscChannelLoaded;

        /// <summary>
        /// Builds the group id to name and master group table from RecordId enum attributes. The
        /// last listed group becomes the master group.
        /// </summary>
        static SessionChannelInfo()
        {
            GroupIdsAndNames = new Dictionary<int, (string groupName, int masterGourpID, string masterGroupName)>();
            var groupMembers = typeof(MelmevoDataFile.VbbFile.RecordId).GetMembers();
            foreach (MelmevoDataFile.VbbFile.RecordId groupid in Enum.GetValues(typeof(MelmevoDataFile.VbbFile.RecordId)))
            {
                var m = groupMembers.FirstOrDefault(c => c.Name == groupid.ToString());
                if (m != null)
                {
                    var description = m.GetCustomAttributes(typeof(MelmevoDataFile.VbbFile.RecordIdAttribute), false);
                    if (description.Length > 0)
                    {
                        var identifier = (MelmevoDataFile.VbbFile.RecordIdAttribute)description[0];
                        // GPS doesn't have Groups, as it groups contains the Attribute
                        if (identifier.Groups == null)
                        {
                            // Record ids without groups (GPS) get no entry and so fall back to the
                            // defaults in the lookups below.
                            continue;
                        }

                        var group = identifier.Groups[identifier.Groups.Length - 1];
                        int key = (int)group;
                        var masterName = group.LocalisedString();
                        string groupName = identifier.Description;
                        // a record id named twice (an alias) gives its entry once
                        GroupIdsAndNames[(int)groupid] = (groupName, key, masterName);
                    }
                }
            }
        }
        
        // static funciton to get master group id and name from group id
        public static (int, string) GetMasterGroupIdAndName(int groupid)
        {
            // ASC group ids are built above 254, so this must be checked before the table lookup.
            if (groupid >=AscFileMasterGroupId)
            {
                return (AscFileMasterGroupId, AscFileMasterGroupName);
            }

            // Group id 0 is treated as GPS, the same as in ChannelsRecord.GroupId.
            if (groupid == 0)
            {
                groupid = MelmevoDataFile.VbbFile.GpsGroupIdentifier;
            }

            //wrong to compate to RecordId to unit type because when the serialized the file is different that session.
            if (SessionChannelInfo.GroupIdsAndNames.ContainsKey(groupid) && !string.IsNullOrEmpty(SessionChannelInfo.GroupIdsAndNames[groupid].masterGroupName))
            {
                return (SessionChannelInfo.GroupIdsAndNames[groupid].masterGourpID, SessionChannelInfo.GroupIdsAndNames[groupid].masterGroupName);
            }
            else
            {
                // constant could be unsafe for localization.
                return (UnClassifiedMasterGroupId, UnClassifiedMasterGroupName);
            }
        }

        // static function to get the group name from group id
        public static string GetGroupName(int groupid)
        {
            //wrong to compate to RecordId to unit type because when the serialized the file is different that session.
            if (GroupIdsAndNames.ContainsKey(groupid) && !string.IsNullOrEmpty(GroupIdsAndNames[groupid].groupName))
            {
                return GroupIdsAndNames[groupid].groupName;
            }
            else
            {
                // constant could be unsafe for localization.
                return GNSSGroupName;
            }
        }

        // for a vbb channel the group name should be retrieved from the description attribute of record group enumeration.
        // for online VBox channel the unit type would be the appropriate overiding record group enumeration
        private void AssignGroupName(bool isCanHubChannel, MelmevoDataFile.VbbFile.RecordId groupId, ushort? unitType, string groupName, bool? isonline)
        {
            if (!isCanHubChannel)
            {
                // VBO online records not the same record group names defined in API.
                // there are local definition, too difficult to call from API to fetch the corrponding names.                
                if (isonline != null && (bool)isonline)
                {
                    // A missing unit type is looked up as unit type 0. A description of "N/A" (any
                    // case) keeps the passed name.
                    string unittypedescription = unitType == null ? groupId.GetDescription((ushort)0) : groupId.GetDescription((ushort)unitType);

                    if (!string.IsNullOrEmpty(unittypedescription) && string.Compare(unittypedescription, "N/A", true) != 0)
                    {
                        groupName = unittypedescription;
                    }
                }
                else
                {
                    // get from VBBAPI.
                    groupName = groupId.GetDescription(groupName);
                }
            }

            if (!string.IsNullOrEmpty(groupName))
            {
                // A trailing parenthesised part is dropped, for example "IMU (12345)" becomes
                // "IMU". Empty parentheses "()" are kept.
                int start = groupName.LastIndexOf("(");
                if (start != -1 && groupName.LastIndexOf(")") > start + 1)
                {
                    groupName = groupName.Substring(0, start).Trim();
                }
            }

            // The master group comes from the channel's GroupId, not from the groupId argument.
            if (SessionChannelInfo.GroupIdsAndNames.ContainsKey(GroupId))
            {
                MasterGroupName = SessionChannelInfo.GroupIdsAndNames[GroupId].masterGroupName;
                MasterGroupId = SessionChannelInfo.GroupIdsAndNames[GroupId].masterGourpID;
            }
            else
            {
                MasterGroupName = UnClassifiedMasterGroupName;
                MasterGroupId = UnClassifiedMasterGroupId;
            }

            GroupName = groupName;


        }

        /// <summary>
        /// Channel taken from a vbb file definition. GPS and dual antenna standard channels get
        /// their key replaced by the standard key.
        /// </summary>
        internal SessionChannelInfo(MelmevoDataFile.VbbFile vbbFile, MelmevoDataFile.VbbFile.ChannelDefinition vbbChannelDefinition, bool isautocalculatedChannel, bool iscustomchannel, string channelKey, string contextid = null, string customcaption = null)
        {
            VbbChannelDefinition = vbbChannelDefinition;

            VbbChannelGroup = vbbFile.ChannelGroups.Find(c => c.Id == vbbChannelDefinition.GroupId);

            ChannelKey = channelKey;

            ContextId = contextid;

            ChannelName = customcaption ?? vbbChannelDefinition.Name;

            Units = vbbChannelDefinition.Units;

            GroupId = vbbChannelDefinition.GroupId;

            string groupName = vbbFile?.ChannelGroups
                ?.Find(c => c.Id == GroupId)?.Name;
            // The serial number is the text inside the group name's parentheses. It is empty when
            // there is none.
            SerialNumber = GetIdentifierFromGroupName(groupName);

            isCanHubChannel = false;

            // check if any channel is associated with CAN HUB
            if (GroupId == (byte)MelmevoDataFile.VbbFile.RecordId.CAN02Type && vbbFile.HasCanHub())
            {
                groupName = CanHubVCI1GroupName;
                isCanHubChannel = true;
            }
            // or any other External modue with serial numbers 9999199992
            else if (((MelmevoDataFile.VbbFile.RecordId)((byte)GroupId)).IsExternalModule() && (SerialNumber == "99991" || SerialNumber == "99992"))
            {
                groupName = CanHubVCI2GroupName;
                isCanHubChannel = true;
            }

            // Called after GroupId is set, because AssignGroupName reads GroupId.
            AssignGroupName(isCanHubChannel, (MelmevoDataFile.VbbFile.RecordId)((byte)GroupId), null, groupName, false);


            if (vbbChannelDefinition.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier ||
                vbbChannelDefinition.GroupId == (byte)MelmevoDataFile.VbbFile.RecordId.AdvancedDualAntennaPosition)
            {
                StandardChannel = vbbChannelDefinition.GetStandardChannelIfApplicable();
                if (StandardChannel != VBoxChannel.None)
                {
                    ChannelKey = StandardChannel.GetVbbChannelKey();
                }
                else if (vbbChannelDefinition.Id == (ushort)MelmevoDataFile.VbbFile.GPSMVPChannelId.KalmanFilterStatus)
                {
                    ChannelName = Resources.KalmanFilterStatusChannelCaption;
                }
            }

            IsAutoCalculatedChannel = isautocalculatedChannel;
            IsCustomChannel = iscustomchannel;


        }

        // for VBO Channels
        internal SessionChannelInfo(string channelKey, MelmevoChannel channel, bool isautocalculatedChannel, bool iscustomchannel, string contextid = null, string customcaption = null)
        {
            ChannelKey = channelKey;

            StandardChannel = channel.StandardChannel;

            ChannelName = customcaption ?? channel.Name;

            Units = channel.Units;

            IsAutoCalculatedChannel = isautocalculatedChannel;

            GroupId = MelmevoDataFile.VbbFile.GpsGroupIdentifier;

            IsCustomChannel = iscustomchannel;

            ContextId = contextid;


        }

        internal SessionChannelInfo(bool addUtcTimeChannelForVbb)
        {
            ChannelKey = VBoxChannel.Time.GetVbbChannelKey();

            StandardChannel = VBoxChannel.Time;

            ChannelName = VBoxChannel.Time.ToString();

            GroupId = MelmevoDataFile.VbbFile.GpsGroupIdentifier;
        }

        internal SessionChannelInfo(AscFileMapping ascFileMapping, CanFullSignal signal, string busId, string busName)
        {
            ChannelKey = VbbAscChannelNamePrefix + signal.Name;

            ChannelName = signal.Name;

            Units = signal.Units;

            AscFileMapping = ascFileMapping;
            // Packs the bus, identifier, offset and length into an id above 254 so each ASC signal
            // gets its own group. For example, bus "1", id 100, offset 8 and length 16 give
            // 254+10000+100+8+16 = 10378. Convert.ToInt32 throws if busId is not numeric.
            GroupId = AscFileMasterGroupId + (Convert.ToInt32(busId) * 10000) + signal.Identifier + (int)signal.Offset + signal.Length;

            AscChannelDefinition = new MelmevoDataFile.VbbFile.AscChannelDefinition(ascFileMapping.AscFiles, signal, busId);

            GroupName = busName ?? AscFileMasterGroupName;

            IsVbbAscChannel = true;
            IsVbbAscChannelLoaded = false;

            this.AscSignal = signal;
            this.BusId = busId;
        }


        public SessionChannelInfo(VBoxChannel channel)
        {
            ChannelKey = channel.ToString();
            StandardChannel = channel;
            GroupId = MelmevoDataFile.VbbFile.GpsGroupIdentifier;
        }

        internal SessionChannelInfo(MelmevoDataFile.File.CanChannel channel, string moduleSerialNumber, string moduleCaption)
        {
            ChannelKey = channel.Name;
            ChannelName = channel.Name;
            Units = channel.Units;

            //since CanChannels loaded from Vbo file are generic CAN messages, the Id to group mapping requires further
            //parsing.
            GroupId = GetCanChannelGroupIdForVboFile(moduleCaption, channel.Name);
            SerialNumber = moduleSerialNumber;
            if (SessionChannelInfo.GroupIdsAndNames.ContainsKey(GroupId) && !string.IsNullOrEmpty(SessionChannelInfo.GroupIdsAndNames[GroupId].groupName))
            {
                GroupName = SessionChannelInfo.GroupIdsAndNames[GroupId].groupName;
                MasterGroupName = SessionChannelInfo.GroupIdsAndNames[GroupId].masterGroupName;
                MasterGroupId = SessionChannelInfo.GroupIdsAndNames[GroupId].masterGourpID;
            }
            else
            {
                GroupName = GNSSGroupName;
                
                (int mastergroupid,string mastergroupname) tuple = GetMasterGroupIdAndName(MelmevoDataFile.VbbFile.GpsGroupIdentifier);
               
                
                MasterGroupName = tuple.mastergroupname;
                MasterGroupId = tuple.mastergroupid;
            }
        }

        private int GetCanChannelGroupIdForVboFile(string moduleCaption, string channelName)
        {
            if (!String.IsNullOrEmpty(moduleCaption))
            {
                // Caption checks are substring matches, except "adc", which must match the whole
                // caption (any case).
                if (moduleCaption.IndexOf("imu", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return (int)MelmevoDataFile.VbbFile.RecordId.InertialSensorTypeV2;
                }
                else if (moduleCaption.IndexOf("can02", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return (int)MelmevoDataFile.VbbFile.RecordId.CAN02Type;
                }
#if VBO_MODULE_GROUP_NUMBERS
                // left out: the group numbers of the slip angle, torque gradient and spring damper
                // modules are not in the tree
                else if (moduleCaption.IndexOf("slip", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return (int)MelmevoDataFile.VbbFile.RecordId.VboxSlipAngleType;
                }
#endif
                else if (string.Compare(moduleCaption, "adc", true) == 0)
                {
                    return (int)MelmevoDataFile.VbbFile.RecordId.AnalogueDigitalInputtType;
                }
            }

#if VBO_MODULE_GROUP_NUMBERS
            if (channelName.EndsWith("-tg1", StringComparison.OrdinalIgnoreCase))
            {
                return (int)MelmevoDataFile.VbbFile.RecordId.InternalTorqueGradient1Type;
            }
            else if (channelName.EndsWith("-tg2", StringComparison.OrdinalIgnoreCase))
            {
                return (int)MelmevoDataFile.VbbFile.RecordId.InternalTorqueGradient2Type;
            }
            else if (channelName.EndsWith("-tg3", StringComparison.OrdinalIgnoreCase))
            {
                return (int)MelmevoDataFile.VbbFile.RecordId.InternalTorqueGradient3Type;
            }
            else if (channelName.EndsWith("-sp1", StringComparison.OrdinalIgnoreCase))
            {
                return (int)MelmevoDataFile.VbbFile.RecordId.InternalSpringDamperMotionType;
            }
            else if (channelName.EndsWith("-sp2", StringComparison.OrdinalIgnoreCase))
            {
                return (int)MelmevoDataFile.VbbFile.RecordId.InternalSpringDamperMotion2Type;
            }
            else
#endif
            if (IsModulePresent.IsImuChannel(channelName))
            {
                return (byte)MelmevoDataFile.VbbFile.RecordId.InertialSensorTypeV2;
            }
            else
                return MelmevoDataFile.VbbFile.GpsGroupIdentifier;
        }

        public SessionChannelInfo(CanChannel channel)
        {
            ChannelKey = channel.Name;
            ChannelName = channel.Name;
            Units = channel.Units;

            GroupId = MelmevoDataFile.VbbFile.GpsGroupIdentifier;
        }
        /// <summary>
        /// Channel from a live VBox unit. The status channel flags are fixed at construction from a
        /// computed id.
        /// </summary>
        public SessionChannelInfo(VbbMelmevoChannel channel, ushort moduleUnitId, int serialNumber, int onlineChannelIndex, bool sentOverSerial, bool hasCanHub)
        {
            StandardChannel = channel.StandardChannel;

            ChannelKey = (StandardChannel != VBoxChannel.None) ? StandardChannel.ToString() : channel.Name;

            string groupName = channel.GroupName;
            if (channel.GroupId == (byte)MelmevoDataFile.VbbFile.RecordId.CAN02Type && hasCanHub)
            {
                groupName = CanHubVCI1GroupName;
                isCanHubChannel = true;
            }
            else if (moduleUnitId == 8960 && (serialNumber == 99991 || serialNumber == 99992))
            {
                groupName = CanHubVCI2GroupName;
                isCanHubChannel = true;
            }

            ChannelName = channel.Name;

            Units = channel.Units;

            GroupId = channel.GroupId;

            SerialNumber = serialNumber.ToString();

            ModuleUnitId = moduleUnitId;

            AssignGroupName(isCanHubChannel, (MelmevoDataFile.VbbFile.RecordId)(byte)GroupId, moduleUnitId, groupName, true);

            OnlineChannelIndex = onlineChannelIndex;

            SentOverSerial = sentOverSerial;

            const ushort CanHubStatusId = 3584; // Dual antenna input
            const ushort KalmanFilterStatusId = 278; // Kalman filter

            // Must run after GroupId and OnlineChannelIndex are set, because the id is built from
            // both.
            var identifier = ComputeIdForOnlineVboxChannel();
            isDualAntennaStatusChannel = CanHubStatusId == identifier;
            isKalmanFilterStatusChannel = KalmanFilterStatusId == identifier;

        }

        public bool IsAutoCalculatedChannel { get; private set; }

        public string ContextId { get; private set; }

        public bool IsCustomChannel { get; private set; }

        public Melmevo.DataSource.CanFullSignal AscSignal { get; private set; }

        public string BusId { get; private set; }


        private bool? isKalmanFilterStatusChannel = null;

        public bool IsKalmanFilterStatusChannel
        {
            get
            {
                // Computed once and cached. Channels from the live constructor already have the
                // value set.
                if (isKalmanFilterStatusChannel == null)
                {
                    if (VbbChannelDefinition != null)
                    {
                        isKalmanFilterStatusChannel = (VbbChannelDefinition.Id == (ushort)MelmevoDataFile.VbbFile.GPSMVPChannelId.KalmanFilterStatus);
                    }
                    else
                    {
                        isKalmanFilterStatusChannel = (ChannelKey == ChannelNames.KalmanFilterStatusChannelName);
                    }
                }

                return (bool)isKalmanFilterStatusChannel;
            }
        }


        private bool? isDualAntennaStatusChannel = null;

        public bool IsDualAntennaStatusChannel
        {
            get
            {
                if (isDualAntennaStatusChannel == null)
                {
                    if (VbbChannelDefinition != null)
                    {
                        isDualAntennaStatusChannel = (VbbChannelDefinition.Id == 3584);
                    }
                    else
                    {
                        isDualAntennaStatusChannel = (StandardChannel == VBoxChannel.DualAntennaInputStatus);
                    }
                }

                return (bool)isDualAntennaStatusChannel;
            }
        }

        internal bool IsContextBasedChannel => ChannelKey.Contains(ContextSpecificChannelKeyPart);

        internal bool IsReplacedChannel => ChannelKey.Contains(ReplacedChannelKeyPart);

        public string ChannelKey { get; internal set; }

        /// <summary>
        /// Cached on first read, so changing GroupId or ChannelKey later does not update it. GPS
        /// channels and group 0 use the bare key, others look like "12_Key".
        /// </summary>
        public string ChannelKeyIncludingGroupId
        {
            get
            {
                if (string.IsNullOrEmpty(channelKeyIncludingGroupId))
                {
                    if (GroupId == 0 || GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier)
                    {
                        channelKeyIncludingGroupId = ChannelKey;
                    }
                    else
                    {
                        channelKeyIncludingGroupId = GroupId.ToString() + "_" + ChannelKey;
                    }
                }
                return channelKeyIncludingGroupId;
            }
        }

        public string ChannelName { get; internal set; }

        internal string OriginalChannelKey { get; set; }

        public string Units { get; private set; }

        public double Offset
        {
            get
            {
                // Channels without a vbb definition report offset 0 and scale 1, and setting
                // either value has no effect.
                return VbbChannelDefinition?.Offset ?? 0;
            }
            set
            {
                if (VbbChannelDefinition != null)
                {
                    if (VbbChannelDefinition.Offset != value)
                    {
                        VbbChannelDefinition.Offset = value;
                    }
                }
            }
        }

        public double Scale
        {
            get
            {
                return VbbChannelDefinition?.Scale ?? 1;
            }
            set
            {
                if (VbbChannelDefinition != null)
                {
                    if (VbbChannelDefinition.Scale != value)
                    {
                        VbbChannelDefinition.Scale = value;
                    }
                }
            }
        }


        public VBoxChannel StandardChannel { get; private set; }

        public bool IsCanHubChannel => isCanHubChannel;

        public bool IsVbbAscChannel { get; private set; }

        public bool IsVbbAscChannelLoaded
        {
            get
            { return isVbbAscChannelLoaded; }
            set
            {
                if (isVbbAscChannelLoaded != value)
                {
                    isVbbAscChannelLoaded = value;
                }
            }
        }

        public int GroupId { get; private set; }

        public bool ChannelHasNonZerovalue { get; internal set; }

        public AscFileMapping AscFileMapping { get; private set; }

        public bool? SentOverSerial { get; private set; }

        internal int? OnlineChannelIndex { get; private set; }

        public string GroupName { get; private set; }

        public string SerialNumber { get; private set; }

        public ushort ModuleUnitId { get; private set; }

        public int MasterGroupId { get; private set; }

        public string MasterGroupName { get; private set; }


        public bool ADChannel { get; set; }

        internal MelmevoDataFile.VbbFile.ChannelGroupDefinition VbbChannelGroup { get; private set; }

        public MelmevoDataFile.VbbFile.AscChannelDefinition AscChannelDefinition { get; private set; }

        public MelmevoDataFile.VbbFile.ChannelDefinition VbbChannelDefinition { get; internal set; }

        internal static string GetIdentifierFromGroupName(string groupName)
        {
            if (!string.IsNullOrEmpty(groupName))
            {
                int start = groupName.IndexOf("(");
                // Uses the first "(" and first ")", unlike the trimming in AssignGroupName, which
                // uses the last.
                int end = groupName.IndexOf(")");
                if (start != -1 && end != -1 && end > start + 1)
                {
                    return groupName.Substring(start + 1, end - start - 1);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins the group id and the channel index as two-digit hex, for example group 14 and
        /// index 0 give "0E00", which is 3584. Any parse failure, including a result above 16 bits,
        /// returns 0.
        /// </summary>
        private UInt16 ComputeIdForOnlineVboxChannel()
        {
            // computed id method to find out unique identfiefors for CAN HUB and Status channels,
            // VBOX3 doesn;t return unique identifies for these channels.
            StringBuilder sbgroup = new StringBuilder();
            StringBuilder sbidinchannel = new StringBuilder();
            sbgroup.AppendFormat("{0:X2}", GroupId);
            sbidinchannel.AppendFormat("{0:X2}", OnlineChannelIndex);
            string fullid = sbgroup.ToString() + sbidinchannel.ToString();
            try
            {
                return UInt16.Parse(fullid, System.Globalization.NumberStyles.HexNumber);
            }
            catch { }
            return 0;
        }
    }
}
