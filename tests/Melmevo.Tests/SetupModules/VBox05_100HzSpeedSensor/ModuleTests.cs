extern alias Vb05SpeedSensor;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = Vb05SpeedSensor::Melmevo.VBox.Setup.VBoxSpeedSensor5To100Hz;

namespace Melmevo.Tests.SetupModules.VBox05_100HzSpeedSensor
{
    /// <summary>
    /// The 5-100 Hz speed sensor module (041) for a unit of type 0x49. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        // Whether the distance is corrected to the nominated speed: 255 or 0.
        private static readonly int AutoCorrect = ModuleSetupHarness.Offset(Eeprom, "CorrectedDistanceAuto");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x49, (char)0xAA, Marshal.SizeOf(Eeprom), m =>
            {
                m[AutoCorrect] = 255;
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal(255, ModuleSetupHarness.Get(eeprom, "CorrectedDistanceAuto"));

                ModuleSetupHarness.Set(eeprom, "CorrectedDistanceAuto", 0);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(0, BitConverter.ToInt32(setup.Unit.Memory, AutoCorrect));
            }
        }
    }
}
