using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Xunit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The unit's logged channels as the program (015) takes them online: group 1's GNSS indices
    /// map to standard channels (the others are channels by name), and the channels whose standard
    /// channel shares a bit with the logged channels manager's essential set are switched on for the serial stream.
    /// </summary>
    public class OnlineLoggedChannelTests
    {
        /// <summary>The essential set as LoggedChannelsManager.SetEssentialChannelsOnSerialIfNotAlready builds it.</summary>
        private const VBoxChannel EssentialChannels =
            VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Heading;

        private static VBoxChannel Mapped(byte group, int index) =>
            new global::VBOXTestSuite.Online.OnlineLoggedChannel(group, 1, index, "channel", "units", true, false, false, 0).StandardChannel;

        [Fact]
        public void GroupOnesGnssChannelsMapToTheirStandardChannelsAndTheOthersToNone()
        {
            var indices = new[] { 0, 1, 2, 3, 4 };
            var mapped = indices.Select(i => Mapped(1, i)).ToList();

            Assert.Equal(new List<VBoxChannel> { VBoxChannel.Speed, VBoxChannel.Latitude, VBoxChannel.Longitude, VBoxChannel.Height, VBoxChannel.Heading }, mapped);
            Assert.All(new[] { 5, 6, 7, 8, 16, 17, 23, 24, 28 }, i => Assert.Equal(VBoxChannel.None, Mapped(1, i)));
            Assert.Equal(VBoxChannel.None, Mapped(40, 0));
            Assert.Equal(VBoxChannel.None, Mapped(2, 0));
        }

        [Fact]
        public void OnlySpeedPositionAndHeadingOfTheMappedChannelsAreEssential()
        {
            var indices = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 16, 17, 23, 24, 28 };
            var essential = indices.Where(i => (Mapped(1, i) & EssentialChannels) != VBoxChannel.None).ToList();

            Assert.Equal(new List<int> { 0, 1, 2, 4 }, essential);
            Assert.Equal(VBoxChannel.None, Mapped(40, 0) & EssentialChannels);
        }
    }
}
