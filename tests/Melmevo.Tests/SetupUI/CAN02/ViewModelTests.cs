extern alias Can02;

using System;
using System.Linq;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using CAN02View = Melmevo.SetupUI.CAN02.View;
using ViewModel = Can02::Melmevo.VBox.Setup.ViewModel;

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

        [Fact]
        public void ChoosingTheCustomRateBeforeAnyCustomTiming_GivesTheDefaultCustomTiming()
        {
            // the module data at 517: the 500 kbit/s timing bytes 129 and 50
            var settings = new byte[4096];
            settings[517] = 129;
            settings[517 + 1] = 50;
            var viewModel = new ViewModel(ConnectedUnit.Read(0x23, (char)0x30, settings));
            Assert.Equal(DefaultBaudRate.Baud500, viewModel.BaudRate);

            viewModel.BaudRate = DefaultBaudRate.Custom;

            Assert.Equal(DefaultBaudRate.Custom, viewModel.BaudRate);
            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal(0, written[517]);
            Assert.Equal(118, written[517 + 1]);
        }

        [Fact]
        public void AnExtendedVehicleSignalKeepsItsExtendedFlagWhenWrittenBack()
        {
            // the first vehicle slot's identifier at 272 (bit 31: extended), the first channel's
            // status at 640 + 22 (bit 128: in use)
            var settings = new byte[4096];
            BitConverter.GetBytes(0x80000123u).CopyTo(settings, 272);
            settings[640 + 22] = 128;
            var viewModel = new ViewModel(ConnectedUnit.Read(0x23, (char)0x30, settings));
            Assert.True(Assert.Single(viewModel.VehicleCAN).IsExtended);

            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal(0x80000123u, BitConverter.ToUInt32(written, 272));
        }
    }
}
