extern alias GpsEngine;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = GpsEngine::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.GPS
{
    /// <summary>
    /// The GPS module (118) for a unit of type 0x0E. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        // The frequency output's full-scale speed, in hundredths of a knot.
        private static readonly int MaximumSpeed = ModuleSetupHarness.Offset(Eeprom, "OutputConfigureFrequencySettings.NewFrequencyMaxSpeed");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x0E, (char)0xAA, Marshal.SizeOf(Eeprom), m =>
            {
                BitConverter.GetBytes((ushort)8100).CopyTo(m, MaximumSpeed);
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal((ushort)8100, ModuleSetupHarness.Get(eeprom, "OutputConfigureFrequencySettings.NewFrequencyMaxSpeed"));

                ModuleSetupHarness.Set(eeprom, "OutputConfigureFrequencySettings.NewFrequencyMaxSpeed", (ushort)5400);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(5400, BitConverter.ToUInt16(setup.Unit.Memory, MaximumSpeed));
            }
        }
    }
}
