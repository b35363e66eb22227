extern alias Dac02Module;

using System.Linq;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using DacView = Melmevo.SetupUI.DAC.View;
using ViewModel = Dac02Module::Melmevo.VBox.Setup.Dac02ViewModel;

namespace Melmevo.Tests.SetupUI.DAC
{
    /// <summary>
    /// The DAC setup UI (062) shows the DAC02 module's view model (088) for unit type 0x2630: the
    /// view model shows the CAN baud rate that the unit's bit timing registers (510, 511) hold, and
    /// a baud rate chosen through it is written to the registers sent back to the unit.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void ShowsTheBaudRateOfTheBitTimingAndWritesAChangedOne()
        {
            Assert.Contains((short)0x2630, typeof(DacView).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType);

            var settings = new byte[2653];
            settings[510] = 131;  // BTR0: 250 kbit/s
            settings[511] = 0x32; // BTR1
            var viewModel = new ViewModel(ConnectedUnit.Read(0x26, (char)0x30, settings));

            Assert.Equal(DefaultBaudRate.Baud_250Kbps, viewModel.BaudRate);

            viewModel.BaudRate = DefaultBaudRate.Baud_1000Kbps;

            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal(128, written[510]);
            Assert.Equal(0x32, written[511]);
        }
    }
}
