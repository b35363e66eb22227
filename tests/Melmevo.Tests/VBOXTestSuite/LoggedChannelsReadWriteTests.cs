using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Unit = VBoxUnit.Unit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The API's channel requests that the online connection's logged channels
    /// (<c>LoggedChannelsReadWrite</c>) send, answered by the VBOX unit stand-in and read by 131's
    /// reply readers. 131's port opens with WPF's message box in reach, which Mono lacks, so the
    /// frames go over the pseudo-terminal as a plain file, as in the standard protocol's tests.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class LoggedChannelsReadWriteTests : IDisposable
    {
        private readonly Unit unit = new Unit((byte)UnitType.VBOX3i, '0', 123456);
        private readonly StandInLine line;

        public LoggedChannelsReadWriteTests()
        {
            unit.LoggedModules[RecordId.Analogues] = new Unit.LoggedModule(0x17, 5001, new Version(1, 2, 3), new[]
            {
                new Unit.LoggedChannel("Brake", "bar", ChannelStatusBits.LogRequired),
                new Unit.LoggedChannel("Spare", "V", ChannelStatusBits.NotInUse),
            });
            line = new StandInLine(unit.PortName);
        }

        public void Dispose()
        {
            unit.Dispose();
            line.Dispose();
        }

        /// <summary>Sends the API request and gives the reply's body as the port's API reads it (not ok when none came).</summary>
        private (bool ok, List<byte> data) Send(byte requestType, params byte[] arguments) =>
            StandInLine.ApiReply(line.Exchange(ApiFrames.Request(requestType, RecordId.Analogues, arguments), StrProtocol.ReplyHeaderLength, StrProtocol.ReplyBodyLength));

        [Fact]
        public void ChannelRequests_GiveTheModuleAndItsChannelsInUse()
        {
            var module = Send(ApiFrames.GetModuleInformation, (byte)(ModuleRequests.Active | ModuleRequests.SerialNumber | ModuleRequests.UnitType | ModuleRequests.Version))
                .ModuleInformation(ModuleRequests.Active | ModuleRequests.SerialNumber | ModuleRequests.UnitType | ModuleRequests.Version);
            var channels = Send(ApiFrames.GetActiveChannels).ActiveChannels(RecordId.Analogues).Single().result;
            var brake = Send(ApiFrames.GetChannelInformation, 0, (byte)(ChannelRequests.Name | ChannelRequests.Units)).ChannelInformation(ChannelRequests.Name | ChannelRequests.Units);

            Assert.True(module.ok);
            Assert.Equal((ResponseCode.RspOK, (ushort)0x17, 5001, new Version(1, 2, 3)), (module.Item2.active, module.Item2.unitType, module.Item2.serialNumber, module.Item2.version));
            Assert.Equal(new[] { ((byte)0, ChannelStatusBits.LogRequired), ((byte)1, ChannelStatusBits.NotInUse) }, channels);
            Assert.Equal(("Brake", "bar"), (brake.Item2.name, brake.Item2.units));
        }

        [Fact]
        public void SetChannelStatus_IsTakenByTheUnit()
        {
            var status = ChannelStatusBits.LogRequired | ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required;

            var reply = Send(ApiFrames.SetChannelStatus, 0, (byte)ChannelRequests.Status, (byte)status).IsSetChannelInformationOk(ChannelRequests.Status)
                .Reduce((false, new (ChannelRequests status, bool value)[0]));

            Assert.True(reply.Item1 && reply.Item2.Length == 1 && reply.Item2.AllRequestsSuccessful());
            Assert.Equal(status, unit.LoggedModules[RecordId.Analogues].Channels[0].Status);
        }
    }
}
