/*
 * Drives the encrypted signal editor through messenger traffic. An EditSignalMessage that carries
 * an encrypted signal loads an untouched original, a working copy and the matching scaled unit,
 * then shows the editor. Save writes the chosen unit's scale and offset into the working copy and
 * broadcasts both copies with the token and name; Cancel restores the copy and broadcasts nulls.
 * This view model also receives its own broadcast, and that collapses the editor.
 */
using System;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Melmevo.WPF.Controls.CAN.Messages;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls.CAN.Controls
{
    public class EncryptedSignalEditorViewModel : ObservableRecipient, IRecipient<EditSignalMessage>, IRecipient<HideSignalEditorMessage>
    {
        private DataSource.CanFd.CanFdFullSignal? signalToEditBackingField;
        private System.Windows.Visibility encryptedSignalEditorVisibilityBackingField
            = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Item2 holds the scale and Item3 the offset, which is the order Save deconstructs them
        /// in.
        /// </summary>
        private System.Tuple<DataSource.ObdUnitTypes, double, double>? selectedItemBackingField;

        private long tokenBackingField;

        private string titleBackingField
            = string.Empty;

        private RelayCommand? saveCommandBackingField;
        private RelayCommand? cancelCommandBackingField;
        private DataSource.CanFd.CanFdFullSignal? signalReceivedBackingField;
        private string? signalNameBackingField;
        private bool hasUnitsBackingField;

        /// <summary>
        /// RegisterAll subscribes to both message types right away, whatever IsActive is.
        /// </summary>
        public EncryptedSignalEditorViewModel() => this.Messenger.RegisterAll(this);

        public RelayCommand SaveCommand => this.saveCommandBackingField ??= new RelayCommand(this.SaveExecute);

        public RelayCommand CancelCommand => this.cancelCommandBackingField ??= new RelayCommand(this.CancelExecute);

        /// <summary>
        /// Copied from the incoming edit message and sent back unchanged on save; reset to 0 when a
        /// non-encrypted signal arrives.
        /// </summary>
        public long Token
        {
            get => this.tokenBackingField;
            set => this.SetProperty(ref this.tokenBackingField, value);
        }

        public string Title
        {
            get => this.titleBackingField;
            set => this.SetProperty(ref this.titleBackingField, value);
        }

        public DataSource.CanFd.CanFdFullSignal? SignalReceived
        {
            get => this.signalReceivedBackingField;
            set => this.SetProperty(ref this.signalReceivedBackingField, value);
        }

        public DataSource.CanFd.CanFdFullSignal? SignalToEdit
        {
            get => this.signalToEditBackingField;
            set => this.SetProperty(ref this.signalToEditBackingField, value);
        }

        public System.Windows.Visibility EncryptedSignalEditorVisibility
        {
            get => this.encryptedSignalEditorVisibilityBackingField;
            set
            {
                this.SetProperty(ref this.encryptedSignalEditorVisibilityBackingField,
                                 value);

                // Every assignment, collapsing included, resets Title to the EditSignal text.
                this.Title = Properties.Resources.EditSignal;
            }
        }

        public System.Tuple<DataSource.ObdUnitTypes, double, double>? SelectedItem
        {
            get => this.selectedItemBackingField;
            set => this.SetProperty(ref this.selectedItemBackingField, value);
        }

        public string? SignalName
        {
            get => this.signalNameBackingField;
            set => this.SetProperty(ref this.signalNameBackingField, value);
        }

        public bool HasUnits
        {
            get => this.hasUnitsBackingField;
            set => this.SetProperty(ref this.hasUnitsBackingField, value);
        }

        private void SaveExecute(object? parameter)
        {
            // With no unit selected the working copy keeps its own scale and offset; the
            // null-forgiving access assumes an encrypted signal has been received.
            if (this.SelectedItem is not null)
            {
                (_, this.SignalToEdit!.Scale, this.SignalToEdit!.Offset) = this.SelectedItem;
            }

            (this.Messenger as CommunityToolkit.Mvvm.Messaging.IMessenger)?.Send(HideSignalEditorMessage.Create(this.SignalToEdit, this.SignalReceived, this.Token, this.SignalName));
        }

        private void CancelExecute(object? a)
        {
            // Discards edits by cloning the original again; throws NullReferenceException if no
            // signal was ever received.
            this.SignalToEdit = (DataSource.CanFd.CanFdFullSignal?)this.SignalReceived!.Clone();
            (this.Messenger as CommunityToolkit.Mvvm.Messaging.IMessenger)?.Send(HideSignalEditorMessage.Create(null, null));
        }

        public void Receive(EditSignalMessage message)
        {
            // A null value or a non-encrypted signal takes the else branch and hides the editor.
            if (message.Value?.IsEncrypted == true)
            {
                this.Token = message.Token;
                // Cloning twice keeps the working copy and the original as separate objects.
                this.SignalReceived = (DataSource.CanFd.CanFdFullSignal?)message.Value.Clone();
                this.SignalToEdit = (DataSource.CanFd.CanFdFullSignal?)message.Value.Clone();
                // Must follow SignalReceived, whose Name is the fallback when the message carries
                // no name.
                this.SignalName = string.IsNullOrEmpty(message.SignalName) ? this.SignalReceived!.Name : message.SignalName;
                this.EncryptedSignalEditorVisibility = System.Windows.Visibility.Visible;
                this.HasUnits = this.SignalToEdit!.AvailableScaledUnits?.Any() == true;
                // Takes the first unit whose scale and offset both compare Nominal within 1e-11.
                // For example, with units (A, 0.1, 0) and (B, 1, 0) and a signal with scale 1 and
                // offset 0, B is chosen. With no match or no unit list the result is null.
                this.SelectedItem = this.SignalToEdit.AvailableScaledUnits?.FirstOrDefault(a => Core.Maths.Compare(a.Item2, this.SignalToEdit!.Scale, 1e-11) == Core.ValueIs.Nominal && Core.Maths.Compare(a.Item3, this.SignalToEdit!.Offset, 1e-11) == Core.ValueIs.Nominal);
            }
            else
            {
                this.Token = default;
                this.SignalReceived = null;
                this.SignalToEdit = null;
                this.EncryptedSignalEditorVisibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void Receive(HideSignalEditorMessage message) => this.EncryptedSignalEditorVisibility = System.Windows.Visibility.Collapsed;
    }
}
