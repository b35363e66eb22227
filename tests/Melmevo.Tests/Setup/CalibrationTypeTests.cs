using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.Setup
{
    /// <summary>
    /// The calibration types, combined as flags.
    /// </summary>
    public class CalibrationTypeTests
    {
        [Fact]
        public void LevellingWithHeadingAlignment_IsNotDualAntenna()
        {
            var levellingAndAlignment = CalibrationType.PitchRollLevel | CalibrationType.TrueHeadingAlignment;

            Assert.False(levellingAndAlignment.HasFlag(CalibrationType.DualAntenna));
        }
    }
}
