extern alias VBox4Module;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.VBox.Setup;
using Xunit;
using VBOX4View = Melmevo.SetupUI.VBOX4.View;
using ViewModel = VBox4Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.VBOX4
{
    /// <summary>
    /// The VBOX 4 setup UI (098) is the view ModuleSetup shows for the VBOX 4 module (091): the
    /// module's export, as a container finds it, and the view's export cover the same unit types.
    /// The view's assembly is not put in the container (its views do not load under Mono), and of the
    /// module's assembly only the module: some of its other types hold the settings-file selection
    /// window, which derives from Window and does not load under Mono.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewCoversEveryUnitTypeTheModuleExports()
        {
            using (var container = new CompositionContainer(new TypeCatalog(typeof(ViewModel))))
            {
                // the module is offered only with the ModuleSetup its constructor imports (no value is made)
                container.ComposeExportedValue("ModuleSetup", new ModuleSetup(new ComPort(string.Empty)));

                var module = Assert.Single(container.GetExports<IMelmevoModule, IMelmevoModuleAttribute>());
                Assert.Equal(new short[] { 27489, 27490, 27491, 27492, 27493 }, module.Metadata.UnitType.OrderBy(u => u));

                var view = typeof(VBOX4View).GetCustomAttribute<MelmevoModuleUIAttribute>();
                Assert.All(module.Metadata.UnitType, unitType => Assert.Contains(unitType, view.UnitType));
            }
        }
    }
}
