extern alias Vb3iSpeedSensor;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.VBox.Setup;
using Xunit;
using Module = Vb3iSpeedSensor::Melmevo.VBox.Setup.SpeedSensorWithKalmanFilter;
using VBOX3iSSView = Melmevo.SetupUI.VBOX3iSS.View;

namespace Melmevo.Tests.SetupUI.VBOX3iSS
{
    /// <summary>
    /// The VB3i speed sensor setup UI (080) is the view ModuleSetup shows for the VB3i speed sensor
    /// module (105): the module's export, as a container finds it, and the view's export cover the
    /// same unit types. The module's view model is not made: its GPS engine, made in the module's
    /// constructor, sets its dynamics level through a setter that holds a message box (the
    /// MessageBox enums stay out of the test run), and the view binds no class of the UI.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewCoversEveryUnitTypeTheModuleExports()
        {
            using (var container = new CompositionContainer(new AssemblyCatalog(typeof(Module).Assembly)))
            {
                container.ComposeExportedValue("ModuleSetup", new ModuleSetup(new ComPort(string.Empty)));

                var module = Assert.Single(container.GetExports<IMelmevoModule, IMelmevoModuleAttribute>());
                Assert.Equal(new short[] { 0x3C53, 0x3C73 }, module.Metadata.UnitType.OrderBy(u => u));

                var view = typeof(VBOX3iSSView).GetCustomAttribute<MelmevoModuleUIAttribute>();
                Assert.All(module.Metadata.UnitType, unitType => Assert.Contains(unitType, view.UnitType));
            }
        }
    }
}
