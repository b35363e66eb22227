/*
 * Keeps the user's chosen CAN signals in two collections, plain signals and multiplexor signals,
 * and updates them only in response to messenger messages handled by its Receive methods. All of
 * those handlers are registered in the constructor. Selection messages add or remove a
 * SelectedSignalViewModel, limited by per-collection caps where zero means unlimited. Duplicate
 * display names are flagged through each item's HasError. Each item sends messages back to request
 * removal, focus or editing, and takes in edits when a HideSignalEditorMessage carries its Id. An
 * item whose IsSendToMfd flag changes broadcasts a StatusChanged message, which makes this class
 * re-raise CanSendToMfd.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneniaSoftware.Windows.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.DataSource.CanFd;
using Melmevo.WPF.Controls.CAN.Extensions;
using Melmevo.WPF.Controls.CAN.Messages;
using Melmevo.WPF.Controls.CAN.Services;

namespace Melmevo.WPF.Controls.CAN.Controls.SignalSelection
{
    /// <summary>
    /// Specialised viewmodel instance holding a collection of selected signals
    /// </summary>
    public class SelectedSignalsViewModel : ObservableRecipient, ISelectedSignalsViewModel,
        IRecipient<SignalSelectionMessage>,
        IRecipient<FocusSignalRequestMessage>,
        IRecipient<UpdateMaximumSignalsAllowedMessage>,
        IRecipient<HideSignalEditorMessage>,
        IRecipient<UserFacingFramesRequestMessage>,
        IRecipient<PopulateSelectedSignalsMessage>,
        IRecipient<UpdateSendToMfdMessage>
    {
        /// <summary>
        /// Replacing the whole collection through the SelectedSignals setter raises
        /// PropertyChanged; adding or removing items only raises the collection's own change
        /// events.
        /// </summary>
        private ObservableCollection<SelectedSignalViewModel> selectedSignalsBackingField =
            new ObservableCollection<SelectedSignalViewModel>();

        /// <summary>
        /// Only one item may carry IsFocusedSignal at a time; this remembers it so the flag can be
        /// cleared when focus moves.
        /// </summary>
        private SelectedSignalViewModel? focusedSignal;

        /// <summary>
        /// Selects the comparer in FindDuplicateSignalNames; the default false treats "Speed" and
        /// "speed" as duplicates.
        /// </summary>
        public bool SignalNameComparisonCaseSensitive { get; set; } = false;

        /// <summary>
        /// Multiplexor selections are capped separately and are excluded from the duplicate-name
        /// check and from CanSendToMfd.
        /// </summary>
        public ObservableCollection<SelectedSignalViewModel> SelectedMultiplexors { get; set; } =
            new ObservableCollection<SelectedSignalViewModel>();

        /// <summary>
        /// RegisterAll subscribes every IRecipient&lt;T&gt; this class implements on the Messenger
        /// from ObservableRecipient, which with the parameterless base constructor is
        /// WeakReferenceMessenger.Default, the same messenger the items send on.
        /// </summary>
        public SelectedSignalsViewModel() => Messenger.RegisterAll(this);


        /// <summary>
        /// Set by UpdateMaximumSignalsAllowedMessage; the default 0 means no limit for the matching
        /// collection.
        /// </summary>
        public uint MaximumSignals { get; private set; }
        /// <summary>
        /// Stays 0 until a SetMaximumAllowed message arrives, so CanSendToMfd is false before then.
        /// </summary>
        public uint MaximumSendToMfdCount { get; private set; }
        public uint MaximumMultiplexers { get; private set; }

        public ObservableCollection<SelectedSignalViewModel> SelectedSignals
        {
            get => selectedSignalsBackingField;
            set => SetProperty(ref selectedSignalsBackingField, value);
        }

        /// <summary>
        /// Counts flagged items in SelectedSignals only; with a cap of 3, two flagged items give
        /// true and three give false.
        /// </summary>
        public bool CanSendToMfd => SelectedSignals.Sum(s => s.IsSendToMfd ? 1 : 0) < MaximumSendToMfdCount;

        /// <summary>
        /// Clears or sets HasError on every item: each distinct name is compared against all items,
        /// so with case-insensitive comparison "Speed", "speed" and "Rpm" leave the first two in
        /// error and clear "Rpm".
        /// </summary>
        private void FindDuplicateSignalNames()
        {
            var stringComparer = SignalNameComparisonCaseSensitive ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase;
            var stringComparison = SignalNameComparisonCaseSensitive
                ? StringComparison.InvariantCulture
                : StringComparison.InvariantCultureIgnoreCase;
            
            var distinctNames = SelectedSignals.Select(s => s.SignalName).Distinct(stringComparer);

            foreach (var distinctName in distinctNames)
            {
                var duplicatedNames = SelectedSignals.Where(s => string.Equals(s.SignalName, distinctName, stringComparison))
                    .ToList();
                // The assignment runs for groups of one too, so a signal whose twin was removed or
                // renamed gets its error cleared.
                duplicatedNames.ForEach(s => s.HasError = duplicatedNames.Count > 1);
            }
        }

        public void Receive(SignalSelectionMessage message)
        {
            var customSignal = message.GetCustomSignal();
            
            // Custom signals are ignored completely and SignalSelected is left untouched.
            if (customSignal.IsCustomSignal)
            {
                return;
            }
            
            var (_, signalPath) = message.GetSignalPath();
            
            var signalToProcess = new SelectedSignalViewModel(message.Value, signalPath);
            
            // Non-multiplexed signals (type None) go to SelectedSignals with MaximumSignals; any
            // multiplexor type goes to SelectedMultiplexors with MaximumMultiplexers.
            var (targetCollection, maximumAllowed) = signalToProcess.SourceSignal.MultiplexorType == MultiplexorType.None
                ? (SelectedSignals, MaximumSignals)
                : (SelectedMultiplexors, MaximumMultiplexers);

            if (message.Value.IsSelected)
            {
                // The result is written back onto the message so the sender learns whether the
                // selection was accepted; with a cap of 10 and 10 items held, it becomes false and
                // nothing is added.
                message.SignalSelected = maximumAllowed == 0 || targetCollection.Count < maximumAllowed;

                if (!message.SignalSelected)
                {
                    return;
                }

                // A signal that is already held is not added twice, but SignalSelected stays true.
                if (!targetCollection.Any(s => s.SourceSignal.Equals(signalToProcess.SourceSignal)))
                    targetCollection.Add(signalToProcess);
            }
            else
            {
                // Deselection matches on SourceName, the joined path, so the incoming message must
                // carry the same path the item was created with.
                var matchingSignal = targetCollection.FirstOrDefault(s => s.SourceName.Equals(signalToProcess.SourceName));
                if (matchingSignal is not null) targetCollection.Remove(matchingSignal);
            }

            // Runs after both adds and removals so that removing one of two duplicates clears the
            // error on the other.
            FindDuplicateSignalNames();

            // Reports the count of whichever collection changed, so a multiplexor change reports
            // the multiplexor count.
            WeakReferenceMessenger.Default.Send(UpdateSelectedSignalsCountMessage.Create(targetCollection.Count, false));
            // A removed item may have been flagged for sending to the MFD, which frees a slot.
            OnPropertyChanged("CanSendToMfd");
        }

        public void Receive(FocusSignalRequestMessage message)
        {
            // Re-focusing the same item does nothing; otherwise the previous item is cleared
            // before the new one is marked.
            if (message.Value == focusedSignal) return;
            if (focusedSignal is not null) focusedSignal.IsFocusedSignal = false;
            focusedSignal = message.Value;
            focusedSignal.IsFocusedSignal = true;
        }

        public void Receive(UpdateMaximumSignalsAllowedMessage message)
        {
            // The token's MultiplexorType chooses which cap to update; messages with any other
            // token are ignored. No property change is raised.
            if (message.Token is MultiplexorType canMuxerType)
            {
                if (canMuxerType == MultiplexorType.None)
                    MaximumSignals = message.Value;
                else
                    MaximumMultiplexers = message.Value;
            }
        }

        public void Receive(UpdateSendToMfdMessage message)
        {
            // StatusChanged is sent by each item's IsSendToMfd setter. A new cap from
            // SetMaximumAllowed is only stored, so a bound CanSendToMfd updates on the next status
            // change.
            if (message.Token is UpdateSendToMfdMessage.MessageType messageType)
            {
                switch (messageType)
                {
                    case UpdateSendToMfdMessage.MessageType.SetMaximumAllowed:
                        MaximumSendToMfdCount = message.Value;
                        break;
                    case UpdateSendToMfdMessage.MessageType.StatusChanged:
                        OnPropertyChanged("CanSendToMfd");
                        break;
                }
            }
        }

        public void Receive(HideSignalEditorMessage message)
        {
            // An edit can rename a signal, so duplicate errors are recomputed when the editor
            // closes.
            FindDuplicateSignalNames();
        }

        public void Receive(UserFacingFramesRequestMessage message)
        {
            // Encrypted signals, and those with encrypted data segments, are left out; a frame is
            // listed once for each remaining signal that uses it, so the same frame can appear
            // several times.
            message.Reply(SelectedSignals.Where(x => !x.SourceSignal.IsEncrypted && !x.SourceSignal.HasEncryptedDataSegment).Select(x => x.SourceSignal.DataFrame)
                .Concat(SelectedMultiplexors.Where(x => !x.SourceSignal.IsEncrypted && !x.SourceSignal.HasEncryptedDataSegment).Select(x => x.SourceSignal.DataFrame)));
        }

        public void Receive(PopulateSelectedSignalsMessage message)
        {
            // Only SelectedSignals is cleared; multiplexors stay, and duplicate errors and
            // CanSendToMfd are not recalculated here.
            SelectedSignals.Clear();
            var (providesValue, signals) = message.GetProperty<IEnumerable<SelectedSignalViewModel>>(PopulateSelectedSignalsMessage.Key);
            if (!providesValue || !signals.Any())
            {
                // A missing or empty list still sends a count message, with 0, so listeners reset;
                // true marks the message as coming from a bulk population.
                WeakReferenceMessenger.Default.Send(UpdateSelectedSignalsCountMessage.Create(0,true));
                return;
            }
            SelectedSignals.AddRange(signals);
            WeakReferenceMessenger.Default.Send(UpdateSelectedSignalsCountMessage.Create(SelectedSignals.Count, true));
        }
    }

    /// <summary>
    /// Specialised viewmodel instance holding details on a selected signal
    /// </summary>
    public class SelectedSignalViewModel : ObservableRecipient, IRecipient<HideSignalEditorMessage>
    {
        private bool isFocusedSignal;
        private bool isEditableBackingField;
        private string signalUnitsBackingField;
        private string signalNameBackingField;
        private string sourceNameBackingField;
        private CanFdFullSignal sourceSignalBackingField;
        private bool hasErrorBackingField;
        private bool isSendToMfdBackingField = false;
        private string[] signalPathBackingField = Array.Empty<string>();

        public SelectedSignalViewModel(CanSignalWrapper wrappedSignal, string[] signalPath)
        {
            // Id serves as the token that routes a HideSignalEditorMessage back to the item that
            // requested the edit.
            Id = DateTime.UtcNow.Ticks;
            Messenger.Register<HideSignalEditorMessage>(this);
            // Set before SetProperties; the setter also derives SourceName.
            SignalPath = signalPath;
            SetProperties(wrappedSignal.Signal, string.Empty);
            RemoveSignal = new RelayCommand(OnRemoveSignal);
            FocusSignal = new RelayCommand(OnFocusSignal);
            EditSignal = new RelayCommand(OnEditSignal);
            IsEditable = true;
            SourceType = wrappedSignal.SignalSource;
        }

        public string[] SignalPath
        {
            get => signalPathBackingField;
            private set
            {
                SetProperty(ref signalPathBackingField, value);
                // For example, ["Bus1","Frame","Speed"] becomes "Bus1 -> Frame -> Speed", which
                // the parent matches on when a signal is deselected.
                SourceName = string.Join(" -> ", value);
            }
        }

        public CanSourceTypes SourceType { get; }

        public CanFdFullSignal SourceSignal
        {
            get => sourceSignalBackingField;
            private set => SetProperty(ref sourceSignalBackingField, value);
        }

        public string SignalName
        {
            get => signalNameBackingField;
            set => SetProperty(ref signalNameBackingField, value);
        }

        public string SignalUnits
        {
            get => signalUnitsBackingField;
            set => SetProperty(ref signalUnitsBackingField, value);
        }

        public string SourceName
        {
            get => sourceNameBackingField;
            set => SetProperty(ref sourceNameBackingField, value);
        }

        public bool IsEditable
        {
            get => isEditableBackingField;
            set => SetProperty(ref isEditableBackingField, value);
        }

        public bool IsFocusedSignal
        {
            get => isFocusedSignal;
            set => SetProperty(ref isFocusedSignal, value);
        }

        public long Id { get; }

        public bool HasError
        {
            get => hasErrorBackingField;
            set => SetProperty(ref hasErrorBackingField, value);
        }

        public bool IsSendToMfd
        {
            get => isSendToMfdBackingField;
            set
            {
                SetProperty(ref isSendToMfdBackingField, value);
                // Sent on every assignment, even when the value is unchanged, which makes the
                // parent re-raise CanSendToMfd.
                WeakReferenceMessenger.Default.Send(UpdateSendToMfdMessage.Create(messageType: UpdateSendToMfdMessage.MessageType.StatusChanged));
            }
        }

        public IRelayCommand EditSignal { get; private set; }

        public IRelayCommand FocusSignal { get; private set; }

        public IRelayCommand RemoveSignal { get; private set; }

        /// <summary>
        /// An empty signalName falls back to the source signal's name. TextService is optional;
        /// when it is registered, names and units are sanitized. Units are blank for encrypted
        /// signals or signals with empty units, and a null sanitized result becomes "".
        /// </summary>
        private void SetProperties(CanFdFullSignal canFdFullSignal, string signalName)
        {
            SourceSignal = canFdFullSignal;

            SignalName = string.IsNullOrEmpty(signalName) ? SourceSignal.Name : signalName;
            
            var textService = Ioc.Default.GetService<TextService>();
            if (textService is not null) SignalName = textService.SanitizeName(SignalName);

            SignalUnits = SourceSignal.IsEncrypted || string.IsNullOrEmpty(SourceSignal.Units)
                ? string.Empty
                : textService is null ? SourceSignal.Units : textService.SanitizeUnits(SourceSignal.Units) ?? "";
        }

        private void OnRemoveSignal()
        {
            Console.WriteLine("OnRemoveSignal");
            // Removal is requested through the parent's SignalSelectionMessage handler, with this
            // item's original path so the SourceName match succeeds.
            var selectionMessage = SignalSelectionMessage.Create(CanSignalWrapper.Create(SourceSignal, SourceType));
            selectionMessage.SetSignalPath(SignalPath);
            WeakReferenceMessenger.Default.Send(selectionMessage);
        }

        private void OnFocusSignal()
        {
            Console.WriteLine("OnFocusSignal");
            // Focus is requested first, then a selection request for the same signal and path is
            // sent.
            WeakReferenceMessenger.Default.Send(FocusSignalRequestMessage.Create(this));
            var selectionMessage = SelectionRequestMessage.Create(CanSignalWrapper.Create(SourceSignal, SourceType));
            selectionMessage.SetSignalPath(SignalPath);
            WeakReferenceMessenger.Default.Send(selectionMessage);
        }

        private void OnEditSignal()
        {
            Console.WriteLine("OnEditSignal");
            // Passes Id along so the editor's closing HideSignalEditorMessage can carry it back as
            // its token.
            WeakReferenceMessenger.Default.Send(EditSignalMessage.Create(SourceSignal, Id, SignalName));
        }

        public void Receive(HideSignalEditorMessage message)
        {
            // Only the item whose Id matches applies the edited signal and name.
            if (message.Token != Id) return;
            SetProperties(message.Signal, message.SignalName);
        }
    }
}
