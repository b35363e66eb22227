using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.DataSource;
using Melmevo.NetworkComms;
using Xunit;

namespace Melmevo.Tests.NetworkComms
{
    public class VB3iBinaryDataHelperTests
    {
        private static byte[] Message()
        {
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("$VBOX3i,"));
            ulong channels = (ulong)(VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Heading | VBoxChannel.Height);
            bytes.AddRange(new byte[] { 0, 0, 0, (byte)channels, 0, 0, 0, 0, (byte)',' });
            bytes.Add(0x87);                                  // DGPS, 7 satellites
            bytes.AddRange(new byte[] { 0x45, 0x1F, 0x50 });  // 4530000 hundredths of a second
            bytes.AddRange(new byte[] { 0x12, 0x99, 0x81, 0x50 }); // 312050000 = 3120.5 minutes
            bytes.AddRange(new byte[] { 0x00, 0x5B, 0xEF, 0x28 }); // 6025000 = 60.25 minutes west
            bytes.AddRange(new byte[] { 0x15, 0x18 });        // 5400 = 54 knots
            bytes.AddRange(new byte[] { 0x23, 0x28 });        // 9000 = 90 degrees
            bytes.AddRange(new byte[] { 0xFF, 0xFB, 0x2E });  // 24-bit two's complement -1234 = -12.34 m
            bytes.AddRange(new byte[] { 0x00, 0x00 });        // checksum
            return bytes.ToArray();
        }

        [Fact]
        public void VBox3iMessageIsDecodedToASample()
        {
            byte[] stream = Message().Concat(Encoding.ASCII.GetBytes("$VB")).ToArray();
            var data = (StandardChannelData)new VB3iBinaryDataHelper().ExtractData(stream, out byte[] rest);

            VBoxData sample = data.Data;
            Assert.True(sample.Dgps);
            Assert.Equal(7, sample.Satellites);
            Assert.Equal(45300.0, sample.UtcTime, 6);
            Assert.Equal(3120.5, sample.LatitudeYMinutes, 6);
            Assert.Equal(-60.25, sample.LongitudeXMinutes, 6);
            Assert.Equal(100.0, sample.SpeedKilometresPerHour, 1);
            Assert.Equal(90.0, sample.Heading, 6);
            Assert.Equal(-12.34, sample.HeightMetres, 6);
            Assert.Equal("$VB", Encoding.ASCII.GetString(rest));
        }

        [Fact]
        public void IncompleteMessageIsHandedBack()
        {
            byte[] partial = Message().Take(20).ToArray();
            Assert.Null(new VB3iBinaryDataHelper().ExtractData(partial, out byte[] rest));
            Assert.Equal(partial, rest);
        }
    }
}
