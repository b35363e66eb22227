using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A channel (name and units) the user can tick, optionally renamed through AlternateName.
    /// A ChannelSelections list listens to its selection through SelectionChanged.
    /// </summary>
    [DataContract]
    public class ChannelSelection : INotifyPropertyChanged
    {
        private bool selected;
        private string alternateName;
        private string name;

        public ChannelSelection(string name, string units, bool isNewChannel = false)
        {
            this.name = name;
            Units = units;
            IsNewChannel = isNewChannel;
        }

        /// <summary>A standard VBOX channel, named after its enum member.</summary>
        public ChannelSelection(Melmevo.DataSource.VBoxChannel standardChannel)
            : this(standardChannel.ToString(), string.Empty)
        {
            StandardChannel = standardChannel;
        }

        /// <summary>No channel chosen.</summary>
        public static ChannelSelection None { get; } = new ChannelSelection(string.Empty, string.Empty);

        /// <summary>Whether this is the "no channel" entry.</summary>
        public bool IsNone => ReferenceEquals(this, None);

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        [DataMember]
        public string Units { get; set; }

        /// <summary>The standard channel this entry stands for; None for a CAN (additional) channel.</summary>
        [DataMember]
        public Melmevo.DataSource.VBoxChannel StandardChannel { get; set; }

        /// <summary>Whether this entry is a standard VBOX channel rather than a CAN channel.</summary>
        public bool IsStandard => StandardChannel != Melmevo.DataSource.VBoxChannel.None;

        /// <summary>A channel the user is creating rather than one that exists.</summary>
        public bool IsNewChannel { get; }

        [DataMember]
        public bool Selected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged(nameof(Selected));
                    SelectionChanged?.Invoke(this);
                }
            }
        }

        /// <summary>The name the channel is given in the output; empty keeps Name.</summary>
        [DataMember]
        public string AlternateName
        {
            get => alternateName;
            set
            {
                if (alternateName != value)
                {
                    alternateName = value;
                    OnPropertyChanged(nameof(AlternateName));
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <summary>The alternate name when one is given, else the name.</summary>
        public string DisplayName => string.IsNullOrEmpty(AlternateName) ? Name : AlternateName;

        /// <summary>The name the channel takes in the output: the display name.</summary>
        public string EffectiveName => DisplayName;

        /// <summary>Whether this channel is to be given an alternate name when selected.</summary>
        [DataMember]
        public bool RequireAlternateName { get; set; }

        /// <summary>The name callers of the plug-ins use for RequireAlternateName.</summary>
        public bool MustAcceptAlternateName => RequireAlternateName;

        public bool AllowRenamingOfAdditionalChannels { get; set; }

        /// <summary>Restored from saved settings rather than chosen in this session.</summary>
        [DataMember]
        public bool IsComingFromPersistence { get; set; }

        /// <summary>1-based position in its list.</summary>
        public int SerialNo { get; set; }

        /// <summary>Id of the channel group the channel belongs to (0 for none).</summary>
        [DataMember]
        public int ChannelGroup { get; set; }

        /// <summary>Called with this channel when Selected changes.</summary>
        internal Action<ChannelSelection> SelectionChanged { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
