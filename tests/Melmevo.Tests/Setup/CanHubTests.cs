extern alias VBox3iRobot;

using System.Runtime.Serialization;
using Melmevo.VBox.Setup;
using Xunit;
using Module = VBox3iRobot::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.Setup
{
    /// <summary>
    /// The CAN hub's firmware check on the unit it is attached to.
    /// </summary>
    public class CanHubTests
    {
        [Fact]
        public void HubOnAUnitTypeTheCheckDoesNotKnow_IsReportedAsAnError()
        {
            // The unit's type is left 0, which the check does not know.
            var vbox = (VBoxModule)FormatterServices.GetUninitializedObject(typeof(Module));
            var hub = new CanHub(vbox, CanChipType.DeviceNET, 16, 0, 0, 0, 0, NumberOfSamples.OneSample, 0, null);

            Assert.False(hub.SetSerialNumberAndFirmwareVersion(1234, 1.0, out string error));
            Assert.NotEmpty(error);
            Assert.True(hub.HasError);
        }
    }
}
