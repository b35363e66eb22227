extern alias IMU04Module;

using System;
using System.Linq;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using IMU04View = Melmevo.SetupUI.IMU04.View;
using ViewModel = IMU04Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.IMU04
{
    /// <summary>
    /// The IMU04 setup UI (061) shows the IMU04 module's view model (155) for unit type 5940: the
    /// view model over the unit's settings memory shows its CAN baud rate and message interval, and
    /// an interval set through it is in the bytes written back to the unit.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void ShowsTheUnitsCanSettingsAndWritesAChangedInterval()
        {
            Assert.Contains((short)5940, typeof(IMU04View).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType);

            // the CAN settings at 834: mode, baud rate (835), count, timer (838)
            var settings = new byte[4096];
            BitConverter.GetBytes((ushort)250).CopyTo(settings, 835);
            BitConverter.GetBytes((ushort)20).CopyTo(settings, 838);
            var viewModel = new ViewModel(ConnectedUnit.Read(0x17, (char)0x34, settings));

            Assert.Equal(DefaultBaudRate.Baud250, viewModel.BaudRate);
            Assert.Equal(20, viewModel.TimerMilliSeconds);

            viewModel.TimerMilliSeconds = 100;

            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal(100, BitConverter.ToUInt16(written, 838));
            Assert.Equal(250, BitConverter.ToUInt16(written, 835));
        }
    }
}
