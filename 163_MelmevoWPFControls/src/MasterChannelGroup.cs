/*
 * Holds a named list of ChannelGroup objects and notifies bindings through PropertyChanged. The
 * constructor makes this object the Parent of each group. RefreshAllGroupsCollapsedStatus tells
 * bindings to re-read BackgroundBrush, which is computed from every group's Expanded flag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls
{
    public class MasterChannelGroup : INotifyPropertyChanged
    {
        private string masterChannelGroupName;
        private List<ChannelGroup> groups;
        private bool hidden;

        internal MasterChannelGroup(string masterChannelGroupName, List<ChannelGroup> groups)
        {
            this.masterChannelGroupName = masterChannelGroupName;
            this.groups = groups;
            // Groups may be null here; BackgroundBrush treats that as an empty list.
            this.groups?.ForEach(c => c.Parent = this);
        }

        public bool Hidden
        {
            get => hidden;
            set
            {
                // Assigning the same value raises no notification.
                if (hidden != value)
                {
                    hidden = value;
                    PropertyChanged.Raise(this, "Hidden");
                }
            }
        }

        public Brush BackgroundBrush
        {
            get
            {
                // The grey brush shows when no group is expanded; an empty list also counts,
                // because All is true on an empty sequence. A new grey brush is built on each
                // read.
                return (groups == null || groups.All(c => !c.Expanded)) ? new SolidColorBrush(Color.FromArgb(255, 175, 171, 171)) : Brushes.Transparent;
            }            
        }

        internal void RefreshAllGroupsCollapsedStatus()
        {
            // BackgroundBrush has no setter, so this is the only way bindings learn that its
            // computed value may differ.
            PropertyChanged.Raise(this, "BackgroundBrush");
        }

        public List<ChannelGroup> Groups => groups;
        public string MasterChannelGroupName => masterChannelGroupName;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
