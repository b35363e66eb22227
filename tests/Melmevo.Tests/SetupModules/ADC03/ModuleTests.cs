extern alias ADC03Module;

using System;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = ADC03Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.ADC03
{
    /// <summary>
    /// The ADC03 module (116), loaded by ModuleSetup for a unit of type 0x0F, sub type '0'.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        // The interval (ms) at which the module sends its CAN messages.
        private static readonly int Timer = ModuleSetupHarness.Offset(Eeprom, "VBoxCanSettings.Timer");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x0F, '0', Marshal.SizeOf(Eeprom), m => BitConverter.GetBytes((ushort)100).CopyTo(m, Timer)))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(100, module.TimerMilliSeconds);

                module.TimerMilliSeconds = 250;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(250, BitConverter.ToUInt16(setup.Unit.Memory, Timer));
            }
        }
    }
}
