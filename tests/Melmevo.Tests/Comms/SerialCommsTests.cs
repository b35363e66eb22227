using System.Collections.Generic;
using System.Linq;
using Melmevo.Comms.Serial;
using Xunit;

namespace Melmevo.Tests.Comms
{
    public class SerialCommsTests
    {
        [Fact]
        public void StmWriteMemoryFrames_CommandWithComplement_AddressWithXorChecksum()
        {
            byte[] command = Enumerable.Empty<byte>().AddStmCommand(StmCommands.WriteMemory).ToArray();
            byte[] address = Enumerable.Empty<byte>().Add(0x08001000u).AddStmChecksum().ToArray();

            Assert.Equal(new byte[] { 0x31, 0xCE }, command);
            Assert.Equal(new byte[] { 0x08, 0x00, 0x10, 0x00, 0x18 }, address);
        }

        [Fact]
        public void StmChecksumOfOneByte_IsItsComplement()
        {
            Assert.Equal(new byte[] { 0x31, 0xCE }, new byte[] { 0x31 }.AddStmChecksum().ToArray());
        }

        [Fact]
        public void ReplyBytes_DecodeBigEndianFloatAndVersion()
        {
            Assert.Equal(-2.5f, new List<byte> { 0xC0, 0x20, 0x00, 0x00 }.AsFloat());
            Assert.Equal(new System.Version(1, 2, 261), new List<byte> { 1, 2, 0x01, 0x05 }.AsVersion());
        }

        [Fact]
        public void ShortReply_DecodesToZeroAndEmptyVersion()
        {
            Assert.Equal(0f, new List<byte> { 0xC0, 0x20, 0x00 }.AsFloat());
            Assert.Equal(new System.Version(), new List<byte> { 1, 2 }.AsVersion());
        }
    }
}
