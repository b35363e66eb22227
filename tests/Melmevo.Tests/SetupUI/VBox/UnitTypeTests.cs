extern alias VBoxIISxSl;
extern alias VBoxMicro;

using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using SxSlModule = VBoxIISxSl::Melmevo.VBox.Setup.VBoxIISxSl;
using MicroModule = VBoxMicro::Melmevo.VBox.Setup.ViewModel;
using VBoxView = Melmevo.SetupUI.VBox.View;

namespace Melmevo.Tests.SetupUI.VBox
{
    /// <summary>
    /// The VBOX setup UI (072) is the view ModuleSetup shows for the VBOX II SX / SL module (079)
    /// and the VBOX Micro module (122): the view is found for a unit of every unit type either
    /// module is exported for, whatever its sub type. Neither view model is made (their
    /// constructors ask the unit's GPS engine for its revision, and the engine's busy flag is
    /// raised through the WPF Application's dispatcher); their settings models are tested with the
    /// modules.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewIsFoundForEveryUnitTypeOfBothModules()
        {
            short[] view = typeof(VBoxView).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType;

            Assert.All(ViewChoice.ForAnySubType(typeof(SxSlModule)), code => Assert.Contains(code, view));
            Assert.All(ViewChoice.ForAnySubType(typeof(MicroModule)), code => Assert.Contains(code, view));
        }
    }
}
