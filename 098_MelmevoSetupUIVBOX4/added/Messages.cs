using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.DataSource.CanFd;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls.CAN;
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

    /// <summary>
    /// Asks the CAN signal editor whether it holds a pending (edited, not yet applied) signal, and
    /// for the signal.
    /// </summary>
    public sealed class RequestPendingSignalMessage : RequestMessage<(bool Exists, CanFdFullSignal Signal)>
    {
    }

    /// <summary>
    /// Tells the channel editor that a new channel is being added to the module (a new user signal).
    /// </summary>
    public sealed class SelectedModuleNewChannelAddedMessage
    {
        private SelectedModuleNewChannelAddedMessage(VBoxApiModuleBase module)
        {
            this.Module = module;
        }

        public VBoxApiModuleBase Module { get; }

        public static SelectedModuleNewChannelAddedMessage Create(VBoxApiModuleBase module) => new SelectedModuleNewChannelAddedMessage(module);
    }

    /// <summary>
    /// Tells the channel editor which channel of the module is selected (null: none).
    /// </summary>
    public sealed class SelectedChannelChangedMessage
    {
        private SelectedChannelChangedMessage(VBoxApiModuleBase module, VBoxApiChannelBase channel)
        {
            this.Module = module;
            this.Channel = channel;
        }

        public VBoxApiModuleBase Module { get; }

        public VBoxApiChannelBase Channel { get; }

        public static SelectedChannelChangedMessage Create(VBoxApiModuleBase module, VBoxApiChannelBase channel) => new SelectedChannelChangedMessage(module, channel);
    }

    /// <summary>
    /// A CAN signal to add to the module as a channel (or whose channel to remove), sent to the
    /// module with its record id as the token: the signal, its name, its source and path there, and
    /// whether it was chosen from a source (rather than made by the user).
    /// </summary>
    public sealed class VBoxApiChannelAddedOrRemovedMessage
    {
        private VBoxApiChannelAddedOrRemovedMessage(CanFdFullSignal signal, string name, CanSourceTypes source, string[] signalPath, bool isAdded, bool isFromSource)
        {
            this.Signal = signal;
            this.Name = name;
            this.Source = source;
            this.SignalPath = signalPath;
            this.IsAdded = isAdded;
            this.IsFromSource = isFromSource;
        }

        public CanFdFullSignal Signal { get; }

        public string Name { get; }

        public CanSourceTypes Source { get; }

        public string[] SignalPath { get; }

        public bool IsAdded { get; }

        public bool IsFromSource { get; }

        public static VBoxApiChannelAddedOrRemovedMessage Create(CanFdFullSignal signal, string name, CanSourceTypes source, string[] signalPath, bool isAdded, bool isFromSource)
            => new VBoxApiChannelAddedOrRemovedMessage(signal, name, source, signalPath, isAdded, isFromSource);
    }
}
