extern alias VBox3iRobot;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.VBox.Setup;
using Xunit;
using VBOX3iView = Melmevo.SetupUI.VBOX3i.View;
using ViewModel = VBox3iRobot::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.VBOX3i
{
    /// <summary>
    /// The VBOX 3i setup UI (006) is the view ModuleSetup shows for the VBOX 3i robot module (108):
    /// the module's export, as a container finds it, and the view's export cover the same unit
    /// types. The module's view model is not made: its GPS engine, made in the module's
    /// constructor, sets its dynamics level through a setter that holds a message box (the
    /// MessageBox enums stay out of the test run), and the view's pages bind no class of the UI.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewCoversEveryUnitTypeTheModuleExports()
        {
            using (var container = new CompositionContainer(new AssemblyCatalog(typeof(ViewModel).Assembly)))
            {
                container.ComposeExportedValue("ModuleSetup", new ModuleSetup(new ComPort(string.Empty)));

                var module = Assert.Single(container.GetExports<IMelmevoModule, IMelmevoModuleAttribute>());
                Assert.Equal(new short[] { 0x3C30, 0x3C31, 0x3C32 }, module.Metadata.UnitType.OrderBy(u => u));

                var view = typeof(VBOX3iView).GetCustomAttribute<MelmevoModuleUIAttribute>();
                Assert.All(module.Metadata.UnitType, unitType => Assert.Contains(unitType, view.UnitType));
            }
        }
    }
}
