using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileRoutines
{
    public class SampleTests
    {
        private static Sample WithCanChannel(double value)
        {
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("Brake", value));
            return new Sample(new StandardChannels(), new CalculatedChannels(), can);
        }

        [Fact]
        public void ADeltaIsAddedForACanChannel()
        {
            var samples = Sample.AddDeltaChannel(new[] { WithCanChannel(2), WithCanChannel(5) }, new MelmevoChannel("Brake")).ToList();

            Assert.Equal(3.0, samples[1].CanChannels.Channels.Single(c => c.Name == "Brake_delta").Value);
        }
    }
}
