extern alias VBox3iModule;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.VBox.Setup;
using Xunit;
using VBOX3iv2View = Melmevo.SetupUI.VBOX3iv2.View;
using ViewModel = VBox3iModule::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.VBOX3iv2
{
    /// <summary>
    /// The VBOX 3i setup UI (052) is the view ModuleSetup shows for the VBOX 3i module (050): the
    /// module's export, as a container finds it, and the view's export cover the same unit types.
    /// The view's assembly is not put in the container (its windows and multi-value converters do
    /// not load under Mono), and the module's view model is not made: the settings model its
    /// constructor makes (CreateModel) warns of an unsupported layout through a message box, and
    /// the MessageBox enums stay out of the test run.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewCoversEveryUnitTypeTheModuleExports()
        {
            using (var container = new CompositionContainer(new AssemblyCatalog(typeof(ViewModel).Assembly)))
            {
                // the module is offered only with the ModuleSetup its constructor imports (no value is made)
                container.ComposeExportedValue("ModuleSetup", new ModuleSetup(new ComPort(string.Empty)));

                var module = Assert.Single(container.GetExports<IMelmevoModule, IMelmevoModuleAttribute>());
                Assert.Equal(new short[] { 0x3C61, 0x3C62, 0x3C63, 0x3C64, 0x3C65 }, module.Metadata.UnitType.OrderBy(u => u));

                var view = typeof(VBOX3iv2View).GetCustomAttribute<MelmevoModuleUIAttribute>();
                Assert.All(module.Metadata.UnitType, unitType => Assert.Contains(unitType, view.UnitType));
            }
        }
    }
}
