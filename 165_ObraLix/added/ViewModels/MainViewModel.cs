using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ObraLix.Messages;

namespace ObraLix.ViewModels
{
    /// <summary>
    /// View model of the main window: the status line that the update steps write to.
    /// </summary>
    internal class MainViewModel : ViewModelBase
    {
        private string statusText = string.Empty;

        public string StatusText
        {
            get => statusText;
            private set => Set(ref statusText, value);
        }

        internal void SetStatusText(string text)
        {
            StatusText = text;
            Messenger.Default.Send(new StatusTextMessage(text));
        }
    }
}
