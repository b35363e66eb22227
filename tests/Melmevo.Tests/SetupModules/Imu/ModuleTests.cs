extern alias Imu;

using System;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = Imu::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.Imu
{
    /// <summary>
    /// The IMU module (154), loaded by ModuleSetup for a unit of type 0x17, sub type '0' (the
    /// IMU04 module takes sub type '4' of the same type).
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        private static readonly int Smoothing = ModuleSetupHarness.Offset(Eeprom, "InertialSmoothing");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x17, '0', Marshal.SizeOf(Eeprom), m => m[Smoothing] = 3))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(3, module.InertialSmoothing);

                module.InertialSmoothing = 8;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(8, setup.Unit.Memory[Smoothing]);
            }
        }
    }
}
