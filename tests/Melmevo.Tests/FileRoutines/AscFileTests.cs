using System;
using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileRoutines
{
    public class AscFileTests
    {
        [Fact]
        public void ValuesAreReadFromALogWhoseLinesEndInLineFeedsOnly()
        {
            string path = Path.Combine(Path.GetTempPath(), "fr-asc-" + Guid.NewGuid().ToString("N") + ".asc");
            System.IO.File.WriteAllText(path, string.Concat(Enumerable.Range(1, 60).Select(i => $"   {i}.000000 1  101             Rx   d 2 {i:X2} 00\n")));
            var signal = new CanFullSignal { Name = "Speed", Identifier = 0x101, Length = 8, ByteOrder = ByteOrder.Intel, DataFormat = DataFormat.Unsigned };
            using (var asc = new AscFile2())
            {
                asc.Load(path);

                Assert.Equal(50.5, asc.GetValueAt("1", signal, 50.5));
            }
            System.IO.File.Delete(path);
        }

        [Fact]
        public void AnIntelDoubleSignalIsReadLeastSignificantByteFirst()
        {
            var signal = new CanFullSignal { Identifier = 0x101, Length = 64, ByteOrder = ByteOrder.Intel, DataFormat = DataFormat.IEEE_Double };

            Assert.Equal(12.5, AscFile2.ExtractCanSignalFromRawData(signal, BitConverter.GetBytes(12.5), 0).Value);
        }

        [Fact]
        public void AnUnsigned2sCompSignalIsReadAsItsWholeWord()
        {
            var signal = new CanFullSignal { Identifier = 0x101, Length = 32, ByteOrder = ByteOrder.Intel, DataFormat = DataFormat.Unsigned2sComp };

            Assert.Equal(-2.0, AscFile2.ExtractCanSignalFromRawData(signal, new byte[] { 0xFE, 0xFF, 0xFF, 0xFF }, 0).Value);
        }
    }
}
