/*
 * Wraps either a channel or a gate so both can appear in the same channel drop-down and organiser
 * lists, with the channel taking precedence whenever it is set. Display text, key, search text and
 * grouping come from the channel, and fall back to the gate's caption and fixed gate grouping when
 * there is no channel. Equality, hashing and sort order follow the same channel-first rule. Only
 * the channel and gate fields take part in data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

using static Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    [DataContract]
    public class ChannelOrGate : IComparable<ChannelOrGate>, IChannelDropDownItem, IChannelOrganiserItem
    {
        /// <summary>
        /// When channel is null the item stands for the gate held in the next field.
        /// </summary>
        [DataMember]
        private ChannelInfo channel;
        [DataMember]
        private GateSettings gate;

        private int? customGroupOrder;

        /// <summary>
        /// The gate defaults to null, so passing only a channel gives a plain channel item.
        /// </summary>
        public ChannelOrGate(ChannelInfo channel, GateSettings gate = null)
        {
            this.channel = channel;
            this.gate = gate;
        }

        public ChannelInfo Channel
        {
            get { return channel; }
        }

        public GateSettings Gate
        {
            get { return gate; }
        }


        /// <summary>
        /// String description of the item that can be used for display purposes.
        /// </summary>
        public string Description
        {
            get
            {
                // A null channel means the item is a gate, so gate must then be set for this to
                // return a caption.
                if (channel == null)
                {
                    return gate.Caption;
                }
                else
                {
                    return channel.Caption;
                }
            }
        }

        /// <summary>
        /// A unique identifier for the key. This may not be suitable for display purposes but it must uniquely identify the item.
        /// </summary>
        public string Key
        {
            get
            {
                if (channel == null)
                {
                    return gate.Caption;
                }
                else
                {
                    // The key uses the caption without units, whereas Description uses the
                    // channel's full Caption.
                    return channel.CaptionWithoutUnits;
                }
            }
        }

        public List<string> SearchTexts
        {
            get
            {
                return new List<string>() { Description };
            }
        }

        /// <summary>
        /// Gate items report group order 0 and master group order 255, and use GateCaption as both
        /// captions, so all gates share one group placed after any master group ordered below 255.
        /// </summary>
        public int GroupSortOrder
        {
            get
            {
                if (channel != null)
                {
                    return channel.GroupSortOrder;
                }
                return 0;
            }
        }

        public string GroupCaption
        {
            get
            {
                if (channel != null)
                {
                    return channel.GroupCaption;
                }
                return GateCaption;
            }
        }

        public int MasterGroupSortOrder
        {
            get
            {
                if (channel != null)
                {
                    return channel.MasterGroupSortOrder;
                }
                return 255;
            }
        }

        public string MasterGroupCaption
        {
            get
            {
                if (channel != null)
                {
                    return channel.MasterGroupCaption;
                }
                return GateCaption;
            }
        }

        /// <summary>
        /// Cannot override channel Equal behaviour so there need a way to identify if it is a channel / Gate
        /// </summary>
        /// <returns>true if the Object is a channel</returns>
        public bool IsChannel()
        {
            // An empty ChannelInfo counts as not a channel here, although Description and Key
            // still read its captions.
            return Channel != null && !Channel.IsEmpty;
        }

        /// <summary>
        /// The hash follows the same field that Equals compares first, so items with equal channels
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (channel != null)
            {
                return channel.GetHashCode();
            }
            if (gate != null)
            {
                return gate.GetHashCode();
            }

            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ChannelOrGate cog = obj as ChannelOrGate;

            if (cog != null)
            {
                // Items are compared by channel when both have one, otherwise by gate when both
                // have one; a channel item against a gate item, or two items with neither, fall
                // back to reference equality.
                if (channel != null && cog.channel != null)
                {
                    return this.channel.Equals(cog.channel);
                }

                if (gate != null && cog.gate != null)
                {
                    return this.gate.Equals(cog.gate);
                }
            }

            return base.Equals(obj);
        }

        public int CompareTo(ChannelOrGate other)
        {
            // A channel whose StandardChannel2 is RMSMultGPS sorts first, with this item checked
            // before other; then channels sort before gates; then Description is compared as text,
            // with null read as empty. For example, a channel "Speed" against a gate "Lap" returns
            // -1 from the channel check before any text comparison.
            if (channel != null && channel.StandardChannel2 == VBoxChannel2.RMSMultGPS)
            {
                return -1;
            }
            if (other.channel != null && other.channel.StandardChannel2 == VBoxChannel2.RMSMultGPS)
            {
                return 1;
            }

            if (channel != null && other.channel == null)
            {
                return -1;
            }
            if (channel == null && other.channel != null)
            {
                return 1;
            }

            return (Description == null ? string.Empty : Description).CompareTo((other.Description == null ? string.Empty : other.Description));
        }
    }
}
