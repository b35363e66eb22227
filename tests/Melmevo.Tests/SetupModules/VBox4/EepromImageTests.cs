using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.Eeprom;
using Xunit;

namespace Melmevo.Tests.SetupModules.VBox4
{
    /// <summary>
    /// The VBOX 4 settings image the module (091) decodes whole (its Model): 8192 bytes as the VBOX
    /// 3i v3's, the Ethernet mode read from offset 656 (where the module compares it with the
    /// unit's image) and the Ethernet words written back most significant byte first.
    /// </summary>
    public class EepromImageTests
    {
        [Fact]
        public void EthernetSettings_AreReadFromAndWrittenBackToTheirPlaces()
        {
            var image = new byte[8192];
            BitConverter.GetBytes((uint)Melmevo.VBox.Setup.Eeprom.VBox4.EthernetMode.Unicast).CopyTo(image, 656);
            Assert.Equal(image.Length, Marshal.SizeOf(typeof(Melmevo.VBox.Setup.Eeprom.VBox4.EepromDefinition)));

            var eeprom = (Melmevo.VBox.Setup.Eeprom.VBox4.EepromDefinition)StructureFunctions.Create(image, typeof(Melmevo.VBox.Setup.Eeprom.VBox4.EepromDefinition));
            Assert.Equal(Melmevo.VBox.Setup.Eeprom.VBox4.EthernetMode.Unicast, eeprom.EthernetSettings.Mode);

            eeprom.EthernetSettings.DestinationPort = 0x00000401u;
            byte[] written = StructureFunctions.StructureToByteArray(eeprom);

            Assert.Equal(image.Length, written.Length);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x04, 0x01 }, written.Skip(652).Take(4).ToArray());
            Assert.Equal(image[656], written[656]);
        }
    }
}
