/*
 * Forwards a WPF selection change, carrying the original SelectionChangedEventArgs as the value so
 * receivers see its added and removed items.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class ExplorerSelectionChangedMessage : ValueChangedMessage<SelectionChangedEventArgs>
    {
        private ExplorerSelectionChangedMessage(SelectionChangedEventArgs value)
            : base(value)
        {
        }

        public static ExplorerSelectionChangedMessage Create(SelectionChangedEventArgs selectionChangedEventArgs) => new(selectionChangedEventArgs);
    }
}
