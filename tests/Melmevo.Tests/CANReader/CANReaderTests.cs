using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Melmevo.DataSource;
using Melmevo.VBOX.CANReader;
using Xunit;

namespace Melmevo.Tests.CANReader
{
    public class CANReaderTests
    {
        private const string FirstFrame = "\rt30180901e24012975e55";
        private const string NextSample = "\rt30180901e24112975e55\rt";

        /// <summary>Feeds the stream to a reader as the adapter's port would and returns the first sample it publishes.</summary>
        private static DataSample Decode(string stream, List<CanFullSignal> signals, out Melmevo.VBOX.CANReader.CANReader reader)
        {
            // A device whose serial port is never opened; the test raises its NewData in the port's place.
            var device = (CANUSBDevice)FormatterServices.GetUninitializedObject(typeof(CANUSBDevice));
            reader = new Melmevo.VBOX.CANReader.CANReader(device, signals);
            DataSample sample = null;
            using (var published = new ManualResetEventSlim())
            {
                reader.NewVBOXData += (s, e) => { if (sample == null) { sample = (DataSample)s; published.Set(); } };
                var newData = (EventHandler)typeof(CANUSBDevice).GetField("NewData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(device);
                newData(stream.ToCharArray(), EventArgs.Empty);
                Assert.True(published.Wait(10000));
            }
            return sample;
        }

        [Fact]
        public void AdapterStreamIsDecodedIntoASample()
        {
            var userSignal = new CanFullSignal { Name = "Brake_Force", Units = "N", Identifier = 0x400, StartBit = 0, Length = 16, ByteOrder = ByteOrder.Intel, DataFormat = DataFormat.Unsigned, Scale = 0.1 };

            var sample = Decode(FirstFrame + "\rt3028ffa6bddb1c204650\rt4002e803" + NextSample, new List<CanFullSignal> { userSignal }, out var reader);

            Assert.Equal(9, sample.Satellites);
            Assert.Equal(1234.56, sample.UtcTime, 6);
            Assert.Equal(3119.09973, sample.LatitudeYMinutes, 6);
            Assert.Equal(58.49637, sample.LongitudeXMinutes, 6);
            Assert.Equal(72.0, sample.SpeedKilometresPerHour, 6);
            Assert.Equal(180.0, sample.Heading, 6);
            var brake = Assert.Single(sample.CANData.Channels);
            Assert.Equal("Brake_Force", brake.Name);
            Assert.Equal(100.0, brake.Value, 6);
            Assert.Equal(new[] { "301", "302", "400" }, reader.UniqueCANIdsReceived.OrderBy(i => i));
        }

        [Fact]
        public void HeightWithItsTopBitSetIsNegativeAndABrokenFrameIsDropped()
        {
            var sample = Decode(FirstFrame + "\rt3038ffff9cfe0c000000\rt3058abc" + NextSample, new List<CanFullSignal>(), out var reader);

            Assert.Equal(-1.0, sample.HeightMetres, 6);
            Assert.DoesNotContain("305", reader.UniqueCANIdsReceived);
        }

        [Fact]
        public void NegativeYawRateAndRollAngleKeepTheirSign()
        {
            // 307: yaw rate 0xff9c (-1.00 °/s) and roll angle 0xff38 (-2.00 °), both signed hundredths.
            var sample = Decode(FirstFrame + "\rt30780000ff9cff380000" + NextSample, new List<CanFullSignal>(), out _);

            Assert.Equal(-1.0, sample.CANData.Channels.Single(c => c.Name == "Yaw_Rate").Value, 6);
            Assert.Equal(-2.0, sample.CANData.Channels.Single(c => c.Name == "Roll_Angle").Value, 6);
        }
    }
}
