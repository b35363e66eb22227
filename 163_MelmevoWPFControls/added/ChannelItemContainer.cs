using System.ComponentModel;
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// One channel shown in the channel organiser, hidden when a search does not match it.
    /// </summary>
    public class ChannelItemContainer : INotifyPropertyChanged
    {
        private bool hidden;

        public ChannelItemContainer(IChannelOrganiserItem channelItem)
        {
            ChannelItem = channelItem;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IChannelOrganiserItem ChannelItem { get; }

        public bool Hidden
        {
            get => hidden;
            set
            {
                if (hidden != value)
                {
                    hidden = value;
                    PropertyChanged.Raise(this, nameof(Hidden));
                }
            }
        }
    }
}
