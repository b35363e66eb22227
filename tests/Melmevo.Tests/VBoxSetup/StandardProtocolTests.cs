using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using VBoxUnit;
using Unit = VBoxUnit.Unit;
using Xunit;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The unit's standard serial protocol, spoken over a pseudo-terminal with the VBOX unit
    /// stand-in: identify, settings memory read/write.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class StandardProtocolTests : IDisposable
    {
        private readonly Unit unit;
        private readonly StandInLine line;

        public StandardProtocolTests()
        {
            unit = new Unit((byte)UnitType.VBOX3i, '0', 123456);
            line = new StandInLine(unit.PortName);
        }

        public void Dispose()
        {
            unit.Dispose();
            line.Dispose();
        }

        private byte[] Send(byte[] request, int replyLength, int timeOut = 10000) => line.Send(request, replyLength, timeOut);

        [Fact]
        public void IdentifyRequest_GivesUnitTypeSubTypeAndSerial_OfACatalogueUnit()
        {
            byte[] reply = Send(StandardProtocol.VBoxRequest(VBoxSubCommand.GetSerialNumber), StandardProtocol.SerialNumberReplyLength);

            Assert.True(StandardProtocol.IsAck(reply));
            ModuleDefinition definition = Modules.List.First(m => m.UnitType == reply[2]);
            Assert.Equal("VBox3i", definition.MelmevoName);
            Assert.Equal((byte)'0', reply[3]);
            Assert.Equal("123456", Encoding.ASCII.GetString(reply, 4, 6));
            Assert.True(definition.SizeOfEeprom <= unit.Memory.Length);
        }

        [Fact]
        public void SettingsReadChangedWrittenBack_ReadAgainWithTheChange()
        {
            unit.Memory[300] = 0x11;
            byte[] read = Send(StandardProtocol.ReadRequest(200, 200), 205);
            Assert.True(StandardProtocol.IsAck(read));
            List<byte> settings = read.Skip(3).Take(200).ToList();
            Assert.Equal(0x11, settings[100]);

            settings[100] = 0x42;
            byte[] seed = Send(StandardProtocol.Request(StandardProtocol.GetSeed), 6);
            ushort key = StandardProtocol.Key(seed[2], seed[3], false);
            Assert.True(StandardProtocol.IsAck(Send(StandardProtocol.Request(StandardProtocol.UnlockMemory, (byte)(key >> 8), (byte)key), 4)));
            Assert.True(StandardProtocol.IsAck(Send(StandardProtocol.WriteRequest(200, settings), 4)));

            byte[] again = Send(StandardProtocol.ReadRequest(200, 200), 205);
            Assert.Equal(0x42, again[3 + 100]);
        }
    }
}
