using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.DataSource.CanFd;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls.CAN.Messages;

namespace Melmevo.SetupUI.VBOX4
{
    // The messages of the CAN input set-up that the CAN input view model receives and no file of the
    // tree declares.

    /// <summary>
    /// Asks the CAN signal editor whether a new user signal is being made (no channel selected) and
    /// for the signal it holds.
    /// </summary>
    public sealed class CheckUserSignalMessage : RequestMessage<(bool IsNewUserSignal, CanFdFullSignal Signal)>
    {
    }

    /// <summary>
    /// A channel of a CAN input module deleted from a channel list; the origin names the list.
    /// </summary>
    public sealed class CanInputChannelDeletedMessage : ValueChangedMessage<(VBoxApiModuleBase module, VBoxApiChannelBase channel)>
    {
        private readonly MessagePropertiesBag properties = new MessagePropertiesBag();

        public CanInputChannelDeletedMessage(VBoxApiModuleBase module, VBoxApiChannelBase channel, string origin)
            : base((module, channel))
        {
            this.properties.SetProperty("Origin", origin);
        }

        public (bool foundProperty, string origin) GetOrigin() => this.properties.GetProperty<string>("Origin");

        private sealed class MessagePropertiesBag : MessagePropertiesBase
        {
        }
    }

    /// <summary>
    /// The CAN input module chosen in the channel list, and the index of its channel to select
    /// (byte.MaxValue: none).
    /// </summary>
    public sealed class SelectedModuleChannelChangedMessage : ValueChangedMessage<(VBoxApiModuleBase Module, byte ChannelIndexToSelect)>
    {
        public SelectedModuleChannelChangedMessage(VBoxApiModuleBase module, byte channelIndexToSelect)
            : base((module, channelIndexToSelect))
        {
        }
    }

    /// <summary>
    /// A VBox API channel to select, sent when a channel is added to or removed from a module.
    /// </summary>
    public sealed class VBoxApiChannelToSelectMessage
    {
        public VBoxApiChannelToSelectMessage(VBoxApiChannelBase channel)
        {
            this.Channel = channel;
        }

        public VBoxApiChannelBase Channel { get; }
    }
}
