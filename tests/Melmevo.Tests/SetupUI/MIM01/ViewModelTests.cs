extern alias MIM01Module;

using System;
using System.Linq;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using MIM01View = Melmevo.SetupUI.MIM01.View;
using ViewModel = MIM01Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.MIM01
{
    /// <summary>
    /// The MIM01 setup UI (074) shows the MIM01 module's view model (156) for unit type 0x28AA:
    /// the view model over the unit's settings memory shows its CAN baud rate and message
    /// interval, and a baud rate chosen through it is in the bytes written back to the unit.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void ShowsTheUnitsCanSettingsAndWritesAChangedBaudRate()
        {
            Assert.Contains((short)0x28AA, typeof(MIM01View).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType);

            // the CAN settings at 80: conversion identifier, mode, count, log rate, extended, baud
            // rate (88), timer (90)
            var settings = new byte[4094];
            BitConverter.GetBytes((ushort)125).CopyTo(settings, 88);
            BitConverter.GetBytes((ushort)50).CopyTo(settings, 90);
            var viewModel = new ViewModel(ConnectedUnit.Read(0x28, (char)0xAA, settings));

            Assert.Equal(DefaultBaudRate.Baud125, viewModel.BaudRate);
            Assert.Equal(50, viewModel.TimerMilliSeconds);

            viewModel.BaudRate = DefaultBaudRate.Baud500;

            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal(500, BitConverter.ToUInt16(written, 88));
            Assert.Equal(50, BitConverter.ToUInt16(written, 90));
        }
    }
}
