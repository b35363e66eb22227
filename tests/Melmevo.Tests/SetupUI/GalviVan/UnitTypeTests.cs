extern alias GalviVanJapan;

using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using GalviVanView = Melmevo.SetupUI.GalviVan.View;
using Module = GalviVanJapan::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupUI.GalviVan
{
    /// <summary>
    /// The GalviVan setup UI (014) is the view ModuleSetup shows for the GalviVan (Japan) module
    /// (117): the view is found for a unit of every unit type the module is exported for, whatever
    /// its sub type. The module's view model is not made: it copies its 16 KB settings image by
    /// value, which Mono's JIT cannot compile.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewIsFoundForEveryUnitTypeOfTheModule()
        {
            short[] view = typeof(GalviVanView).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType;

            Assert.All(ViewChoice.ForAnySubType(typeof(Module)), code => Assert.Contains(code, view));
        }
    }
}
