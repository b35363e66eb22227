using System;
using System.Windows;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Asks a view (through the messenger) to show a message box; Callback receives the button
    /// the user chose. Null properties leave the view's defaults.
    /// </summary>
    public partial class MessageBoxMessage
    {
        public MessageBoxMessage(Action<MessageBoxResult> callback)
        {
            Callback = callback;
        }

        public Action<MessageBoxResult> Callback { get; }

        public string Text { get; set; }

        public string Title { get; set; }

        public MessageBoxButton? Buttons { get; set; }

        public MessageBoxImage? Image { get; set; }

        /// <summary>The button chosen when the user just confirms (Enter).</summary>
        public MessageBoxResult? DefaultResult { get; set; }

        public object OKButtonContent { get; set; }

        public object CancelButtonContent { get; set; }

        public object YesButtonContent { get; set; }

        public object NoButtonContent { get; set; }

        /// <summary>Whether the box shows its close button; null leaves the view's default.</summary>
        public Visibility? CloseButtonVisibility { get; set; }

        /// <summary>Seconds before the box closes by itself; 0 keeps it until answered.</summary>
        public double Timeout { get; set; }
    }
}
