using System;
using System.Collections.Generic;
using System.IO;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using Xunit;
using DataFile = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile;

namespace Melmevo.Tests.SetupModules.VBoxII
{
    /// <summary>
    /// The VBOX II module saves its downloaded internal memory through the Windows file routines
    /// (which ask for the name) to 136's raw record save: the records are split by the logged
    /// channels' lengths, scaled as the DBN reader scales them, and written as a VBO file that the
    /// data file reader reads back.
    /// </summary>
    public class InternalRamSaveTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "vb2-ram-" + Guid.NewGuid().ToString("N"));

        public InternalRamSaveTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private static IEnumerable<byte> BigEndian(long value, int length)
        {
            for (int i = length - 1; i >= 0; i--)
            {
                yield return (byte)(value >> (8 * i));
            }
        }

        private static List<byte> Record(byte satellites, int hundredthsOfSecond, int latitude, int longitude, int speed, float can)
        {
            var record = new List<byte> { satellites };
            record.AddRange(BigEndian(hundredthsOfSecond, 3));
            record.AddRange(BigEndian(latitude, 4));
            record.AddRange(BigEndian(longitude, 4));
            record.AddRange(BigEndian(speed, 2));
            record.AddRange(BigEndian(BitConverter.ToInt32(BitConverter.GetBytes(can), 0), 4));
            return record;
        }

        private static ParsedData Load(string path)
        {
            ParsedData data = null;
            new LoadDataFile(path, (RequiredChannel)(-1), RequiredCalculatedChannel.None, false, ref data, true, false, false, null);
            return data;
        }

        [Fact]
        public void RawRecords_AreSavedAsAVboFileThatLoadsBack()
        {
            var channels = VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed;
            var data = Record(0x88, 3693050, 311909973, 5849637, 3600, 1.5f);
            data.AddRange(Record(0x09, 3693060, 311909980, 5849600, 7250, -2.25f));
            string path = Path.Combine(folder, "ram.vbo");

            DataFile.SaveToVbo(data, (uint)channels, 0, new List<Tuple<string, string>> { Tuple.Create("brake pressure", "bar") }, path);

            ParsedData loaded = Load(path);
            Assert.Equal(2, loaded.Details.LineCount);
            Assert.Equal(8, loaded.Data.Satellites[0]);
            Assert.Equal(1, loaded.Data.Dgps[0]);
            Assert.Equal(0, loaded.Data.Dgps[1]);
            Assert.Equal(36930.5, (double)loaded.Data.UtcTime[0], 6);
            Assert.Equal(3119.09973, (double)loaded.Data.LatitudeMinutes[0], 5);
            // the unit's longitude is positive west, as in the file; the data keeps it positive east
            Assert.Equal(-58.49637, (double)loaded.Data.LongitudeMinutes[0], 5);
            Assert.Equal(72.5, (double)loaded.Data.SpeedKilometresPerHour[1], 6);
            Assert.Equal("bar", loaded.Data.Can[0].Units);
            Assert.Equal(-2.25, (double)loaded.Data.Can[0].Data[1], 6);
        }

        [Fact]
        public void BytesAfterTheLastWholeRecord_AreLeftOut()
        {
            var channels = VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed;
            var data = Record(0x07, 100, 0, 0, 0, 0f);
            data.AddRange(new byte[] { 0x07, 0, 0 });
            string path = Path.Combine(folder, "short.vbo");

            DataFile.SaveToVbo(data, (uint)channels, 0, new List<Tuple<string, string>> { Tuple.Create("x", "-") }, path);

            Assert.Equal(1, Load(path).Details.LineCount);
        }
    }
}
