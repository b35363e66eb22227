using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.FluentApi
{

    /// <summary>
    /// The unit's logged channels read and set through its API (<see cref="ApiPort"/>): each module
    /// that answers with its unit type, serial number, version and channels in use, and the fluent
    /// chain that sets a channel's sending over serial and CAN, applied by <see cref="Update"/>.
    /// A channel's entry is read by the online connection (015 <c>LoggedChannelsManager</c>) as
    /// index, name, units, logged, sent over serial, sent over CAN, and is filled in that order.
    /// </summary>
    public class LoggedChannelsReadWrite : IReadWrite, IChannel, ISendOverSerial, ISendOverCan, IModuleOrChannelOrUpdate
    {
        /// <summary>A channel is sent over serial when all three serial port bits are set (as the set-up program sets them).</summary>
        private const ChannelStatusBits SerialBits = ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required;

        private readonly ApiPort api;
        private readonly List<Change> changes = new List<Change>();
        private RecordId module;

        public LoggedChannelsReadWrite(ApiPort api)
        {
            this.api = api;
        }

        public Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)> GetAllLoggedChannels()
        {
            var modules = new Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)>();
            bool answered = false;
            foreach (RecordId moduleId in Enum.GetValues(typeof(RecordId)).Cast<RecordId>().Distinct().Where(m => m != RecordId.None))
            {
                var reply = api.GetModuleInformation(moduleId, ModuleRequests.Active | ModuleRequests.SerialNumber | ModuleRequests.UnitType | ModuleRequests.Version);
                if (!reply.ok)
                {
                    continue;
                }

                answered = true;
                if (reply.information.active != ResponseCode.RspOK)
                {
                    continue;
                }

                var channels = new List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)>();
                foreach (var (index, status) in api.GetActiveChannels(moduleId).Where(c => (c.status & ChannelStatusBits.NotInUse) == 0))
                {
                    var information = api.GetChannelInformation(moduleId, index, ChannelRequests.Name | ChannelRequests.Units).information;
                    channels.Add((index, information.name, information.units,
                        (status & ChannelStatusBits.LogRequired) != 0,
                        (status & SerialBits) == SerialBits,
                        (status & ChannelStatusBits.SendCanRequired) != 0));
                }

                modules[moduleId] = (reply.information.unitType, reply.information.serialNumber, reply.information.version, channels);
            }

            // null while the unit does not answer, so the caller asks again
            return answered ? modules : null;
        }

        public Task<Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)>> GetAllLoggedChannelsAsync() =>
            Task.Run(() => GetAllLoggedChannels());

        public IChannel Module(RecordId identifier)
        {
            module = identifier;
            return this;
        }

        public ISendOverSerial Channel(int index)
        {
            changes.Add(new Change { Module = module, Index = (byte)index });
            return this;
        }

        public ISendOverCan SetSendOverSerialTo(bool isEnabled)
        {
            changes.Last().Serial = isEnabled;
            return this;
        }

        public IModuleOrChannelOrUpdate SetSendOverCanTo(bool isEnabled)
        {
            changes.Last().Can = isEnabled;
            return this;
        }

        /// <summary>
        /// Sets the serial and CAN bits of each channel chosen in the chain, keeping its other bits;
        /// true when the unit took every change.
        /// </summary>
        public bool Update()
        {
            var pending = changes.ToList();
            changes.Clear();
            bool result = true;
            foreach (var change in pending)
            {
                var current = api.GetChannelInformation(change.Module, change.Index, ChannelRequests.Status);
                if (!current.ok)
                {
                    result = false;
                    continue;
                }

                var status = current.information.channelStatus & ~(SerialBits | ChannelStatusBits.SendCanRequired);
                if (change.Serial)
                {
                    status |= SerialBits;
                }

                if (change.Can)
                {
                    status |= ChannelStatusBits.SendCanRequired;
                }

                result &= api.SetChannelStatus(change.Module, change.Index, status);
            }

            return result;
        }

        public Task<bool> UpdateAsync() => Task.Run(() => Update());

        private sealed class Change
        {
            public RecordId Module;
            public byte Index;
            public bool Serial;
            public bool Can;
        }
    }
}
