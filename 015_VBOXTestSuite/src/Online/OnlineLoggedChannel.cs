/*
 * Holds the data for one channel logged by a connected unit: group id, serial number, channel
 * index, name, units and output flags. DataContract attributes on the private fields drive
 * serialization, so the stored form follows the field names rather than the property names. The
 * main constructor copies its arguments but derives two values from the group and index: the name
 * may be replaced by a fixed label, and a standard channel is looked up. The properties are plain
 * get/set wrappers with no validation or change notification.
 */
using Melmevo.DataSource;
using System;
using System.Runtime.Serialization;

namespace VBOXTestSuite.Online
{
    [Serializable]
    [DataContract]
    public class OnlineLoggedChannel
    {
        /// <summary>
        /// DataMember on private fields ties the serialized names to these field names, so renaming
        /// a field changes the stored format.
        /// </summary>
        [DataMember]
        private ushort unitType;

        [DataMember]
        private byte groupid;

        [DataMember]
        private int serialNumber;

        [DataMember]
        private int channelIndex;

        [DataMember]
        private string channelName;

        [DataMember]
        private string units;

        [DataMember]
        private bool saveOnMedia;

        [DataMember]
        private bool sentOverSerial;

        [DataMember]
        private bool sentOnCan;

        [DataMember]
        private int aDCIndex;

        [DataMember]
        private VBoxChannel standardChannel;

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        public OnlineLoggedChannel()
        {

        }

        /// <summary>
        /// Takes unitType last although it is declared first; aDCIndex is not a parameter and stays
        /// 0 until ADCIndex is set.
        /// </summary>
        public OnlineLoggedChannel(byte groupid, int serialNumber, int channelIndex, string channelName, string units, bool saveonMedia, bool sentOverSerial, bool sentOncan, ushort unitType)
        {
            this.groupid = groupid;
            this.serialNumber = serialNumber;
            this.channelIndex = channelIndex;
            // For example, group 1 with index 22 stores "IMU Kalman Filter Status" whatever name
            // was passed in.
            this.channelName = MapToChannelName(groupid, channelIndex, channelName);
            this.units = units;
            this.saveOnMedia = saveonMedia;
            this.sentOverSerial = sentOverSerial;
            this.sentOnCan = sentOncan;
            this.standardChannel = MapToStdChannel(groupid, channelIndex);
            this.unitType = unitType;
        }

        [OnDeserialized]
        void OnDeserialise(StreamingContext context)
        {

        }

        public ushort UnitType
        {
            get => unitType;
            set
            {
                unitType = value;
            }
        }

        public byte GroupId
        {
            get => groupid;
            set
            {
                groupid = value;
            }
        }

        public int SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
            }
        }

        public int ChannelIndex
        {
            get => channelIndex;
            set
            {
                channelIndex = value;
            }
        }

        public string ChannelName
        {
            get => channelName;
            set
            {
                channelName = value;
            }
        }

        public string Units
        {
            get => units;
            set
            {
                units = value;
            }
        }

        public bool SaveOnMedia
        {
            get => saveOnMedia;
            set
            {
                saveOnMedia = value;
            }
        }

        public bool SentOverSerial
        {
            get => sentOverSerial;
            set
            {
                sentOverSerial = value;
            }
        }

        public bool SentOnCan
        {
            get => sentOnCan;
            set
            {
                sentOnCan = value;
            }
        }

        public int ADCIndex
        {
            get => aDCIndex;
            set
            {
                aDCIndex = value;
            }
        }

        public VBoxChannel StandardChannel
        {
            get => standardChannel;
            set
            {
                standardChannel = value;
            }
        }

        /// <summary>
        /// Overrides the passed name only for group 1, index 22; every other pair keeps the
        /// caller's name unchanged, even when it is null.
        /// </summary>
        private string MapToChannelName(byte groupId, int channelIndex, string channelNamePassed)
        {
            if (groupId == 1 && channelIndex == 22)
                return "IMU Kalman Filter Status";
            return channelNamePassed;
        }

        /// <summary>
        /// Looks up the standard channel by group and index; for example, group 1 with index 0
        /// gives Speed and index 4 gives Heading.
        /// </summary>
        private VBoxChannel MapToStdChannel(byte groupId, int channelIndex)
        {
            if (groupId == 1)
            {
                switch (channelIndex)
                {

                    case 0:
                        return VBoxChannel.Speed;
                    case 1:
                        return VBoxChannel.Latitude;
                    case 2:
                        return VBoxChannel.Longitude;
                    case 3:
                        return VBoxChannel.Height;
                    case 4:
                        return VBoxChannel.Heading;
                    case 5:
                        // Group 1 indices 5 to 7, 16, 17, 23, 24 and 28 are listed explicitly and
                        // map to None.
                        return VBoxChannel.None;
                    case 6:
                        return VBoxChannel.None;

                    case 7:
                        return VBoxChannel.None;
                    case 16:
                        return VBoxChannel.None;
                    case 17:
                        return VBoxChannel.None;
                    case 23:
                        return VBoxChannel.None;
                    case 24:
                        return VBoxChannel.None;

                    case 28:
                        return VBoxChannel.None;
                }

            }
            else if (groupId == 40)
            {
                // Only index 0 of group 40 is listed, and it maps to None.
                if (channelIndex == 0)
                    return VBoxChannel.None;

            }

            // Any pair not matched above, including every other group, falls through to the enum
            // value 0.
            return 0;

        }
    }
}
