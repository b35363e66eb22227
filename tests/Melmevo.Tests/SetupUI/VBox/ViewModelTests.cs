extern alias VBoxMicro;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Tests.SetupModules;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = VBoxMicro::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.VBox
{
    /// <summary>
    /// The VBOX setup UI (072) over the VBOX Micro module (122), whose view model is made under
    /// Mono (its log options, which need the WPF Application, are made only when first read):
    /// ModuleSetup makes the view model for the unit stand-in from the settings read from it,
    /// the view model shows the unit's time zone in hours, and a time zone set through it is
    /// written back to the unit in seconds.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ViewModelTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        private static readonly int TimeZone = ModuleSetupHarness.Offset(Eeprom, "LocalTimeZoneOffset");

        [Fact]
        public void ShowsTheUnitsTimeZoneAndWritesAChangedOne()
        {
            using (var setup = new ModuleSetupHarness(0x3D, (char)0xFF, Marshal.SizeOf(Eeprom), m =>
            {
                BitConverter.GetBytes(2 * 3600).CopyTo(m, TimeZone);
            }))
            {
                var viewModel = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(2, viewModel.UnitTimeOffsetInHours);

                viewModel.UnitTimeOffsetInHours = -5;
                Assert.True(viewModel.IsChanged);
                setup.WriteSettings(viewModel.GetEepromDataAsByteList());

                Assert.Equal(-5 * 3600, BitConverter.ToInt32(setup.Unit.Memory, TimeZone));
            }
        }

        [Fact]
        public void AHalfHourTimeZoneIsWrittenAndShownWithItsHalfHour()
        {
            using (var setup = new ModuleSetupHarness(0x3D, (char)0xFF, Marshal.SizeOf(Eeprom)))
            {
                var viewModel = Assert.IsType<ViewModel>(setup.Connect());

                viewModel.UnitTimeOffsetInHours = 5.5;
                setup.WriteSettings(viewModel.GetEepromDataAsByteList());

                Assert.Equal(19800, BitConverter.ToInt32(setup.Unit.Memory, TimeZone));
                Assert.Equal(5.5, viewModel.UnitTimeOffsetInHours);
            }
        }
    }
}
