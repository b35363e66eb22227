using System.Collections.Generic;
using System.ComponentModel;
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A named group of channels in the channel organiser, which can be expanded or collapsed and
    /// is hidden when a search matches none of it.
    /// </summary>
    public class ChannelGroup : INotifyPropertyChanged
    {
        private bool expanded = true;
        private bool hidden;

        public ChannelGroup(string groupName, List<ChannelItemContainer> channels)
        {
            GroupName = groupName;
            Channels = channels;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string GroupName { get; }

        public List<ChannelItemContainer> Channels { get; }

        /// <summary>The master group this group belongs to; set by the master group.</summary>
        public MasterChannelGroup Parent { get; set; }

        public bool Expanded
        {
            get => expanded;
            set
            {
                if (expanded != value)
                {
                    expanded = value;
                    PropertyChanged.Raise(this, nameof(Expanded));
                    Parent?.RefreshAllGroupsCollapsedStatus();
                }
            }
        }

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
