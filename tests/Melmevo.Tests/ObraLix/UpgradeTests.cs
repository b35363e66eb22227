using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Compression;
using Melmevo.Core;
using ObraLix;
using ObraLix.ViewModels;
using Melmevo.Tests.VBoxSetup;
using VBoxUnit;
using Unit = VBoxUnit.Unit;
using Xunit;

namespace Melmevo.Tests.ObraLix
{
    /// <summary>
    /// ObraLix's upgrade job: RUF upgrade files made here (a flat image, and hex records) are read
    /// by the main window's view model, a file of the wrong kind is refused, and the records read
    /// are programmed into the VBOX unit stand-in with the bootloader protocol's requests (as the
    /// port's Str_ requests frame them) and arrive whole; the identity is written the same way.
    /// Mono's serial port opens no pseudo-terminal, so the port itself is not driven here.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class UpgradeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ObraLixTests" + Guid.NewGuid().ToString("N"));
        private readonly byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        private Unit unit;
        private StandInLine line;

        public UpgradeTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            unit?.Dispose();
            line?.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A V6 RUF file: header line, unit type, sub type, then the zlib blocks of the serial list
        /// (4-byte length), the flash image and the EEPROM (2-byte lengths), then an instruction.
        /// </summary>
        private string MakeRufFile(string name, byte unitType, char subType, string serials, byte[] hexRecords = null)
        {
            var file = new List<byte>(Encoding.ASCII.GetBytes("Melmevo Upgrade File V6\r\n")) { unitType, (byte)subType };
            byte[] serialBlock = ZLib.Compress(Encoding.ASCII.GetBytes(serials));
            file.AddRange(new[] { (byte)(serialBlock.Length >> 24), (byte)(serialBlock.Length >> 16), (byte)(serialBlock.Length >> 8), (byte)serialBlock.Length });
            file.AddRange(serialBlock);
            if (hexRecords != null)
            {
                // Hex records have a 4-byte length.
                byte[] records = ZLib.Compress(hexRecords);
                file.AddRange(new[] { (byte)(records.Length >> 24), (byte)(records.Length >> 16), (byte)(records.Length >> 8), (byte)records.Length });
                file.AddRange(records);
            }
            foreach (byte[] block in (hexRecords == null ? new[] { ZLib.Compress(image) } : new byte[0][]).Concat(new[] { ZLib.Compress(new byte[] { 1, 2, 3, 4 }) }))
            {
                file.AddRange(new[] { (byte)(block.Length >> 8), (byte)block.Length });
                file.AddRange(block);
            }
            file.AddRange(Encoding.ASCII.GetBytes("Eeprom Required\r\n"));
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        [Fact]
        public void RufFileMadeHere_IsRead_SerialsImageAndItsChecksum()
        {
            var viewModel = new MainViewModel();

            Assert.True(viewModel.LoadFile(MakeRufFile("unit.ruf", (byte)UnitType.VBOX3i, '0', "123456, 654321")));

            UpgradeUnitInformation info = viewModel.UpgradeInformation;
            Assert.Equal((byte)UnitType.VBOX3i, info.Module.UnitType);
            Assert.Equal('0', info.SubType);
            Assert.Equal(new[] { 123456, 654321 }, info.SerialList);
            Assert.True(info.EEPROMRequired);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, info.EEPROMData.Take(4));
            // Bytes 2 and 3 of the image move to the end of the 122880-byte area, 240 and 70 take
            // their place, and the byte sum of the area goes in its last two bytes.
            Assert.Equal(image.Take(2), info.FlashData.Take(2));
            Assert.Equal(new byte[] { 240, 70 }, info.FlashData.Skip(2).Take(2));
            Assert.Equal(image.Skip(4).Take(image.Length - 4), info.FlashData.Skip(4).Take(image.Length - 4));
            Assert.Equal(image.Skip(2).Take(2), info.FlashData.Skip(122876).Take(2));
            int sum = info.FlashData.Take(122878).Sum(b => b);
            Assert.Equal(new[] { (byte)(sum / 256), (byte)(sum % 256) }, info.FlashData.Skip(122878).Take(2));
        }

        [Fact]
        public void FileOfTheWrongKind_IsRefused_TheKindGoesByTheExtension()
        {
            var viewModel = new MainViewModel();
            // A ".UPGRADE" header in a file with another extension is read as a RUF file, whose
            // header line it is not.
            string path = Path.Combine(folder, "unit.ruf");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("VB3i Upgrade File Version 02.01\0").Concat(new byte[64]).ToArray());

            Assert.False(viewModel.LoadFile(path));
            Assert.Equal(global::ObraLix.Properties.Resources.FileTypeNotRecognised, viewModel.StatusText);

            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("Melmevo Upgrade File V7\r\n"));
            Assert.False(viewModel.LoadFile(path));
            Assert.Equal(global::ObraLix.Properties.Resources.UpgradeFileNotSupported, viewModel.StatusText);
        }

        private void Connect(byte unitType, char subType, int serialNumber)
        {
            unit = new Unit(unitType, subType, serialNumber);
            line = new StandInLine(unit.PortName, 2048);
        }

        /// <summary>
        /// Sends a bootloader request and returns the reply: [FF, ACK/NACK, length (2), body, CRC].
        /// </summary>
        private byte[] Send(StrCommandDefinition command, IList<byte> body)
        {
            var reply = line.Exchange(StrProtocol.Request(command, body), StrProtocol.ReplyHeaderLength, StrProtocol.ReplyBodyLength);
            Assert.True(StandardProtocol.IsValid(reply));
            return reply.ToArray();
        }

        private static bool Ack(byte[] reply) => reply[1] == StandardProtocol.Ack;

        private void Unlock()
        {
            byte[] seed = Send(StrProtocol.GetSeed, new byte[0]);
            ushort key = StandardProtocol.Key(seed[4], seed[5], false);
            Assert.True(Ack(Send(StrProtocol.Unlock, new[] { (byte)(key >> 8), (byte)key })));
        }

        /// <summary>[address prefix, address (3 bytes)] and the data, as the update's packets are laid out.</summary>
        private static List<byte> Packet(int address, IEnumerable<byte> data) =>
            new List<byte> { 0, (byte)(address >> 16), (byte)(address >> 8), (byte)address }.Concat(data).ToList();

        /// <summary>An Intel hex record line: count, address, type, data and the two's complement sum.</summary>
        private static string HexRecord(int address, byte type, IEnumerable<byte> data)
        {
            byte[] bytes = new[] { (byte)data.Count(), (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + ((byte)-bytes.Sum(b => b)).ToString("X2") + "\r\n";
        }

        [Fact]
        public void HexRecordFileRead_IsProgrammedIntoTheUnit_AndArrivesWhole()
        {
            // Sixteen records at 0x1000, an extended linear address of 1, sixteen more at 0x1000
            // (so 0x11000), then the end record: the hex-record RUF file of a TC8 of sub type '2'.
            var records = new StringBuilder();
            for (int i = 0; i < 32; i++)
            {
                if (i == 16)
                {
                    records.Append(HexRecord(0, 4, new byte[] { 0, 1 }));
                }
                records.Append(HexRecord(0x1000 + 16 * (i % 16), 0, image.Skip(16 * i).Take(16)));
            }
            records.Append(HexRecord(0, 1, new byte[0]));
            var viewModel = new MainViewModel();
            Assert.True(viewModel.LoadFile(MakeRufFile("tc8.ruf", 0x05, '2', "123456", Encoding.ASCII.GetBytes(records.ToString()))));
            StrData[] read = viewModel.UpgradeInformation.StrData;
            Assert.Equal(32, read.Length);
            Assert.Equal(1u, read[16].Offset);
            Connect(0x05, '2', 123456);

            // Nothing is programmed before the flash is unlocked.
            byte[] refused = Send(StrProtocol.Download, Packet(0x1000, read[0].Data));
            Assert.False(Ack(refused));
            Assert.Equal(StrProtocol.MemoryLocked, refused[4]);

            Unlock();
            Assert.True(Ack(Send(StrProtocol.Erase, new byte[] { 2, 0 })));
            foreach (StrData record in read)
            {
                // The unit's address: the extended offset above the record's own address.
                int address = (int)((record.Offset << 16) | (record.Address + record.LinearOffset));
                Assert.True(Ack(Send(StrProtocol.Download, Packet(address, record.Data))));
            }

            Assert.Equal(512, unit.ProgrammedBytes);
            Assert.Equal(image.Take(256), unit.Flash.Skip(0x1000).Take(256));
            Assert.Equal(image.Skip(256).Take(256), unit.Flash.Skip(0x11000).Take(256));
            byte[] readBack = Send(StrProtocol.Upload, Packet(0x11000, new byte[] { 0, 16 }));
            Assert.Equal(image.Skip(256).Take(16), readBack.Skip(StrProtocol.ReplyHeaderLength).Take(16));
        }

        /// <summary>Sends a CAN adapter line and returns the lines that come back within the time.</summary>
        private List<string> SendLine(string text, int lines)
        {
            // A reply that came after its wait ended is not taken for the next one's.
            line.Write(Encoding.ASCII.GetBytes(text));
            string[] answers = new string(line.Receive(bytes => bytes.Count(b => b == CanBootloaderProtocol.Ok) < lines).Select(b => (char)b).ToArray())
                .Split(CanBootloaderProtocol.Ok);
            return answers.Take(answers.Length - 1).ToList();
        }

        [Fact]
        public void FlatImageRead_GoesPageByPageToTheCanBootloader_AndArrivesWhole()
        {
            var viewModel = new MainViewModel();
            Assert.True(viewModel.LoadFile(MakeRufFile("module.ruf", (byte)UnitType.VBOX3i, '0', "123456")));
            byte[] flash = viewModel.UpgradeInformation.FlashData;
            Connect((byte)UnitType.VBOX3i, '0', 123456);
            unit.IsCanAdapter = true;

            Assert.Equal(new[] { "" }, SendLine("S" + CanBootloaderProtocol.BitRate500k + "\r", 1));
            Assert.Equal(new[] { "" }, SendLine("O\r", 1));
            string reply(byte command) => CanBootloaderProtocol.Frame(CanBootloaderProtocol.ReplyIdentifier, new byte[] { command, 0 }).TrimEnd('\r');
            Assert.Equal(new[] { "z", reply(CanBootloaderProtocol.EraseFlash) },
                SendLine(CanBootloaderProtocol.Frame(CanBootloaderProtocol.RequestIdentifier, new[] { CanBootloaderProtocol.EraseFlash }), 2));

            // The 0x1E0 pages of 256 bytes, blank ones left out, as the CAN bootloader update sends them.
            int sent = 0;
            for (int address = 0; address < 0x1E0 * 256; address += 256)
            {
                byte[] data = flash.Skip(address).Take(256).ToArray();
                if (data.All(b => b == 0xFF))
                {
                    continue;
                }
                SendLine(CanBootloaderProtocol.Frame(CanBootloaderProtocol.RequestIdentifier,
                    new byte[] { CanBootloaderProtocol.ProgramData, (byte)(address >> 16), (byte)(address >> 8), (byte)address, 1, 0 }), 1);
                List<string> answers = null;
                for (int i = 0; i < 256; i += 8)
                {
                    answers = SendLine(CanBootloaderProtocol.Frame(CanBootloaderProtocol.RequestIdentifier, data.Skip(i).Take(8)), i == 248 ? 2 : 1);
                }
                Assert.Equal(new[] { "z", reply(CanBootloaderProtocol.ProgramData) }, answers);
                sent += 256;
            }

            Assert.Equal(sent, unit.ProgrammedBytes);
            Assert.Equal(flash.Take(0x1E0 * 256), unit.Flash.Take(0x1E0 * 256));
        }

        [Fact]
        public void Identity_IsWrittenOnceUnlocked_AndTheUnitReportsIt()
        {
            Connect((byte)UnitType.VBOX3i, '0', 123456);
            byte[] identity = new byte[] { (byte)UnitType.VBOX3i, (byte)'1' }.Concat(StrProtocol.Bytes(777001)).ToArray();

            Assert.Equal(StrProtocol.MemoryLocked, Send(StrProtocol.SetSerial, identity)[4]);
            Unlock();
            Assert.True(Ack(Send(StrProtocol.SetSerial, identity)));

            byte[] reply = Send(StrProtocol.GetSerial, new byte[0]);
            Assert.Equal(identity, reply.Skip(StrProtocol.ReplyHeaderLength).Take(6));
            Assert.Equal(777001, unit.SerialNumber);
        }
    }
}
