using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.Compression;
using Melmevo.DataSource;
using Xunit;

namespace Melmevo.Tests.FileRoutinesWin
{
    public class CanDataBaseTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "candb-" + Guid.NewGuid().ToString("N") + ".REF");

        public void Dispose()
        {
            File.Delete(this.file);
        }

        [Fact]
        public void SaveRefVersion2_WritesTheHeaderThenEachSignalAsACompressedRecord()
        {
            var speed = new CanFullSignal { Name = "Speed", Identifier = 338, Units = "km/h", StartBit = 7, Length = 16, Offset = 0, Scale = 0.01, Maximum = 655.35, Minimum = 0, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Motorola, DataLengthCode = 8 };

            Melmevo.FileRoutines.Win.CanDataBase.SaveRef(new Collection<CanFullSignal> { speed }, this.file, 1234, true, Melmevo.FileRoutines.Win.CanDataBase.RefFileVersion.V2);

            byte[] bytes = File.ReadAllBytes(this.file);
            const string Header = "Melmevo Can Data File V2a\r\nUnit serial number : 1234\r\n";
            Assert.Equal(Header, Encoding.ASCII.GetString(bytes, 0, Header.Length));
            int at = Header.Length;
            string Block()
            {
                int length = (bytes[at] << 8) | bytes[at + 1];
                string text = ZLib.DeCompress(bytes.Skip(at + 2).Take(length).ToArray());
                at += 2 + length;
                return text;
            }

            Assert.Equal("1234", Block());
            Assert.Equal(1, (bytes[at] << 8) | bytes[at + 1]);
            at += 2;
            // The Motorola start bit 7 (most significant bit of byte 0) is written as bit 63; the
            // data length code follows an empty field. (The format and byte order are written by
            // name, any of their names.)
            string[] fields = Block().Split(',');
            Assert.Equal("Speed,338,km/h,63,16,0,0.01,655.35,0", string.Join(",", fields.Take(9)));
            Assert.Equal(DataFormat.Unsigned, (DataFormat)Enum.Parse(typeof(DataFormat), fields[9]));
            Assert.Equal(ByteOrder.Motorola, (ByteOrder)Enum.Parse(typeof(ByteOrder), fields[10]));
            Assert.Equal(new[] { string.Empty, "8", string.Empty }, fields.Skip(11));
            Assert.Equal(bytes.Length, at);
        }
    }
}
