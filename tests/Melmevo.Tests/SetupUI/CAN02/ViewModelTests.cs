extern alias CAN02Module;

using System;
using System.Linq;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using CAN02View = Melmevo.SetupUI.CAN02.View;
using ViewModel = CAN02Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.CAN02
{
    /// <summary>
    /// The CAN02 setup UI (157) shows the CAN02 module's view model (153) for unit type 9008: the
    /// view model over the unit's settings memory shows its timed-mode interval, and an output
    /// mode chosen through it is written back, the timed mode clearing the data format byte.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void ShowsTheIntervalAndWritesAChangedOutputMode()
        {
            Assert.Contains((short)9008, typeof(CAN02View).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType);

            // the CAN settings at 256: mode, baud rate, count, timer (260); the module data at 517
            var settings = new byte[4096];
            BitConverter.GetBytes((ushort)40).CopyTo(settings, 260);
            settings[517 + 2] = 5;
            var viewModel = new ViewModel(ConnectedUnit.Read(0x23, (char)0x30, settings));

            Assert.Equal(40, viewModel.TimedModeTimer);
            Assert.Equal(CANModes.PolledMelmevo, viewModel.OutputMode);

            viewModel.OutputMode = CANModes.Timed;

            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal((byte)CANModes.Timed, written[256]);
            Assert.Equal(0, written[517 + 2]);
            Assert.Equal(40, BitConverter.ToUInt16(written, 260));
        }
    }
}
