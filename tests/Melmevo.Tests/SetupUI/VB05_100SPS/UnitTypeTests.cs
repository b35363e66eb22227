extern alias Vb05SpeedSensor;

using System.Reflection;
using Melmevo.VBox.Setup;
using Xunit;
using Module = Vb05SpeedSensor::Melmevo.VBox.Setup.VBoxSpeedSensor5To100Hz;
using VB05View = Melmevo.SetupUI.VB05_100SPS.View;

namespace Melmevo.Tests.SetupUI.VB05_100SPS
{
    /// <summary>
    /// The 5-100 Hz speed sensor setup UI (069) is the view ModuleSetup shows for the speed sensor
    /// module (041): the view is found for a unit of every unit type the module is exported for,
    /// whatever its sub type. The module's view model is not made (its constructor asks the unit's
    /// GPS engine for its revision, and the engine's busy flag is raised through the WPF
    /// Application's dispatcher); its settings model is tested with the module.
    /// </summary>
    public class UnitTypeTests
    {
        [Fact]
        public void TheViewIsFoundForEveryUnitTypeOfTheModule()
        {
            short[] view = typeof(VB05View).GetCustomAttribute<MelmevoModuleUIAttribute>().UnitType;

            Assert.All(ViewChoice.ForAnySubType(typeof(Module)), code => Assert.Contains(code, view));
        }
    }
}
