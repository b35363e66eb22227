using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Melmevo.LabSat;
using Melmevo.LabSat.FileFormat;
using Melmevo.LabSat.Implementation;
using Xunit;

namespace Melmevo.Tests.LabSat
{
    public class LabSatTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "labsat-" + Guid.NewGuid().ToString("N"));

        public LabSatTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static byte[] Bytes(params short[] shorts)
        {
            return shorts.SelectMany(BitConverter.GetBytes).ToArray();
        }

        [Fact]
        public void Scenario_RecordedSamplesReplay()
        {
            var path = Path.Combine(folder, "record.bin");
            var factory = new ScenarioFactory();
            var recording = factory.GetFile(null, path);
            recording.WriteShorts(new short[] { 1, -2, 300, short.MinValue });
            factory.Release(recording);

            var replay = factory.GetFile(null, path);
            Assert.Equal(8, replay.Size);
            Assert.Equal(new short[] { 1, -2, 300, short.MinValue }, replay.ReadShorts(10));
            replay.Close();
        }

        [Fact]
        public void PartitionedScenario_ReplaysPartsInNameOrder()
        {
            File.WriteAllBytes(Path.Combine(folder, "2015-03-04T102030.bip"), Bytes(1, 2));
            File.WriteAllBytes(Path.Combine(folder, "2015-03-04T102130.bip"), Bytes(3, 4, 5));

            var scenario = (IPartitionedScenario)new ScenarioFactory().GetFile(null, Path.Combine(folder, "2015-03-04T102030.bip"));

            Assert.Equal(10, scenario.Size);
            Assert.Equal(new short[] { 1, 2, 3, 4, 5 }, scenario.ReadShorts(6));
            scenario.Close();
        }

        private class FullDiskStream : MemoryStream
        {
            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new IOException("Disk full");
            }
        }

        private class FullDiskScenario : Scenario
        {
            public FullDiskScenario(string path) : base(null, path)
            {
                _stream = new FullDiskStream();
            }
        }

        [Fact]
        public void Scenario_FailedWriteIsReportedAndCloseReturns()
        {
            var scenario = new FullDiskScenario(Path.Combine(folder, "full.bin"));
            scenario.WriteShorts(new short[] { 1, 2 });

            var close = new Thread(scenario.Close) { IsBackground = true };
            close.Start();
            Assert.True(close.Join(5000));
            Assert.Throws<IOException>(() => scenario.WriteShorts(new short[] { 3, 4 }));
        }

        [Fact]
        public void UnitIdentification_ReadsVersionsAndSerial()
        {
            var block = new byte[40];
            block[4] = 2; block[5] = 1; block[6] = 0x34; block[7] = 0x12;
            block[0x14] = 3; block[0x15] = 7; block[0x16] = 5;
            Encoding.ASCII.GetBytes("LS2:001234").CopyTo(block, 26);

            var identification = new UnitIdentification(block);

            Assert.Equal("2.1.4660", identification.HardwareVersion);
            Assert.Equal(new Version(3, 7, 5), identification.FirmwareVersionAsVersion);
            Assert.Equal("1.0.0", identification.FpgaVersion);
            Assert.Equal("001234", identification.SerialNumber);
        }

        [Fact]
        public void UnitIdentification_ReadsRecorderIdentificationLayout()
        {
            var recorder = new byte[] { 2, 0, 3, 0 }.Concat(Encoding.ASCII.GetBytes("SU123456")).ToArray();

            var identification = new UnitIdentification(recorder);

            Assert.Equal("2.3.0", identification.HardwareVersion);
            Assert.Equal("SU123456", identification.SerialNumber);
        }

        [Fact]
        public void LabSatTypes_RecogniseEepromSignature()
        {
            var eeprom = Encoding.ASCII.GetBytes("Melmevo LabSatV2".PadRight(512, '\0'));

            Assert.True(new LabSatV2TypeNew(null).DoesHandleCustomEeprom(eeprom));
            Assert.False(new LabSatV2Type(null).DoesHandleCustomEeprom(eeprom));
            Assert.False(new LabSatV1Type(null).DoesHandleCustomEeprom(eeprom));
        }

        [Fact]
        public void LabSatFactory_SkipsUnitThatCannotBeRead()
        {
            var factory = new LabSatFactory(new AccesUsbDio16());

            Assert.Equal(4, factory.LabSatTypes.Count());
            Assert.Null(factory.CreateLabSat(0));
        }

        [Fact]
        public void Upgrade_ReadsSections()
        {
            var path = Path.Combine(folder, "upgrade.xml");
            File.WriteAllText(path, "<upgrade unit=\"LabSat\" serial=\"000000\"><dataSection start=\"1F\" length=\"3\">AQID</dataSection></upgrade>");

            var upgrade = new Upgrade(path);

            Assert.Equal("LabSat", upgrade.ForUnit);
            var section = Assert.Single(upgrade.Sections);
            Assert.Equal(31, section.Start);
            Assert.Equal(3, section.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, section.Data);
        }

        [Fact]
        public void GetDescription_NamesLabSatType()
        {
            Assert.Equal("Record and Replay", LabSatType.RecordReplay.GetDescription());
            Assert.Null(((LabSatType)6).GetDescription());
        }
    }
}
