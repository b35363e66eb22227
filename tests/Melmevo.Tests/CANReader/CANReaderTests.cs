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
        [Fact]
        public void AdapterStreamIsDecodedIntoASample()
        {
            // A device whose serial port is never opened; the test raises its NewData as the port would.
            var device = (CANUSBDevice)FormatterServices.GetUninitializedObject(typeof(CANUSBDevice));
            var userSignal = new CanFullSignal { Name = "Brake_Force", Units = "N", Identifier = 0x400, StartBit = 0, Length = 16, ByteOrder = ByteOrder.Intel, DataFormat = DataFormat.Unsigned, Scale = 0.1 };
            var reader = new Melmevo.VBOX.CANReader.CANReader(device, new List<CanFullSignal> { userSignal });
            DataSample sample = null;
            using (var published = new ManualResetEventSlim())
            {
                reader.NewVBOXData += (s, e) => { sample = (DataSample)s; published.Set(); };
                var newData = (EventHandler)typeof(CANUSBDevice).GetField("NewData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(device);
                newData("\rt30180901e24012975e55\rt3028ffa6bddb1c204650\rt4002e803\rt30180901e24112975e55\rt".ToCharArray(), EventArgs.Empty);
                Assert.True(published.Wait(10000));
            }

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
    }
}
