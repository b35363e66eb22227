using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Xunit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The unit's logged channels as the program (015) takes them online: group 1's and group 40's
    /// indices map to standard channels, and the channels whose standard channel shares a bit with
    /// the logged channels manager's essential set are switched on for the serial stream.
    /// </summary>
    public class OnlineLoggedChannelTests
    {
        /// <summary>The essential set as LoggedChannelsManager.SetEssentialChannelsOnSerialIfNotAlready builds it.</summary>
        private const VBoxChannel EssentialChannels =
            VBoxChannel.CanRxData | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed |
            VBoxChannel.Heading | VBoxChannel.NmeaAccuracy | VBoxChannel.Satellites | VBoxChannel.SampleCount;

        private static VBoxChannel Mapped(byte group, int index) =>
            new global::VBOXTestSuite.Online.OnlineLoggedChannel(group, 1, index, "channel", "units", true, false, false, 0).StandardChannel;

        [Fact]
        public void EachMappedChannelHasItsOwnStandardChannel()
        {
            var indices = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 16, 17, 23, 24, 28 };
            var mapped = indices.Select(i => Mapped(1, i)).Concat(new[] { Mapped(40, 0) }).ToList();

            Assert.DoesNotContain(VBoxChannel.None, mapped);
            Assert.Equal(mapped.Count, mapped.Distinct().Count());
            Assert.Equal(VBoxChannel.None, Mapped(1, 8));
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
