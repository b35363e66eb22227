using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Comms.Serial.FluentApi;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Tests.VBoxSetup;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using VBOXTestSuite.Online;
using Xunit;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Unit = VBoxUnit.Unit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The online connection of the program (015) to the VBOX unit stand-in: the channel manager
    /// made from the unit's logged channels, the unit's sessions made from them and the unit's
    /// stream read into the online session's records. The program's port (131's ComPort) does not
    /// open under Mono (WPF's message box, modem lines a pseudo-terminal lacks), so the test plays
    /// the port's part: it reads the line as a plain file, and the unit's channel requests go over
    /// it with 131's API frames and reply readers.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class OnlineConnectionTests : IDisposable
    {
        private const ChannelStatusBits OnSerial = ChannelStatusBits.LogRequired | ChannelStatusBits.SendComPort2Required
            | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required;

        private readonly Unit unit = new Unit((byte)UnitType.VBOX3i, '0', 123456);
        private readonly StandInLine line;

        public OnlineConnectionTests()
        {
            unit.LoggedModules[RecordId.Gnss] = new Unit.LoggedModule(0x0C, 123456, new Version(2, 1, 0), new[]
            {
                new Unit.LoggedChannel("Velocity", "km/h", OnSerial),
                new Unit.LoggedChannel("Latitude", "min", OnSerial),
                new Unit.LoggedChannel("Longitude", "min", OnSerial),
                new Unit.LoggedChannel("Height", "m", OnSerial),
                new Unit.LoggedChannel("Heading", "deg", OnSerial),
            });
            unit.LoggedModules[RecordId.Analogues] = new Unit.LoggedModule(0x17, 5001, new Version(1, 2, 3), new[]
            {
                new Unit.LoggedChannel("Brake", "bar", ChannelStatusBits.LogRequired),
            });
            line = new StandInLine(unit.PortName);
        }

        public void Dispose()
        {
            unit.Dispose();
            line.Dispose();
        }

        /// <summary>Sends the API request to the module and gives the reply's body as the port's API reads it.</summary>
        private (bool ok, List<byte> data) Send(byte requestType, RecordId module, params byte[] arguments)
        {
            line.Write(ApiFrames.Request(requestType, module, arguments));
            var reply = line.Receive(StrProtocol.ReplyHeaderLength);
            if (reply.Count == StrProtocol.ReplyHeaderLength)
            {
                reply.AddRange(line.Receive(StrProtocol.ReplyBodyLength(reply) + 2));
            }
            return StandInLine.ApiReply(reply);
        }

        [Fact]
        public void TheUnitsLoggedChannelsMakeTheSessionAndItsStreamReachesTheRecords()
        {
            var manager = new LoggedChannelsManager(null, new UnitChannels(this), null, null);
            var sessions = new OnlineUnitSessions("OnlineConnectionTests", manager, unit.PortName);

            line.Drain();
            // time 1234.56 s (bit 1), speed 50 knots (bit 4), heading 180.00 degrees (bit 5)
            unit.SendVBoxMessage(0x32, 123456, 5000, 18000);
            sessions.Add(line.Receive(VBoxSerialStream.MessageLength(0x32)));

            var channels = sessions.Session.AllAvailableChannels;
            Assert.Contains(channels, c => c.ChannelName == "Brake" && c.GroupId == (int)RecordId.Analogues && c.SentOverSerial == false);
            Assert.Contains(channels, c => c.StandardChannel == VBoxChannel.Speed && c.GroupId == (int)RecordId.Gnss && c.SentOverSerial == true);
            var record = sessions.Session.LastRecordReceived;
            Assert.NotNull(record);
            Assert.Equal(1, sessions.Session.GPSGroupRecordCount);
            Assert.Equal(1234.56, record.GetChannelValue(VBoxChannel.Time).Value, 6);
            Assert.Equal(50 / 0.539956803, record.GetChannelValue(VBoxChannel.Speed).Value, 6);
            Assert.Equal(180.0, record.GetChannelValue(VBoxChannel.Heading).Value, 6);
            manager.Dispose();
        }

        [Fact]
        public void AMessageWhoseTimeGoesBackIsNoRecord()
        {
            var manager = new LoggedChannelsManager(null, new UnitChannels(this), null, null);
            var sessions = new OnlineUnitSessions("OnlineConnectionTests", manager, unit.PortName);

            line.Drain();
            // time and speed (bits 1 and 4): 1234.56 s at 50 knots, then 1234.50 s at 60 knots
            unit.SendVBoxMessage(0x12, 123456, 5000);
            unit.SendVBoxMessage(0x12, 123450, 6000);
            var bytes = line.Receive(2 * VBoxSerialStream.MessageLength(0x12));
            sessions.Add(bytes);

            Assert.Equal(2 * VBoxSerialStream.MessageLength(0x12), bytes.Count);
            Assert.Equal(1, sessions.Session.GPSGroupRecordCount);
            Assert.Equal(50 / 0.539956803, sessions.Session.LastRecordReceived.GetChannelValue(VBoxChannel.Speed).Value, 6);
            manager.Dispose();
        }

        [Fact]
        public void APlugInsChannelRequirementPutsTheChannelOnSerial()
        {
            var channels = new UnitChannels(this);
            var manager = new LoggedChannelsManager(null, channels, channels, new NoRequiredChannels());
            var brake = unit.LoggedModules[RecordId.Analogues].Channels[0];

            // as 161's dashboard sends them: the whole list asked again, then one gauge's channel
            WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { RefreshAllChannelRequirements = true });
            WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage
            {
                Channel = new VbbMelmevoChannel("Brake", "bar", 0, (int)RecordId.Analogues, "Analogues"),
                Required = true,
            });
            var end = DateTime.Now.AddSeconds(10);
            while (brake.Status != OnSerial && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }

            Assert.Equal(OnSerial, brake.Status);
            manager.Dispose();
        }

        /// <summary>No open test asks for a channel.</summary>
        private sealed class NoRequiredChannels : IRequiredOnlineChannelsProvider
        {
            public List<(MelmevoChannel Channel, eChannelRequiredReason Reason)> GetRequiredOnlineChannels() =>
                new List<(MelmevoChannel Channel, eChannelRequiredReason Reason)>();
        }

        /// <summary>
        /// The unit's logged channels as 131's LoggedChannelsReadWrite reads them (index, name,
        /// units, logged, sent over serial, sent over CAN), asked of the stand-in's modules.
        /// </summary>
        private sealed class UnitChannels : IReadWrite, IChannel, ISendOverSerial, ISendOverCan, IModuleOrChannelOrUpdate
        {
            private const ModuleRequests Asked = ModuleRequests.Active | ModuleRequests.SerialNumber | ModuleRequests.UnitType | ModuleRequests.Version;
            private readonly OnlineConnectionTests test;
            private readonly List<(RecordId module, byte index, ChannelStatusBits status)> changes = new List<(RecordId module, byte index, ChannelStatusBits status)>();
            private RecordId module;

            public UnitChannels(OnlineConnectionTests test)
            {
                this.test = test;
            }

            public Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)> GetAllLoggedChannels()
            {
                var modules = new Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)>();
                foreach (var module in new[] { RecordId.Gnss, RecordId.Analogues })
                {
                    var information = test.Send(ApiFrames.GetModuleInformation, module, (byte)Asked).ModuleInformation(Asked).Item2;
                    var channels = new List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)>();
                    foreach (var (index, status) in test.Send(ApiFrames.GetActiveChannels, module).ActiveChannels(module).Single().result)
                    {
                        var channel = test.Send(ApiFrames.GetChannelInformation, module, index, (byte)(ChannelRequests.Name | ChannelRequests.Units))
                            .ChannelInformation(ChannelRequests.Name | ChannelRequests.Units).Item2;
                        channels.Add((index, channel.name, channel.units, (status & ChannelStatusBits.LogRequired) != 0,
                            (status & OnSerial & ~ChannelStatusBits.LogRequired) == (OnSerial & ~ChannelStatusBits.LogRequired), (status & ChannelStatusBits.SendCanRequired) != 0));
                    }
                    modules[module] = (information.unitType, information.serialNumber, information.version, channels);
                }
                return modules;
            }

            public Task<Dictionary<RecordId, (ushort pdfid, int id, Version, List<(int chindex, string chName, string stndChName, bool sentOverSrl, bool sntOnCan, bool srlCon)> ch)>> GetAllLoggedChannelsAsync() =>
                Task.FromResult(GetAllLoggedChannels());

            // The channel chain as 131's LoggedChannelsReadWrite takes it: each channel chosen is
            // given its serial and CAN bits (kept logged) by Update.
            public IChannel Module(RecordId identifier)
            {
                module = identifier;
                return this;
            }

            public ISendOverSerial Channel(int index)
            {
                changes.Add((module, (byte)index, ChannelStatusBits.LogRequired));
                return this;
            }

            public ISendOverCan SetSendOverSerialTo(bool isEnabled)
            {
                Change(isEnabled, OnSerial & ~ChannelStatusBits.LogRequired);
                return this;
            }

            public IModuleOrChannelOrUpdate SetSendOverCanTo(bool isEnabled)
            {
                Change(isEnabled, ChannelStatusBits.SendCanRequired);
                return this;
            }

            private void Change(bool isEnabled, ChannelStatusBits bits)
            {
                var last = changes[changes.Count - 1];
                changes[changes.Count - 1] = (last.module, last.index, isEnabled ? last.status | bits : last.status & ~bits);
            }

            public bool Update()
            {
                bool ok = true;
                foreach (var (changed, index, status) in changes)
                {
                    ok &= test.Send(ApiFrames.SetChannelStatus, changed, index, (byte)ChannelRequests.Status, (byte)status).ok;
                }
                changes.Clear();
                return ok;
            }

            public Task<bool> UpdateAsync() => Task.Run(() => Update());
        }
    }
}
