extern alias Dac02;

using System;
using System.Runtime.InteropServices;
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
    }
}
