using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Xunit;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Unit = VBoxUnit.Unit;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The API requests and VBOX sub-commands of the VBOX 3i v3 and VBOX 4 modules (the modules the
    /// unit reaches, a module's channels set, their live values, the internal A/D calibration),
    /// built as 131's port builds them, answered by the VBOX unit stand-in and read by 131's reply
    /// readers. 131's port does not open under Mono, so the frames go over the pseudo-terminal as a
    /// plain file, as in the standard protocol's tests.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ApiModuleRequestsTests : IDisposable
    {
        private readonly Unit unit = new Unit((byte)UnitType.VBOX3i, '0', 123456);
        private readonly FileStream line;
        private readonly BlockingCollection<byte> received = new BlockingCollection<byte>();

        public ApiModuleRequestsTests()
        {
            unit.LoggedModules[RecordId.Analogues] = new Unit.LoggedModule(0x17, 5001, new Version(1, 2, 3), new[]
            {
                new Unit.LoggedChannel("Analogue 1", "V", ChannelStatusBits.LogRequired) { Value = 2.5f },
                new Unit.LoggedChannel("Analogue 2", "V", ChannelStatusBits.LogRequired) { Value = -1f },
            });
            line = new FileStream(unit.PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            new Thread(() =>
            {
                var buffer = new byte[512];
                try
                {
                    int count;
                    while ((count = line.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            received.Add(buffer[i]);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            unit.Dispose();
            line.Dispose();
        }

        private List<byte> Exchange(byte[] request, int headerLength, Func<List<byte>, int> bodyLength)
        {
            while (received.TryTake(out _))
            {
            }
            line.Write(request, 0, request.Length);
            line.Flush();
            var reply = new List<byte>();
            var end = DateTime.Now.AddSeconds(10);
            while ((reply.Count < headerLength || reply.Count < headerLength + bodyLength(reply) + 2)
                && received.TryTake(out byte b, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                reply.Add(b);
            }
            return reply;
        }

        /// <summary>Sends the API request and gives the reply's body as the port's API reads it.</summary>
        private (bool ok, List<byte> data) Send(byte requestType, RecordId module, IEnumerable<byte> arguments)
        {
            var reply = Exchange(ApiFrames.Request(requestType, module, arguments), StrProtocol.ReplyHeaderLength, StrProtocol.ReplyBodyLength);
            return reply.Count >= StrProtocol.ReplyHeaderLength && StandardProtocol.IsAck(reply)
                ? (true, reply.Skip(StrProtocol.ReplyHeaderLength).Take(reply.Count - StrProtocol.ReplyHeaderLength - 2).ToList())
                : (false, new List<byte>());
        }

        [Fact]
        public void ModuleRequests_ListTheModule_SetItsChannels_AndGiveTheirLiveValues()
        {
            var modules = Send(ApiFrames.GetAvailableModules, RecordId.None, new byte[0]).AvailableModules().ToList();
            var channel = new Channel { Index = 1, Name = "Brake", Units = "bar", Scale = 0.5, Offset = 2, IsBeingLogged = true, IsBeingSentOverSerial = true };
            var set = Send(ApiFrames.SetChannelInformation, RecordId.Analogues, ApiFrames.ChannelInformationArguments(new[] { channel }, ChannelRequests.All))
                .IsSetChannelInformationOk(ChannelRequests.All).Reduce((false, new (ChannelRequests status, bool value)[0]));
            var live = Send(ApiFrames.GetLiveChannelData, RecordId.None, new[] { (byte)RecordId.Analogues }).GetLiveChannelData().ToList();

            Assert.Equal(new[] { (RecordId.Analogues, ResponseCode.RspOK) }, modules);
            Assert.True(set.Item1 && set.Item2.Length == 6 && set.Item2.AllRequestsSuccessful());
            var taken = unit.LoggedModules[RecordId.Analogues].Channels[1];
            Assert.Equal(("Brake", "bar", 0.5f, 2f), (taken.Name, taken.Units, taken.Scale, taken.Offset));
            Assert.Equal(ChannelStatusBits.LogRequired | ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required, taken.Status);
            Assert.Equal(RecordId.Analogues, live.Single().moduleId);
            Assert.Equal(new[] { 2.5f, -1f }, live.Single().values);
        }

        [Fact]
        public void ChannelInformationOfSeveralChannels_IsReadChannelByChannel_InTheOrderAsked()
        {
            // the VBOX 4 module's read of label, units, range, maximum range, status and value, in
            // one request: the indices, then the requests
            var requests = ChannelRequests.Label | ChannelRequests.UnitsLabel | ChannelRequests.Range | ChannelRequests.MaxRange | ChannelRequests.Status | ChannelRequests.Value;
            var channels = unit.LoggedModules[RecordId.Analogues].Channels;
            channels[0].Scale = 0.5f;
            channels[1].Offset = 3f;

            var information = Send(ApiFrames.GetChannelInformation, RecordId.Analogues, new byte[] { 1, 0, (byte)requests }).ChannelInformation(requests, 2);

            Assert.All(information, i => Assert.True(i.ok));
            Assert.Equal(new[] { ("Analogue 2", "V", 1f, 3f), ("Analogue 1", "V", 0.5f, 0f) },
                information.Select(i => (i.Item2.name, i.Item2.units, i.Item2.scale, i.Item2.offset)));
        }

        [Fact]
        public void ChannelRequestsCleared_TakeTheStatusGivenForEveryChannel()
        {
            var reply = Send(ApiFrames.SetChannelInformation, RecordId.Analogues, ApiFrames.ChannelInformationArguments(0, ChannelRequests.None, new object[] { ChannelStatusBits.None }));

            Assert.True(ApiExtensions.ResponseIsOk(reply));
            Assert.All(unit.LoggedModules[RecordId.Analogues].Channels, c => Assert.Equal(ChannelStatusBits.None, c.Status));
        }

        [Fact]
        public void A2DCalibration_IsSavedInTheUnit_ScaleAndOffsetOfEachInput()
        {
            var enabled = Exchange(StandardProtocol.VBoxRequest((VBoxSubCommand)ComPort.InternalA2DCalibrationQueryCommand), 3, r => r[2]);
            var saved = Exchange(ComPort.SaveA2DCalibrationRequest(new[] { (1.25, -0.5), (1.0, 0.0) }), 2, r => 0);

            Assert.Equal(new byte[] { StandardProtocol.ReplyStart, StandardProtocol.Ack, 1, 1 }, enabled.Take(4));
            Assert.True(StandardProtocol.IsAck(saved));
            Assert.Equal(new[] { (1.25f, -0.5f), (1f, 0f) }, unit.A2DCalibration);
        }

        private sealed class Channel : IApiChannel
        {
            public byte Index { get; set; }
            public string Name { get; set; }
            public string Units { get; set; }
            public double Scale { get; set; }
            public double Offset { get; set; }
            public byte[] ExtraInformation { get; set; } = new byte[0];
            public bool IsBeingLogged { get; set; }
            public bool IsBeingSentOverCan { get; set; }
            public bool IsBeingSentOverSerial { get; set; }
            public bool IsExternalCan => false;
            public bool IsUsable => true;
        }
    }
}
