using Melmevo.DataSource.Can;
using Melmevo.WPF.Controls.CAN.Enums;
using Melmevo.WPF.Controls.CAN.Extensions;
using Melmevo.WPF.Controls.CAN.Services;
using Xunit;

namespace Melmevo.Tests.CanControls
{
    public class SignalNameTests
    {
        [Fact]
        public void SelectedSignalNameIsShortenedCleanedAndCut()
        {
            var service = new TextService(useShortWheelNames: true, removeNonAlphanumericCharacters: true, maximumLengthOfName: 6, maximumLengthOfUnits: 3);

            Assert.Equal(WheelLocation.FrontLeft, "fl_wheelspeed".WheelSpeed());
            Assert.Equal("WSPD_F", service.SanitizeName("FL_WheelSpeed"));
            Assert.Equal("Oil_te", service.SanitizeName("Oil temp (C)"));
            Assert.Equal("km_", service.SanitizeUnits("km h"));
        }

        [Fact]
        public void NameWithExtraTextIsNoWheel()
        {
            Assert.Equal(WheelLocation.Unknown, "FL_WheelSpeed_2".WheelSpeed());
        }

        [Fact]
        public void CanFdFrameSizesFollowClassicSizes()
        {
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, DataMessageConstrainer.GetSupportedDataLengthCodes(false, false));
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 }, DataMessageConstrainer.GetSupportedDataLengthCodes(true, true));
        }
    }
}
