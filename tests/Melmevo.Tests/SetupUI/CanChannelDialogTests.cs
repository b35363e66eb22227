using Melmevo.DataSource;
using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// What the CAN channel dialog (067's CANChannelPropertiesDialog, which the setup UIs open)
    /// rests on: the edited channel is put back on Cancel, and the UI copies the dialog's channel
    /// back into its signal on OK. The dialog itself is WPF and does not run under Mono.
    /// </summary>
    public class CanChannelDialogTests
    {
        [Fact]
        public void CancelledEditPutsTheChannelBack()
        {
            var channel = new VciChannel(0, _ => false) { Name = "Speed", Units = "km/h", Scale = 0.01, Offset = 0 };

            channel.BeginEdit();
            channel.Name = "Rpm";
            channel.Scale = 0.25;
            channel.Offset = -10;
            channel.CancelEdit();

            Assert.Equal("Speed", channel.Name);
            Assert.Equal(0.01, channel.Scale);
            Assert.Equal(0, channel.Offset);

            channel.BeginEdit();
            channel.Name = "Rpm";
            channel.EndEdit();
            channel.CancelEdit();
            Assert.Equal("Rpm", channel.Name);
        }

        [Fact]
        public void OkCopiesTheDialogsChannelIntoTheSignal()
        {
            var edited = new VciChannel(0, _ => false);
            edited.Copy(new CanSignal { Name = "Wheel speed", Units = "km/h", Identifier = 0x1A0, StartBit = 8, Length = 16, Scale = 0.01, Offset = 0, ByteOrder = ByteOrder.Motorola });
            var signal = new CanFullSignal();

            signal.Copy(edited);

            Assert.Equal("Wheel speed", signal.Name);
            Assert.Equal(0x1A0, signal.Identifier);
            Assert.Equal(8, signal.StartBit);
            Assert.Equal(16, signal.Length);
            Assert.Equal(0.01, signal.Scale);
            Assert.Equal(ByteOrder.Motorola, signal.ByteOrder);
        }

        [Fact]
        public void DoubleFormatOfAnExternalChannel_IsKept()
        {
            var channel = new VciChannel(0, _ => false);

            channel.DataFormat = DataFormat.Double;

            Assert.Equal(DataFormat.Double, channel.DataFormat);
            Assert.Equal(64, channel.Length);
        }
    }
}
