extern alias ADC03Module;

using System;
using System.Linq;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using ADC03View = Melmevo.SetupUI.ADC03.View;
using ViewModel = ADC03Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.ADC03
{
    /// <summary>
    /// The ADC03 setup UI (075) shows the ADC03 module's view model (116) for unit type 3888: the
    /// view model over the unit's settings memory shows the CAN baud rate and data format, and a
    /// baud rate chosen through it is in the bytes written back to the unit.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void ShowsTheUnitsCanSettingsAndWritesAChangedBaudRate()
        {
            Assert.Contains((short)3888, typeof(ADC03View).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType);

            var settings = new byte[4096];
            settings[74] = (byte)CanModuleDataType.Int32;           // ModuleData[2]
            BitConverter.GetBytes((ushort)250).CopyTo(settings, 241); // VBoxCanSettings.Baud
            var viewModel = new ViewModel(ConnectedUnit.Read(0x0F, (char)0x30, settings));

            Assert.Equal(DefaultBaudRate.Baud250, viewModel.BaudRate);
            Assert.Equal(CanModuleDataType.Int32, viewModel.DataFormat);

            viewModel.BaudRate = DefaultBaudRate.Baud1000;

            byte[] written = viewModel.GetEepromDataAsByteList().ToArray();
            Assert.Equal(1000, BitConverter.ToUInt16(written, 241));
            Assert.Equal((byte)CanModuleDataType.Int32, written[74]);
        }
    }
}
