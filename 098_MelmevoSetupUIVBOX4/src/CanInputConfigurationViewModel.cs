/*
 * Configures CAN input channels for the currently selected VBOX module by turning the module's API
 * channels into CAN FD signal models and exchanging messages with the signal explorer, the signal
 * editors and the channel list. It uses two messengers. The CommunityToolkit messenger carries the
 * handled IRecipient messages and the Reset, Populate and Edit broadcasts. The MvvmLight messenger
 * carries channel add, remove and select notices, addressed either by the selected module id or by
 * the ChannelSetupChannelEditor type. The selected module, its id and the channel index being
 * edited are shared state that each handler reads and updates. The static constructor fills
 * Ioc.Default before any instance resolves its services, and the instance constructor registers
 * with both messengers, which Dispose undoes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls.CAN;
using Melmevo.WPF.Controls.CAN.Controls;
using Melmevo.WPF.Controls.CAN.Controls.Message;
using Melmevo.WPF.Controls.CAN.Controls.SignalSelection;
using Melmevo.WPF.Controls.CAN.Controls.VehicleDatabase;
using Melmevo.WPF.Controls.CAN.Enums;
using Melmevo.WPF.Controls.CAN.Extensions;
using Melmevo.WPF.Controls.CAN.Messages;
using Melmevo.WPF.Controls.CAN.Services;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Each IRecipient interface adds a Receive overload that Messenger.RegisterAll subscribes in
    /// the constructor. IDisposable removes those subscriptions together with the MvvmLight one.
    /// </summary>
    public class CanInputConfigurationViewModel : ObservableRecipient,
      IRecipient<HideSignalEditorMessage>,
      IRecipient<EditSignalMessage>,
      IRecipient<SelectedModuleChannelChangedMessage>,
      IRecipient<SignalSelectionMessage>,
      IRecipient<CanInputChannelDeletedMessage>,
      IRecipient<CheckUserSignalMessage>,
      IDisposable
    {
        /// <summary>
        /// Resolved from Ioc.Default while the instance is built, so it depends on the static
        /// constructor having registered these singletons first.
        /// </summary>
        private readonly ISelectedSignalsViewModel SelectedSignalsViewModel = Ioc.Default.GetRequiredService<ISelectedSignalsViewModel>();
        private readonly ExplorerControlViewModel ExplorerViewModel = Ioc.Default.GetRequiredService<ExplorerControlViewModel>();
        private bool supportsFdBackingField = false;
        private bool signalEditorVisibilityBackingField = false;
        private Melmevo.DataSource.CanFd.CanFdFullSignal signalEditorInboundSignalBackingField;
        private Melmevo.DataSource.CanFd.CanFdFullSignal signalEditorOutboundSignalBackingField;
        private bool encryptedSignalEditorVisibilityBackingField = false;
        /// <summary>
        /// Static, so every instance shares it. It is cleared on each module change, and
        /// OnModuleReset clears or trims it.
        /// </summary>
        private static readonly Dictionary<RecordId, IEnumerable<SelectedSignalViewModel>> ModuleDictionary = new Dictionary<RecordId, IEnumerable<SelectedSignalViewModel>>();
        /// <summary>
        /// Sentinel stored in SelectedChannelIndex when no existing channel is being edited. When
        /// the editor is open with this value, a saved signal is treated as a new channel.
        /// </summary>
        private const byte ChannelNotSelected = byte.MaxValue;

        /// <summary>
        /// Runs once, before the first instance is created, so the instance field initializers and
        /// the constructor can resolve these singletons. Both explorer-based controls share the one
        /// ExplorerControlViewModel registered here.
        /// </summary>
        static CanInputConfigurationViewModel()
        {
            var services = new ServiceCollection()
                .AddSingleton(new VehiclePickerViewModel() { MultiplexorTypesFilter = new List<MultiplexorType>(), UseUnencryptedDataBase = true, MinimumWidth = MinimumAddCanControlsWidth, ShowVehicleDatabaseVersion = false });
            Ioc.Default.ConfigureServices(services
                .AddSingleton(new ExplorerControlViewModel() { MinimumWidth = MinimumAddCanControlsWidth, AddUserDefinedSignalsToTreeView = false })
                .AddSingleton<ISelectedSignalsViewModel, SelectedSignalsViewModel>()
                .AddSingleton(new EncryptedSignalEditorViewModel())
                .AddSingleton(new TextService(true, true, 10u, 9u))
                .BuildServiceProvider());
        }

        /// <summary>
        /// True only when a module is selected and at least one of its channels is not yet
        /// configured, meaning there is a free slot. For example, 4 channels with 3 configured
        /// gives true, all 4 configured gives false, and no module gives false.
        /// </summary>
        public bool CanAddSignal
        {
            get
            {
                var module = SelectedModule;
                if (module == null) return false;
                return module.Channels.Any(c => !c.IsConfiguredOk);
            }
        }

        public bool SupportsFd { get => supportsFdBackingField; private set => SetProperty(ref supportsFdBackingField, value); }
        private string signalsInUse = "";
        private bool hasSelectedSignals = false;

        public bool HasSelectedSignals { get => hasSelectedSignals; private set => SetProperty(ref hasSelectedSignals, value); }

        public static double SignalExplorerMaximumWidth => 270;
        public static double CanChannelEditorWidth = 300;
        public static double MinimumAddCanControlsWidth => 270;
        public Dictionary<CanSourceTypes, UserControl> SupportedSourceTypeControls { get; private set; }

        public bool EncryptedSignalEditorVisibility { get => encryptedSignalEditorVisibilityBackingField; set => SetProperty(ref encryptedSignalEditorVisibilityBackingField, value); }
        public bool SignalEditorVisibility { get => signalEditorVisibilityBackingField; set => SetProperty(ref signalEditorVisibilityBackingField, value); }
        public CanFdFullSignal SignalEditorOutboundSignal { get => signalEditorOutboundSignalBackingField; set => SetProperty(ref signalEditorOutboundSignalBackingField, value); }
        public CanFdFullSignal SignalEditorInboundSignal { get => signalEditorInboundSignalBackingField; set => SetProperty(ref signalEditorInboundSignalBackingField, value); }
        public string SignalsInUse { get => signalsInUse; private set => SetProperty(ref signalsInUse, value); }
        private RecordId SelectedModuleId { get; set; } = RecordId.None;
        private byte SelectedChannelIndex { get; set; } = ChannelNotSelected;
        private uint maximumNumberOfSelectedChannelsAllowed = 0;
        /// <summary>
        /// Setting the maximum also rebuilds SignalsInUse, so the count label always shows the
        /// current limit.
        /// </summary>
        public uint MaximumNumberOfSelectedChannelsAllowed { get => maximumNumberOfSelectedChannelsAllowed; private set { SetProperty(ref maximumNumberOfSelectedChannelsAllowed, value); UpdateSignalsInUse(); } }

        private VBoxApiModuleBase SelectedModule { get; set; } = null;
        /// <summary>
        /// Returns the first maxLength characters. For example, "kilometres" with 9 becomes
        /// "kilometre", and strings shorter than the limit come back unchanged.
        /// </summary>
        private static string GetMaxLengthString(string s, int maxLength) => s.Length < maxLength ? s : s.Substring(0, maxLength);
        /// <summary>
        /// Two selected signals match when their CAN definitions match and their display names,
        /// truncated to 10 characters, are equal.
        /// </summary>
        private bool CanFdSignalsAreTheSame(SelectedSignalViewModel signal1, SelectedSignalViewModel signal2)
        {
            return CanFdSignalsAreTheSame(signal1.SourceSignal, signal2.SourceSignal) && string.Equals(GetSignalDisplayName(signal1), GetSignalDisplayName(signal2));
        }

        /// <summary>
        /// Compares the decoding fields one by one. Units count only up to 9 characters, so
        /// "kilometres" and "kilometre" are treated as equal. Names are compared only when
        /// checkName is true.
        /// </summary>
        internal static bool CanFdSignalsAreTheSame(CanFdFullSignal signal1, CanFdFullSignal signal2, bool checkName = false)
        {
            return signal1.Identifier == signal2.Identifier
                   && signal1.StartBit == signal2.StartBit
                   && signal1.Length == signal2.Length
                   && signal1.DataLengthCode == signal2.DataLengthCode
                   && signal1.IsExtended == signal2.IsExtended
                   && signal1.DataFormat == signal2.DataFormat
                   && signal1.Scale == signal2.Scale
                   && signal1.Offset == signal2.Offset
                   && signal1.ByteOrder == signal2.ByteOrder
                   && string.Equals(GetMaxLengthString(signal1.Units, 9), GetMaxLengthString(signal2.Units, 9))
                   && (!checkName || string.Equals(signal1.Name, signal2.Name));
        }

        /// <summary>
        /// Closes both editors and drops the edited channel index and inbound signal. The outbound
        /// signal is left as it is.
        /// </summary>
        private void HideSignalEditor()
        {
            SignalEditorVisibility = false;
            EncryptedSignalEditorVisibility = false;
            SelectedChannelIndex = ChannelNotSelected;
            SignalEditorInboundSignal = null;
        }

        protected internal bool disposed { get; private set; } = false;
        /// <summary>
        /// The finalizer routes to Dispose. The disposed flag in DisposeOfThis makes a second call
        /// do nothing.
        /// </summary>
        ~CanInputConfigurationViewModel()
        {
            Dispose();
        }

        /// <summary>
        /// Only the two CAN channel kinds are handled. Any other channel type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        internal static string[] GetApiChannelSignalPath(VBoxApiChannelBase channel)
        {
            if (channel is VBoxApiCan02Channel channel02) return channel02.SignalPath;
            return ((VBoxApiCanFDChannel)channel).SignalPath;
        }
        internal static CanSourceTypes GetApiChannelSourceType(VBoxApiChannelBase channel)
        {
            if (channel is VBoxApiCan02Channel channel02) return channel02.Source;
            return ((VBoxApiCanFDChannel)channel).Source;
        }
        /// <summary>
        /// Returns null for channels that are not configured or are not CAN channels. Otherwise it
        /// wraps the converted signal with the channel's source type and path, and copies the flag
        /// for sending over CAN.
        /// </summary>
        private SelectedSignalViewModel ConvertChannelToSelectedSignalViewModel(VBoxApiChannelBase channel)
        {
            if (!channel.IsConfiguredOk) return null;
            var signal = ConvertApiChannelToCanFdSignal(channel);
            if (signal == null) return null;
            var selectedSignal = new SelectedSignalViewModel(CanSignalWrapper.Create(signal, GetApiChannelSourceType(channel), true), GetApiChannelSignalPath(channel))
            {
                IsSendToMfd = channel.IsBeingSentOverCan,
            };

            return selectedSignal;
        }

        /// <summary>
        /// Both branches do the same work but are kept apart because the two channel types are
        /// unrelated at compile time. A null Maximum or Minimum becomes 0, the multiplexor type is
        /// always forced to I, and any other channel type yields null.
        /// </summary>
        internal static CanFdFullSignal ConvertApiChannelToCanFdSignal(VBoxApiChannelBase channel)
        {
            if (channel is VBoxApiCan02Channel || channel is VBoxApiCanFDChannel)
            {
                var signal = new CanFdFullSignal();

                if (channel is VBoxApiCan02Channel channel02)
                {
                    signal.Copy(channel02);
                    signal.Group = channel02.Group;
                    signal.Multiplexor = channel02.Multiplexor;
                    signal.Maximum = channel02.Maximum ?? 0;
                    signal.Minimum = channel02.Minimum ?? 0;
                }
                else
                {
                    var channelFD = (VBoxApiCanFDChannel)channel;
                    signal.Copy(channelFD);
                    signal.Group = channelFD.Group;
                    signal.Multiplexor = channelFD.Multiplexor;
                    signal.Maximum = channelFD.Maximum ?? 0;
                    signal.Minimum = channelFD.Minimum ?? 0;
                }
                signal.MultiplexorType = MultiplexorType.I;
                return signal;
            }
            return null;
        }

        /// <summary>
        /// Removes only the given module's entry. RecordId.None clears the whole cache, and an
        /// unknown id that is not None leaves it untouched.
        /// </summary>
        internal static void OnModuleReset(RecordId moduleId)
        {
            if (ModuleDictionary.ContainsKey(moduleId)) { ModuleDictionary.Remove(moduleId); }
            else if (moduleId == RecordId.None) ModuleDictionary.Clear();
        }

        private void UpdateHasSelectedSignals() => HasSelectedSignals = SelectedSignalsViewModel.SelectedSignals.Count > 0;

        /// <summary>
        /// Builds the resource label with a used/limit count, for example the resource text
        /// followed by "(3/8)" when 3 signals are selected on an 8-channel module.
        /// </summary>
        private void UpdateSignalsInUse() => SignalsInUse = $"{Resources.SelectedChannels} ({SelectedSignalsViewModel.SelectedSignals.Count}/{MaximumNumberOfSelectedChannelsAllowed})";

        /// <summary>
        /// When the editor is open, it replies with whether this is a new signal (no channel index
        /// selected) and the editor's pending signal, and the pending signal's "exists" flag is
        /// ignored. When the editor is closed, it replies false with an empty signal.
        /// </summary>
        public void Receive(CheckUserSignalMessage message)
        {
            if (SignalEditorVisibility)
            {
                var (exists, signal) = WeakReferenceMessenger.Default.Send<RequestPendingSignalMessage>().Response;
                message.Reply((SelectedChannelIndex == ChannelNotSelected, signal));
            }
            else
            {
                message.Reply((false, new CanFdFullSignal()));
            }
        }

        /// <summary>
        /// The message content is unused. The handler only makes bindings re-read CanAddSignal
        /// after a channel is added or removed.
        /// </summary>
        private void OnChannelAddedOrRemoved(VBoxApiChannelToSelectMessage message)
        {

            OnPropertyChanged(nameof(CanAddSignal));
        }

        /// <summary>
        /// Reacts only to deletions raised by the channel list control. The deleted channel is
        /// rebuilt as a selected signal so that its RemoveSignal command removes it from the
        /// selection. An unconfigured channel converts to null and skips removal, but the counts
        /// and the editor are still refreshed.
        /// </summary>
        public void Receive(CanInputChannelDeletedMessage message)
        {
            var (works, controlKey) = message.GetOrigin();
            if (!works) return;
            if (!string.Equals(controlKey, nameof(ChannelSetupChannelsListControl))) return;
            var selectedSignal = ConvertChannelToSelectedSignalViewModel(message.Value.channel);
            selectedSignal?.RemoveSignal.Execute(null);
            UpdateSignalsInUse();
            UpdateHasSelectedSignals();
            HideSignalEditor();
            OnPropertyChanged(nameof(CanAddSignal));
        }

        /// <summary>
        /// A non-null signal opens the plain editor or the encrypted editor, depending on whether
        /// the signal is encrypted. A null signal means a new signal: the plain editor opens in add
        /// mode, the explorer stops offering additions, and the channel editor is told that a new
        /// channel is being added to the module.
        /// </summary>
        public void Receive(EditSignalMessage message)
        {
            var signal = message.Value;
            if (signal != null)
            {
                SignalEditorVisibility = !signal.IsEncrypted;
                EncryptedSignalEditorVisibility = signal.IsEncrypted;
            }
            else
            {
                SignalEditorVisibility = true;
                SelectedChannelIndex = ChannelNotSelected;
                EncryptedSignalEditorVisibility = false;
                ExplorerViewModel.CanAddNewSignal = false;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(SelectedModuleNewChannelAddedMessage.Create(SelectedModule), typeof(ChannelSetupChannelEditor));
            }
            // Clears the previous result before the new input is set, so the editor starts without
            // a stale outbound signal.
            SignalEditorOutboundSignal = null;
            SignalEditorInboundSignal = message.Value;
        }
        /// <summary>
        /// A saved signal with no channel index selected is a new user signal. It is sent to the
        /// channel list addressed by module id as a selected User signal with an empty path, and
        /// the channel editor selection is then cleared. With a channel selected, the message is
        /// passed to the channel editor to update that channel. A null signal means cancel.
        /// </summary>
        public void Receive(HideSignalEditorMessage message)
        {
            if (message.Signal != null)
            {
                if (SelectedChannelIndex == ChannelNotSelected)
                {
                    HideSignalEditor();
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(VBoxApiChannelAddedOrRemovedMessage.Create(message.Signal, message.Signal.Name, CanSourceTypes.User, new string[] { }, true, false), SelectedModuleId);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(SelectedChannelChangedMessage.Create(SelectedModule, null), typeof(ChannelSetupChannelEditor));
                }
                else { GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message, typeof(ChannelSetupChannelEditor)); }
            }
            else
            {
                HideSignalEditor();
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message, typeof(ChannelSetupChannelEditor));
            }
            // With no module selected this falls back to true, so the explorer allows adding
            // again.
            ExplorerViewModel.CanAddNewSignal = SelectedModule?.Channels.Any(c => !c.IsConfiguredOk) ?? true;
        }
        /// <summary>
        /// Every module change first closes the editor. updateSignalsViewModel is true only when
        /// the module id differs from the previous one, so reselecting the same module does not
        /// resend the reset and populate broadcasts. The channel limit equals the module's channel
        /// count.
        /// </summary>
        public void Receive(SelectedModuleChannelChangedMessage message)
        {
            HideSignalEditor();
            var module = message.Value.Module;
            if (module != null)
            {
                SelectedChannelIndex = ChannelNotSelected;

                var updateSignalsViewModel = SelectedModuleId != module.VbbId;
                SelectedModuleId = module.VbbId;
                SelectedModule = module;
                SupportsFd = (module.VbbId == RecordId.CAN3_FD) || (module.VbbId == RecordId.CAN3_FD_ECM);
                MaximumNumberOfSelectedChannelsAllowed = Convert.ToUInt32(module.Channels.Count);

                ModuleDictionary.Clear();
                if (updateSignalsViewModel || !ModuleDictionary.ContainsKey(module.VbbId))
                {
                    ExplorerViewModel.CanAddNewSignal = SelectedModule.Channels.Any(c => !c.IsConfiguredOk);
                    SetSelectedSignalsForCurrentModule(SelectedModule, updateSignalsViewModel);
                    UpdateSignalsInUse();
                    UpdateHasSelectedSignals();
                }

                // An index past the last channel, such as ChannelNotSelected (255) on an 8-channel
                // module, selects nothing. An index of 2 selects the third channel and opens it
                // through an EditSignalMessage.
                if (module.Channels.Count > message.Value.ChannelIndexToSelect)
                {
                    SelectedChannelIndex = message.Value.ChannelIndexToSelect;
                    WeakReferenceMessenger.Default.Send(EditSignalMessage.Create(ConvertApiChannelToCanFdSignal(module.Channels[message.Value.ChannelIndexToSelect])));
                }
                OnPropertyChanged(nameof(CanAddSignal));
            }
            else
            {
                // A null module resets everything to the no-selection state, and the limit of 0 is
                // still broadcast below.
                MaximumNumberOfSelectedChannelsAllowed = 0;
                SelectedModuleId = RecordId.None;
                SelectedModule = null;
                SelectedChannelIndex = ChannelNotSelected;
            }
            WeakReferenceMessenger.Default.Send(UpdateMaximumSignalsAllowedMessage.Create(MaximumNumberOfSelectedChannelsAllowed, MultiplexorType.I));
        }

        /// <summary>
        /// Only acts when sendResetMessage is true. It resets the explorers, fills the
        /// DBC/reference and user trees from every channel, and then fills the selected-signal list
        /// with the configured channels only. The order matters because the reset clears what the
        /// later populate messages add.
        /// </summary>
        private void SetSelectedSignalsForCurrentModule(VBoxApiModuleBase module, bool sendResetMessage)
        {
            if (sendResetMessage)
            {
                WeakReferenceMessenger.Default.Send(ResetMessage.Create());
                WeakReferenceMessenger.Default.Send(PopulateMessage.Create(ControlKeys.DBCReference, module.Channels.Select(s => PathedCanSignalWrapper.Create(ConvertApiChannelToCanFdSignal(s), GetApiChannelSourceType(s), GetApiChannelSignalPath(s))).ToList()));
                WeakReferenceMessenger.Default.Send(PopulateMessage.Create(ControlKeys.User, module.Channels.Select(s => PathedCanSignalWrapper.Create(ConvertApiChannelToCanFdSignal(s), GetApiChannelSourceType(s), GetApiChannelSignalPath(s))).ToList()));
                WeakReferenceMessenger.Default.Send(PopulateSelectedSignalsMessage.Create(module.Channels.Where(c => c.IsConfiguredOk).Select(c => ConvertChannelToSelectedSignalViewModel(c))));
            }
        }

        /// <summary>
        /// Ignores messages that originate from the selected-signal list or the explorer itself,
        /// because those are echoes, and ignores custom signals. Any other selection change is
        /// forwarded to the channel list for the current module as an add or a removal. Deselecting
        /// also closes the editor.
        /// </summary>
        public void Receive(SignalSelectionMessage message)
        {
            var (works, controlKey) = message.GetOrigin();
            if (!works) return;
            if (string.Equals(controlKey, nameof(SelectedSignalViewModel))) return;
            if (string.Equals(controlKey, nameof(ExplorerControlViewModel))) return;
            var (isCustom, _) = message.GetCustomSignal();
            if (isCustom) return;

            var (_, signalPath) = message.GetSignalPath();

            var selectedSignalViewModel = new SelectedSignalViewModel(message.Value, signalPath);

            if (!message.Value.IsSelected) HideSignalEditor();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(VBoxApiChannelAddedOrRemovedMessage.Create(selectedSignalViewModel.SourceSignal, selectedSignalViewModel.SignalName, message.Value.SignalSource, signalPath, message.Value.IsSelected, true), SelectedModuleId);
        }

        /// <summary>
        /// Runs its cleanup only once, because the flag is set before unregistering. It removes the
        /// CommunityToolkit registrations and the MvvmLight handler added in the constructor.
        /// </summary>
        protected virtual void DisposeOfThis()
        {
            if (disposed) return;
            disposed = true;
            Messenger.UnregisterAll(this);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<VBoxApiChannelToSelectMessage>(this, OnChannelAddedOrRemoved);
        }
        /// <summary>
        /// The finalizer is suppressed only after the cleanup has run, since nothing is left for it
        /// to do.
        /// </summary>
        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Vehicle database signals use the selected-signal name, and all other sources use the
        /// source signal's own name, in both cases truncated to 10 characters.
        /// </summary>
        internal static string GetSignalDisplayName(SelectedSignalViewModel signal)
        {
            return signal.SourceType == CanSourceTypes.VehicleDB
                ? GetMaxLengthString(signal.SignalName, 10)
                : GetMaxLengthString(signal.SourceSignal.Name, 10);
        }

        /// <summary>
        /// Builds one control for each signal source. The DBC/reference control and the user
        /// control share the explorer view model, with details hidden and the same width limit.
        /// Messenger registration comes last, after the controls exist.
        /// </summary>
        public CanInputConfigurationViewModel()
        {
            var vehicleDBPicker = new VehicleSignalPicker() { DataContext = Ioc.Default.GetRequiredService<VehiclePickerViewModel>() };
            var dbCControl = new DbcOrRefControl() { DataContext = Ioc.Default.GetRequiredService<ExplorerControlViewModel>(), SignalDetailsVisiblity = Visibility.Collapsed, ExplorerMaximumWidth = SignalExplorerMaximumWidth };
            var userControl = new UserCreatedControl() { DataContext = Ioc.Default.GetRequiredService<ExplorerControlViewModel>(), SignalDetailsVisiblity = Visibility.Collapsed, ExplorerMaximumWidth = SignalExplorerMaximumWidth };
            SupportedSourceTypeControls = new Dictionary<CanSourceTypes, UserControl>
            {
                { CanSourceTypes.VehicleDB, vehicleDBPicker },
                { CanSourceTypes.DBCOrReferenceSignal, dbCControl },
                { CanSourceTypes.User, userControl },
            };
            Messenger.RegisterAll(this);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<VBoxApiChannelToSelectMessage>(this, OnChannelAddedOrRemoved);
        }
    }
}
