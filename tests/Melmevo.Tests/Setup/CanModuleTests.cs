using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.Setup
{
    /// <summary>
    /// A CAN module's channels written back to the module section by section, only the sections
    /// that changed.
    /// </summary>
    public class CanModuleTests
    {
        [Fact]
        public void OffsetEditedOnAChannelWhoseScaleIsFixed_IsWrittenNotTakenAsSaved()
        {
            var module = new CanModule(1234, null, null);
            var channel = new UnknownModuleChannel(0, null) { Name = "Input 1", Units = "V", CanEditScale = false };
            channel.SetOldValues();
            module.Channels.Add(channel);
            channel.Offset = 2.5;

            // no module answers on a port that is not open: the scale and offset section's write
            // fails, and the offset stays an unsaved edit
            Assert.False(CanModule.ReadWriteChannel(new ComPort(), module, ReadWriteConfig.WriteCommand, 0, 1));
            Assert.True(channel.IsModified);
        }
    }
}
