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
    /// stand-in: identify, settings memory read/write and the checksum and framing rules.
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

        [Fact]
        public void SilentUnit_GivesNoReply()
        {
            unit.Silent = true;

            Assert.Empty(Send(StandardProtocol.VBoxRequest(VBoxSubCommand.GetSerialNumber), StandardProtocol.SerialNumberReplyLength, 300));
        }

        [Fact]
        public void RequestWithAWrongChecksum_IsNotAnswered_TheNextGoodOneIs()
        {
            byte[] request = StandardProtocol.VBoxRequest(VBoxSubCommand.GetSerialNumber);
            request[request.Length - 1] ^= 0x01;

            Assert.Empty(Send(request, StandardProtocol.SerialNumberReplyLength, 300));
            Assert.True(StandardProtocol.IsAck(Send(StandardProtocol.VBoxRequest(VBoxSubCommand.GetSerialNumber), StandardProtocol.SerialNumberReplyLength)));
        }

        [Fact]
        public void MemoryWrite_IsRefusedUntilUnlocked_AndTheByteSwappedKeyLocksAgain()
        {
            var data = new List<byte> { 1, 2, 3 };
            Assert.False(StandardProtocol.IsAck(Send(StandardProtocol.WriteRequest(0, data), 4)));

            byte[] seed = Send(StandardProtocol.Request(StandardProtocol.GetSeed), 6);
            ushort key = StandardProtocol.Key(seed[2], seed[3], false);
            Send(StandardProtocol.Request(StandardProtocol.UnlockMemory, (byte)(key >> 8), (byte)key), 4);
            Assert.True(StandardProtocol.IsAck(Send(StandardProtocol.WriteRequest(0, data), 4)));

            seed = Send(StandardProtocol.Request(StandardProtocol.GetSeed), 6);
            ushort lockKey = StandardProtocol.Key(seed[2], seed[3], true);
            byte[] lockReply = Send(StandardProtocol.Request(StandardProtocol.UnlockMemory, (byte)(lockKey >> 8), (byte)lockKey), 4);
            Assert.False(StandardProtocol.IsAck(lockReply) && key != lockKey);
            Assert.False(StandardProtocol.IsAck(Send(StandardProtocol.WriteRequest(0, data), 4)));
        }

        [Fact]
        public void MessageChecksum_IsTheCrc16Ccitt()
        {
            // The CRC-16 CCITT (polynomial 0x1021, start 0) check value of "123456789".
            Assert.Equal(0x31C3u, Checksum.Calculate(Encoding.ASCII.GetBytes("123456789"), 9, PolynomialUnitType.User));
            Assert.True(StandardProtocol.IsValid(StandardProtocol.Reply(true, 1, 2, 3)));
        }
    }
}
