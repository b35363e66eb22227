using Melmevo.DataSource;
using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The unit's output configuration (053's OutputConfigure and its settings): values shown in
    /// the user's units go to the unit in its own units.
    /// </summary>
    public class OutputConfigureTests
    {
        [Fact]
        public void DistanceInKilometres_IsSentToTheUnitInMetres()
        {
            var units = FormatOptions.Instance.Distance.Units;
            try
            {
                FormatOptions.Instance.Distance.Units = DistanceUnit.Kilometres;

                // A trigger of 2 km on the distance channel is 2000 m to the unit.
                Assert.Equal(2000, 2 * OutputConfigure.GetMetresMultiplier(), 6);
            }
            finally
            {
                FormatOptions.Instance.Distance.Units = units;
            }
        }
    }
}
