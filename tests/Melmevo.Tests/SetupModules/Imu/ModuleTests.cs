extern alias Imu;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = Imu::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.Imu
{
    /// <summary>
    /// The IMU module (154), loaded by ModuleSetup from the set-up program's (124) folder for a unit
    /// of type 0x17, sub type '0' (the IMU04 module takes sub type '4' of the same type).
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        private static readonly int Smoothing = ModuleSetupHarness.Offset(Eeprom, "InertialSmoothing");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x17, '0', Marshal.SizeOf(Eeprom), m => m[Smoothing] = 3, SetupUI.SetupCatalogueTests.ProgramFolder()))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(3, module.InertialSmoothing);

                // the write command writes only a changed module (its IsChanged), which compares
                // the image with the one read at the module's size; the harness writes as it would
                module.InertialSmoothing = 8;
                Assert.True(module.IsChanged);
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(8, setup.Unit.Memory[Smoothing]);
            }
        }

        [Fact]
        public void AnOriginalImageOfAnotherLengthReadsUnchanged_AndALaterChangeIsStillSeen()
        {
            using (var setup = new ModuleSetupHarness(0x17, '0', Marshal.SizeOf(Eeprom), m => m[Smoothing] = 3, SetupUI.SetupCatalogueTests.ProgramFolder()))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                byte[] original = module.GetOriginalEeprom();

                module.SetOriginalEeprom(original.Take(original.Length - 1).ToArray());
                Assert.False(module.IsChanged);

                module.SetOriginalEeprom(original);
                module.InertialSmoothing = 8;
                Assert.True(module.IsChanged);
            }
        }
    }
}
