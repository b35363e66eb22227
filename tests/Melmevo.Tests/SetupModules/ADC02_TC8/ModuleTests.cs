extern alias Adc02Tc8;

using System;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Melmevo.VBox.Setup;
using Xunit;
using ViewModel = Adc02Tc8::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.ADC02_TC8
{
    /// <summary>
    /// The ADC02 / TC8 module (152), loaded by ModuleSetup for an ADC02 (unit type 0x04, sub type '0').
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        // The format of the values the module sends on CAN: byte 2 of its module data.
        private static readonly int DataFormat = ModuleSetupHarness.Offset(Eeprom, "ModuleData") + 2;

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x04, '0', Marshal.SizeOf(Eeprom), m => m[DataFormat] = (byte)CanModuleDataType.UInt16))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(CanModuleDataType.UInt16, module.DataFormat);

                module.DataFormat = CanModuleDataType.Int16;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal((byte)CanModuleDataType.Int16, setup.Unit.Memory[DataFormat]);
            }
        }
    }
}
