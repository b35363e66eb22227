extern alias GalviVanJapan;
extern alias Vb05SpeedSensor;
extern alias Vb3iSpeedSensor;
extern alias VBox3iModule;
extern alias VBox3iRobot;
extern alias VBox4Module;
extern alias VBoxIISxSl;
extern alias VBoxMicro;

using System;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// Each setup UI is the view ModuleSetup shows for its module: the view is found for a unit of
    /// every unit type the module is exported for. Where a UI's view model cannot be made under
    /// Mono (the GPS units' modules stop at a message box or at the WPF Application's dispatcher,
    /// 117's 16 KB image crashes Mono's compiler; README), this is the part of its job that runs;
    /// the modules' settings models are tested with the modules.
    /// </summary>
    public class ViewExportTests
    {
        [Theory]
        [InlineData(typeof(Melmevo.SetupUI.VBOX3i.View), typeof(VBox3iRobot::Melmevo.VBox.Setup.ViewModel))]
        [InlineData(typeof(Melmevo.SetupUI.VBOX3iSS.View), typeof(Vb3iSpeedSensor::Melmevo.VBox.Setup.SpeedSensorWithKalmanFilter))]
        [InlineData(typeof(Melmevo.SetupUI.VBOX3iv2.View), typeof(VBox3iModule::Melmevo.VBox.Setup.ViewModel))]
        [InlineData(typeof(Melmevo.SetupUI.VBOX4.View), typeof(VBox4Module::Melmevo.VBox.Setup.ViewModel))]
        [InlineData(typeof(Melmevo.SetupUI.VB05_100SPS.View), typeof(Vb05SpeedSensor::Melmevo.VBox.Setup.VBoxSpeedSensor5To100Hz))]
        [InlineData(typeof(Melmevo.SetupUI.VBox.View), typeof(VBoxIISxSl::Melmevo.VBox.Setup.VBoxIISxSl))]
        [InlineData(typeof(Melmevo.SetupUI.VBox.View), typeof(VBoxMicro::Melmevo.VBox.Setup.ViewModel))]
        [InlineData(typeof(Melmevo.SetupUI.GalviVan.View), typeof(GalviVanJapan::Melmevo.VBox.Setup.ViewModel))]
        public void TheViewIsFoundForEveryUnitTheModuleIsMadeFor(Type view, Type module)
        {
            short[] viewCodes = view.GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType;

            Assert.All(module.GetCustomAttribute<MelmevoModuleAttribute>().UnitType, code => Assert.True(ViewChoice.IsFound(viewCodes, code), $"0x{code:X4}"));
        }
    }
}
