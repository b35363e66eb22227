using Melmevo.CanPackage;
using Melmevo.Core;
using Xunit;

namespace Melmevo.Tests.CanPackage
{
    public class DataRateTests
    {
        [Fact]
        public void DataRateIsShownByItsResourceText()
        {
            Assert.Equal("500 kBit/s", DataRate.Data500k.LocalisedString());
        }
    }
}
