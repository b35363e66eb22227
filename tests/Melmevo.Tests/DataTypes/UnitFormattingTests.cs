using System.Globalization;
using System.Threading;
using Melmevo.DataTypes;
using Xunit;

namespace Melmevo.Tests.DataTypes
{
    public class UnitFormattingTests
    {
        public UnitFormattingTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void SpeedIsConvertedToMetresPerSecondForCsv()
        {
            speed value = 36.0;
            Assert.Equal("010.000", value.ToString(SpeedFormat.MetresPerSecond, FormatOptions.CSV));
        }

        [Fact]
        public void DistanceIsExportedInFeet()
        {
            distance value = 100.0;
            Assert.Equal("00328.08", value.ToString(DistanceFormat.Feet, FormatOptions.Export));
        }

        [Fact]
        public void AccelerationInGIsShownInMetresPerSecondSquared()
        {
            Acceleration value = 1.0;
            Assert.Equal("+9.81", value.ToString(AccelerationFormat.metresPerSecondSquared, true));
        }

        [Fact]
        public void NegativeDistanceIsClampedUnlessAllowed()
        {
            distance value = -12.5;
            Assert.Equal("0.00", value.ToString(DistanceFormat.Metres, AllowNegativeValue.no, FormatOptions.Display));
            Assert.Equal("-12.50", value.ToString(DistanceFormat.Metres, AllowNegativeValue.yes, FormatOptions.Display));
        }

        [Fact]
        public void CanSignalCodeNotifiesItsOwnPropertyName()
        {
            var signal = new Melmevo.DataTypes.CAN.FullCAN();
            string changed = null;
            signal.PropertyChanged += (s, e) => changed = e.PropertyName;

            signal.OBDOrColour = "0C";

            Assert.Equal(nameof(Melmevo.DataTypes.CAN.FullCAN.OBDOrColour), changed);
        }
    }
}
