extern alias Dac02;

using System;
using System.Runtime.InteropServices;
using System.Text;
using Melmevo.Tests.VBoxSetup;
using Melmevo.VBox.Setup;
using Xunit;
using Dac02ViewModel = Dac02::Melmevo.VBox.Setup.Dac02ViewModel;

namespace Melmevo.Tests.SetupModules.Dac02
{
    /// <summary>
    /// The DAC02 module (088), loaded by ModuleSetup for a unit of type 0x26, sub type '0'.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = typeof(Dac02ViewModel).Assembly.GetType("Melmevo.VBox.Setup.Model+EepromDefinition", true);

        // The CAN controller's two bit timing registers.
        private static readonly int Btr0 = (int)Marshal.OffsetOf(Eeprom, "Btr0");

        // The ninth channel's (a CAN-only one) DBC element in the plain channel array.
        private static readonly int Channel9 = (int)Marshal.OffsetOf(Eeprom, "ChannelSetup") + 8 * Marshal.SizeOf(typeof(DacChannelSetupDefinition))
                                               + (int)Marshal.OffsetOf(typeof(DacChannelSetupDefinition), "DbcElement");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x26, '0', Marshal.SizeOf(Eeprom), m => { m[Btr0] = 131; m[Btr0 + 1] = 0x32; }))
            {
                var module = Assert.IsType<Dac02ViewModel>(setup.Connect());
                Assert.Equal(DefaultBaudRate.Baud_250Kbps, module.BaudRate);

                module.BaudRate = DefaultBaudRate.Baud_1000Kbps;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(new byte[] { 128, 0x32 }, new[] { setup.Unit.Memory[Btr0], setup.Unit.Memory[Btr0 + 1] });
            }
        }

        [Fact]
        public void AnEncryptedChannelEditedOnFirmwareBefore105_IsWrittenToTheUnit()
        {
            int name = Channel9 + (int)Marshal.OffsetOf(typeof(DacDbcElementDefinition), "Name");
            using (var setup = new ModuleSetupHarness(0x26, '0', Marshal.SizeOf(Eeprom), m =>
            {
                Encoding.ASCII.GetBytes("DAC02 1.0.4").CopyTo(m, 0);
                BitConverter.GetBytes(0x40000123u).CopyTo(m, Channel9); // bit 30: encrypted
                Encoding.ASCII.GetBytes("Speed").CopyTo(m, name);
            }))
            {
                var module = Assert.IsType<Dac02ViewModel>(setup.Connect());
                module.Channels[8].Identifier = 0x124;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal("Speed", Encoding.ASCII.GetString(setup.Unit.Memory, name, 5));
                Assert.Equal(0x124u, BitConverter.ToUInt32(setup.Unit.Memory, Channel9));
            }
        }
    }
}
