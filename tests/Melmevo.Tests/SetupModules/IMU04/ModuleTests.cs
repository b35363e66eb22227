extern alias Imu04;

using System;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Melmevo.VBox.Setup;
using Xunit;
using ViewModel = Imu04::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.IMU04
{
    /// <summary>
    /// The IMU04 module (155), loaded by ModuleSetup for a unit of type 0x17, sub type '4'.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        private static readonly int Timer = ModuleSetupHarness.Offset(Eeprom, "VBoxCanSettings.Timer");

        private static readonly int TxCount = ModuleSetupHarness.Offset(Eeprom, "VBoxCanSettings.TxCount");

        private static ModuleSetupHarness Unit() => new ModuleSetupHarness(0x17, '4', Marshal.SizeOf(Eeprom), m =>
        {
            m[ModuleSetupHarness.Offset(Eeprom, "VBoxCanSettings.Mode")] = (byte)CANModes.MultiMessage;
            BitConverter.GetBytes((ushort)20).CopyTo(m, Timer);
        });

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = Unit())
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(20, module.TimerMilliSeconds);

                module.TimerMilliSeconds = 100;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(100, BitConverter.ToUInt16(setup.Unit.Memory, Timer));
            }
        }

        [Fact]
        public void MessagesPerRequestAboveFour_AreWrittenAsFour()
        {
            using (var setup = Unit())
            {
                var module = (ViewModel)setup.Connect();

                module.TxCount = 9;

                Assert.Equal(4, module.GetEepromDataAsByteList()[TxCount]);
            }
        }

        [Fact]
        public void AnEmptyMessagesPerRequest_KeepsTheStoredCount()
        {
            using (var setup = Unit())
            {
                var module = (ViewModel)setup.Connect();
                module.TxCount = 3;

                module.TxCount = null;

                Assert.Equal(3, module.GetEepromDataAsByteList()[TxCount]);
            }
        }
    }
}
