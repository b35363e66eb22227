/*
 * Holds one channel's smoothing level and runs an edit, commit and rollback cycle on it.
 * StartEditing stores the current level, Commit compares the level against it to set the requery
 * and redraw flags, and RollBack restores it. The filter is built lazily from the level and
 * dropped by SessionInitiated. That call also decides whether the channel needs smoothing for the
 * new session, and SessionLoadCompleteOrAborted clears that flag.
 */
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    [DataContract]
    public partial class ChannelSmoothingInfo : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Only the channel and the smoothing level are data members, so only these two fields are
        /// serialized.
        /// </summary>
        [DataMember]
        private ChannelInfo channel;
        [DataMember]
        private int smoothLevel;

        /// <summary>
        /// This is the level saved by StartEditing or by the last Commit. SmoothLevelChanged and
        /// Commit compare against it.
        /// </summary>
        private int oldSmoothLevel;

        private WindowsmoothFilter filter;

        private bool isHidden;

        public ChannelSmoothingInfo(ChannelInfo channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// The copy takes only the channel and the level. The hidden flag, the saved level and the
        /// filter start at their defaults in the copy.
        /// </summary>
        public object Clone()
        {
            var result = new ChannelSmoothingInfo(channel)
            {
                smoothLevel = smoothLevel
            };

            return result;
        }

        public ChannelInfo Channel
        {
            get
            {
                return channel;
            }
        }

        public int SmoothLevel
        {
            get
            {
                return smoothLevel;
            }
            set
            {
                if (smoothLevel != value)
                {
                    smoothLevel = value;
                    PropertyChanged.Raise(this, nameof(SmoothLevel));
                }
            }
        }

        public bool IsHidden
        {
            get
            {
                return isHidden;
            }

            set
            {
                if (isHidden != value)
                {
                    isHidden = value;
                    PropertyChanged.Raise(this, nameof(IsHidden));
                }
            }
        }

        public bool SmoothLevelChanged
        {
            get
            {
                return oldSmoothLevel != smoothLevel;
            }
        }

        internal WindowsmoothFilter Filter
        {
            get
            {
                // A level of 0 leaves the filter null. Once built, the filter keeps the level it
                // was built with until SessionInitiated sets the field back to null.
                if (filter == null && smoothLevel != 0)
                {
                    filter = new WindowsmoothFilter(smoothLevel);
                }

                return filter;
            }
        }

        internal bool RequireChannelRequery { get; set; }

        internal bool RequiresSmoothingCalculationForCurrentSession { get; private set; }

        internal void SessionInitiated(SessionBase session, PluginViewModelBase plugin)
        {
            // Smoothing is needed when the plugin is online, or when the session has not replaced
            // this channel under the plugin's content ID.
            RequiresSmoothingCalculationForCurrentSession = plugin.IsInOnlineMode || !session.HasReplacedChannel(plugin.ContentID, Channel.Channel);
            filter = null;
        }

        internal void SessionLoadCompleteOrAborted()
        {
            RequiresSmoothingCalculationForCurrentSession = false;
        }

        internal bool RequireReDraw { get; set; }

        internal void StartEditing()
        {
            oldSmoothLevel = smoothLevel;
        }

        internal void Commit()
        {
            // For example, StartEditing at level 3, then SmoothLevel set to 5: Commit sets requery
            // to true, and SmoothLevelChanged reads false afterwards.
            RequireChannelRequery = oldSmoothLevel != smoothLevel;
            if (RequireChannelRequery)
            {
                // Only latitude and longitude channels set the redraw flag. Nothing here clears
                // the flag back to false.
                if (channel.StandardChannel == VBoxChannel.Latitude || channel.StandardChannel == VBoxChannel.Longitude)
                {
                    RequireReDraw = true;
                }
            }

            oldSmoothLevel = smoothLevel;
        }

        internal void RollBack()
        {
            // This goes through the setter, so PropertyChanged fires only when the level really
            // changes back.
            SmoothLevel = oldSmoothLevel;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
