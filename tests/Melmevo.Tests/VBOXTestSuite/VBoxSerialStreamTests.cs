using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Xunit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The unit's serial stream read into the messages of the online connection
    /// (<see cref="VBoxSerialStream"/>).
    /// </summary>
    public class VBoxSerialStreamTests
    {
        /// <summary>
        /// A message with the satellites (bit 0), UTC time (1), speed (4), heading (5) and
        /// longitudinal acceleration (8): mask 0x133, 17 + 10 + 2 = 29 bytes.
        /// </summary>
        private static Queue<byte> Message()
        {
            var message = new Queue<byte>(Encoding.ASCII.GetBytes("$VBOX3i,"));
            foreach (byte b in new byte[]
            {
                0x00, 0x00, 0x01, 0x33,       // mask
                0, 0, 0, 0, 0,                // not read
                0x89,                         // DGPS, 9 satellites
                0x01, 0xE2, 0x40,             // 123456: 1234.56 s
                0x13, 0x88,                   // 5000: 50 knots
                0x46, 0x50,                   // 18000: 180.00 degrees
                0xFF, 0x9C,                   // -100: -1.00 g
            })
            {
                message.Enqueue(b);
            }

            Checksum.Append(message);
            return message;
        }

        [Fact]
        public void AMessageSplitOverTwoReadsGivesTheChannelsValues()
        {
            var stream = new VBoxSerialStream();
            VBoxSerialMessageEventArgs raised = null;
            stream.MessagesReceived += (s, e) => raised = e;
            byte[] bytes = new byte[] { 0x24, 0x56, 0x42 }.Concat(Message()).ToArray();

            Assert.Empty(stream.Add(bytes.Take(20)));
            var message = Assert.Single(stream.Add(bytes.Skip(20)));

            Assert.Same(message, Assert.Single(raised.Data));
            Assert.Equal(29, VBoxSerialStream.MessageLength(0x133));
            Assert.True(message.VBox.Dgps);
            Assert.False(message.VBox.BrakeTrigger);
            Assert.Equal(9, message.VBox.Satellites);
            Assert.Equal(1234.56, message.VBox.UtcTime, 6);
            Assert.Equal(50 / 0.539956803, message.VBox.SpeedKilometresPerHour, 6);
            Assert.Equal(180.0, message.VBox.Heading, 6);
            Assert.Equal(-1.0, message.VBox.LongitudinalAccelerationG, 6);
        }

        [Fact]
        public void AMessageWithAWrongChecksumIsDroppedAndTheNextIsRead()
        {
            var stream = new VBoxSerialStream();
            byte[] bad = Message().ToArray();
            bad[20] ^= 0x01;

            var messages = stream.Add(bad.Concat(Message()));

            Assert.Single(messages);
            Assert.Equal(1, stream.ChecksumErrors);
        }
    }
}
