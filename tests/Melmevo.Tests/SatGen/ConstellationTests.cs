using System.Linq;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Xunit;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// The constellations that a scenario's signals need (Constellation.Create, as SatGen.Core's simulation
    /// makes them before loading their almanacs).
    /// </summary>
    public class ConstellationTests
    {
        [Fact]
        public void GlonassSignalsMakeOneGlonassConstellationOnItsDatum()
        {
            var constellations = Constellation.Create(new[] { SignalType.G1_CA | SignalType.G2_CA });

            var glonass = Assert.Single(constellations);
            Assert.Equal(ConstellationType.Glonass, glonass.ConstellationType);
            Assert.Equal(Datum.PZ90, glonass.ConstellationDatum);
            Assert.Null(glonass.Almanac);
        }
    }
}
