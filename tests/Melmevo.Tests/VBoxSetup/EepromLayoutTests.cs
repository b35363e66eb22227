using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.Eeprom;
using Xunit;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The VBOX 3i EEPROM layout (010): the settings image read from the unit is cut into its
    /// settings at the unit's addresses.
    /// </summary>
    public class EepromLayoutTests
    {
        [Fact]
        public void Vbox3iLayout_IsTheUnitsEightKilobytes_WithEachSettingAtItsAddress()
        {
            var type = typeof(VBox3iv3.EepromDefinition);

            Assert.Equal(8192, Marshal.SizeOf(type));
            Assert.Equal(VBox3iv3.Addresses.DigitalOutput, (int)Marshal.OffsetOf(type, "DigitalOutput"));
            Assert.Equal(VBox3iv3.Addresses.ImuWheelSpeed1, (int)Marshal.OffsetOf(type, "ImuWheelSpeed1"));
            Assert.Equal(VBox3iv3.Addresses.CanBusSettings, (int)Marshal.OffsetOf(type, "CanBusSettings"));
            Assert.Equal(VBox3iv3.Addresses.DualAntennaConfiguration, (int)Marshal.OffsetOf(type, "DantConfig"));
            Assert.Equal(VBox3iv3.Addresses.RobotConfiguration, (int)Marshal.OffsetOf(type, "RobotConfig"));
            Assert.Equal(VBox3iv3.Addresses.GnssSettings, (int)Marshal.OffsetOf(type, "GnssSettings"));
            Assert.Equal(VBox3iv3.Addresses.ImuIntegrationSetting, (int)Marshal.OffsetOf(type, "ImuIntegrationSettings"));
            Assert.Equal(VBox3iv3.Addresses.Adas, (int)Marshal.OffsetOf(type, "AdasSettings"));
            Assert.Equal(VBox3iv3.Addresses.CanId301, (int)Marshal.OffsetOf(type, "CanId301"));
            Assert.Equal(0x1FF8, (int)Marshal.OffsetOf(type, "EepromLayout"));
        }

        [Fact]
        public void SettingsImage_ReadsLogRateSerialNumberAndCanIdentifier()
        {
            byte[] image = new byte[8192];
            image[832 + 3] = 10;                       // log rate, big-endian
            image[0x1000 + 2] = 0x01; image[0x1000 + 3] = 0x02;   // serial number 258
            image[7616] = 0xC0; image[7619] = 0x23;    // CanId301: extended, enabled, 0x23

            var eeprom = (VBox3iv3.EepromDefinition)image.Create(typeof(VBox3iv3.EepromDefinition));

            Assert.Equal(10, (int)eeprom.LoggerSettings.Rate);
            Assert.Equal(258, (int)eeprom.SerialNumber);
            Assert.True(eeprom.CanId301.Enabled);
            Assert.True(eeprom.CanId301.Extended);
            Assert.Equal(0x23u, eeprom.CanId301.Id);
        }
    }
}
