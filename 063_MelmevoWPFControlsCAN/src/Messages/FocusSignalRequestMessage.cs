/*
 * Carries the selected-signal view model that should receive focus; the constructor is private, so
 * Create is the only way to build one.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.WPF.Controls.CAN.Controls.SignalSelection;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class FocusSignalRequestMessage : ValueChangedMessage<SelectedSignalViewModel>
    {
        private FocusSignalRequestMessage(SelectedSignalViewModel selectedSignalViewModel) : base(selectedSignalViewModel) { }

        public static FocusSignalRequestMessage Create(SelectedSignalViewModel selectedSignalViewModel) => new(selectedSignalViewModel);
    }
}
