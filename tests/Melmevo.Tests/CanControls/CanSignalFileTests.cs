using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.WPF.Controls.CAN.Extensions;
using Melmevo.WPF.Controls.CAN.Services;
using Xunit;

namespace Melmevo.Tests.CanControls
{
    public class CanSignalFileTests
    {
        private static string WriteFile(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), "CanControls_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ExplorerLoadsDbcSignalsAndRecoversMotorolaStartBit()
        {
            string path = WriteFile("car.dbc",
                "BO_ 256 Engine: 8 Vector__XXX\n" +
                " SG_ Speed : 7|16@0+ (0.01,0) [0|655.35] \"km/h\" Vector__XXX\n" +
                " SG_ Temp : 16|8@1- (1,-40) [-40|215] \"degC\" Vector__XXX\n");

            var (success, signals, fileInfo) = new FileService().LoadFile(path);

            Assert.True(success);
            Assert.Equal(path, fileInfo.FullName);
            var speed = signals.Single(s => s.Name == "Speed");
            Assert.Equal(256u, speed.Identifier);
            Assert.Equal("Engine", speed.Group);
            Assert.Equal(ByteOrder.Motorola, speed.ByteOrder);
            // The reader keeps the least significant bit (8 for MSB 7 over two bytes); the
            // explorer turns it back into the DBC's most significant bit.
            Assert.Equal(8u, speed.StartBit);
            Assert.Equal(7u, speed.MotorolaLsbToMsb());
            var temp = signals.Single(s => s.Name == "Temp");
            Assert.Equal(16u, temp.MotorolaLsbToMsb());
        }

        [Fact]
        public void FileOfAnotherKindIsNotLoaded()
        {
            string path = WriteFile("car.txt", "BO_ 256 Engine: 8 Vector__XXX\n");

            var (success, signals, fileInfo) = new FileService().LoadFile(path);

            Assert.False(success);
            Assert.Null(signals);
            Assert.Null(fileInfo);
        }

        [Fact]
        public void RefFileThatFailsToLoadIsNotLoaded()
        {
            string path = WriteFile("car.ref", "Not a CAN data file\r\n");

            var (success, signals, fileInfo) = new FileService().LoadFile(path);

            Assert.False(success);
            Assert.Empty(signals);
            Assert.Equal(path, fileInfo.FullName);
        }

        [Fact]
        public void MotorolaStartBitWrapsToThePreviousByte()
        {
            var signal = new Melmevo.DataSource.CanFd.CanFdFullSignal { ByteOrder = ByteOrder.Motorola, StartBit = 12, Length = 12 };

            Assert.Equal(7u, signal.MotorolaLsbToMsb());
        }
    }
}
