using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.SetupModules.Fim
{
    /// <summary>
    /// The FIM module is found by ModuleSetup's import of the module assemblies' exports: its
    /// export carries the unit type codes (unit type in the high byte, subtype in the low byte)
    /// that ModuleSetup matches against the connected unit.
    /// </summary>
    public class FimModuleExportTests
    {
        [Fact]
        public void FimModuleIsExportedForTheFimUnitTypes()
        {
            using (var catalog = new AssemblyCatalog(Assembly.Load("Melmevo.VBox.Setup.Fim")))
            using (var container = new CompositionContainer(catalog))
            {
                var export = Assert.Single(container.GetExports<IMelmevoModule, IMelmevoModuleAttribute>());
                // unit type 0x20, subtype 0x30, and 0x20 with the any-subtype code 0xAA
                Assert.Contains((short)0x2030, export.Metadata.UnitType);
                Assert.Contains((short)0x20AA, export.Metadata.UnitType);
                Assert.Contains(export.Metadata.UnitType, s => (byte)(s >> 8) == 0x13);
            }
        }
    }
}
