using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    public static class VboxApiExtensionMethods
    {
        /// <summary>
        /// Converts to can modules definition.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="vboxSerialNumber">The vbox serial number.</param>
        public static CanModulesDefinition ToCanModulesDefinition(this KeyValuePair<RecordId, (bool isInitialised, ushort unitType, int serialNo, Version fwVersion, byte extraInfoStatus)> @this, int vboxSerialNumber)
        {
            // Example: unitType 0x1234 with firmware 2.5.300 gives UnitType 0x12 and
            // ExtraInformation { 2, 5, 0x01, 0x2C, 0, 0x34, status }; the high byte of unitType
            // goes to UnitType and the low byte to index 5.
            return new CanModulesDefinition
            {
                SerialNumber = @this.Value.serialNo,
                UnitType = (byte)(@this.Value.unitType >> 8),
                ExtraInformation = new byte[]
                {
                    (byte)@this.Value.fwVersion.Major,
                    (byte)@this.Value.fwVersion.Minor,
                    (byte)(@this.Value.fwVersion.Build >> 8),
                    (byte)@this.Value.fwVersion.Build,
                    0,
                    (byte)@this.Value.unitType,
                    @this.Value.extraInfoStatus
                }
            };
        }

        /// <summary>
        /// Adds the modified data.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="dataToCheck">The data to check.</param>
        /// <param name="channelInformation">The channel information.</param>
        public static (ChannelRequests ChannelRequests, List<object> DataToSet) AddModifiedData(this (ChannelRequests ChannelRequests, List<object> DataToSet) @this, ChannelRequests dataToCheck, (object CurrentVal, object OldVal) channelInformation)
        {
            // A null CurrentVal throws here. A boxed value only compares equal to one of the same
            // type.
            if (!channelInformation.CurrentVal.Equals(channelInformation.OldVal))
            {
                // Append changes the list in place, so the list held by the incoming tuple grows
                // as well. Values are appended in call order, so the order of calls sets the order
                // of DataToSet.
                return (@this.ChannelRequests | dataToCheck, @this.DataToSet.Append(channelInformation.CurrentVal));
            }

            return @this;
        }

        /// <summary>
        /// Adds the modified extra configuration data.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="current">The current.</param>
        /// <param name="old">The old.</param>
        public static (ChannelRequests ChannelRequests, List<object> DataToSet) AddModifiedExtraConfigData(this (ChannelRequests ChannelRequests, List<object> DataToSet) @this, byte[] current, byte[] old)
        {
            // Both arrays must be non-null. Equal length and content count as unchanged, even when
            // the two are different instances.
            if (!current.SequenceEqual(old))
            {
                return (@this.ChannelRequests | ChannelRequests.ExtraConfigInfo, @this.DataToSet.Append(current));
            }

            return @this;
        }

        /// <summary>
        /// Sets the channel status.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="flagToSet">The flag to set.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static ChannelStatusBits SetChannelStatus(this ChannelStatusBits @this, ChannelStatusBits flagToSet, bool value)
        {
            // Example: IsBeingLogged|OperateOverCan with flagToSet OperateOverCan and value false
            // gives IsBeingLogged.
            if (value)
            {
                return @this | flagToSet;
            }

            return @this & ~flagToSet;
        }

        /// <summary>
        /// Updates the successful.
        /// </summary>
        /// <param name="this">The this.</param>
        public static bool UpdateSuccessful(this (bool BytesReceivedSuccessfully, (ChannelRequests SentData, bool SentSuccessfully)[] AllRequests) @this)
        {
            // Both the receive flag and every sent request must have succeeded for the update to
            // count as successful.
            return @this.BytesReceivedSuccessfully && @this.AllRequests.AllRequestsSuccessful();
        }

        /// <summary>
        /// Returns the converted Channel status as a bit field.
        /// </summary>
        /// <param name="this">The this.</param>
        public static ChannelStatusBits CurrentStatus(this IVBoxApiChannel @this)
        {
            // Starts from no bits set, so each flag reflects only its property. NotAvailable is
            // the inverse of IsUsable.
            return ((ChannelStatusBits)0).SetChannelStatus(ChannelStatusBits.LogRequired, @this.IsBeingLogged)
                .SetChannelStatus(ChannelStatusBits.SendComPort2Required, @this.IsBeingSentOverSerial)
                .SetChannelStatus(ChannelStatusBits.SendCanRequired, @this.IsBeingSentOverCan)
                .SetChannelStatus(ChannelStatusBits.NotInUse, !@this.IsUsable)
                .SetChannelStatus(ChannelStatusBits.ExternalCanBus, @this.IsExternalCan); 
        }

        /// <summary>
        /// Appends the data and returns ta list of objects.
        /// </summary>
        /// <param name="this">This Extension.</param>
        /// <param name="dataToAppend">The data to append.</param>
        private static List<object> Append(this List<object> @this, object dataToAppend)
        {
            // Only string, float, ChannelStatusBits and byte[] are accepted. Any other type, such
            // as a double or int, throws NotImplementedException, and so does null.
            switch (dataToAppend)
            {
                case string str:
                    @this.Add(str);
                    break;
                case float iFloat:
                    @this.Add(iFloat);
                    break;
                case ChannelStatusBits status:
                    @this.Add(status);
                    break;
                case byte[] asBytes:
                    @this.Add(asBytes);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return @this;
        }

        /// <summary>
        /// Is outside the range 80-95.
        /// </summary>
        private static bool IsInternalModule(this KeyValuePair<RecordId, (bool isInitialised, ushort unitType, int serialNo, Version fwVersion, byte extraInfoStatus)> @this)
        {
            // Keys 80 to 95 inclusive return false; every other key returns true.
            return (int)@this.Key < 80 || (int)@this.Key > 95;
        }
    }
}
