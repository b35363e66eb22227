using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// A Static class which provides basic extension methods that can be applied to instances of <see cref="VbbFile.ChannelDefinition"/>.
    /// </summary>
    public static class ChannelDefinitionExtension
    {
        /// <summary>
        /// Three lookups built once in the static constructor and only read afterwards, so they are
        /// never mutated after type initialisation.
        /// </summary>
        private static Dictionary<ushort, VBoxChannel> StandardChannelForIds = new Dictionary<ushort, VBoxChannel>();
        private static Dictionary<string, VBoxChannel> StandardChannelForKey = new Dictionary<string, VBoxChannel>();
        private static Dictionary<VBoxChannel, string> KeyForStandardChannel = new Dictionary<VBoxChannel, string>();

        /// <summary>
        /// Reserved key for the time channel; it is also the key that maps back from
        /// VBoxChannel.Time.
        /// </summary>
        internal const string Timekey = "time";

        static ChannelDefinitionExtension()
        {
            // File channel ids that map straight to a standard channel; each id's decimal string
            // also becomes that channel's key in the file.
            StandardChannelForIds.Add(260, (VBoxChannel)16L);
            StandardChannelForIds.Add(256, (VBoxChannel)1L);
            StandardChannelForIds.Add(262, (VBoxChannel)64L);
            StandardChannelForIds.Add(284, (VBoxChannel)268435456L);
            StandardChannelForIds.Add(261, (VBoxChannel)32L);
            StandardChannelForIds.Add(258, (VBoxChannel)4L);
            StandardChannelForIds.Add(259, (VBoxChannel)8L);
            StandardChannelForIds.Add(263, (VBoxChannel)128L);
            StandardChannelForIds.Add(280, (VBoxChannel)16777216L);
            StandardChannelForIds.Add(279, (VBoxChannel)8388608L);
            StandardChannelForIds.Add(273, (VBoxChannel)131072L);
            StandardChannelForIds.Add(272, (VBoxChannel)65536L);
            StandardChannelForIds.Add(10240, (VBoxChannel)288230376151711744L);

            // Id-based keys go in first so those channels are written back to the file by numeric
            // id rather than by enum name.
            foreach (KeyValuePair<ushort, VBoxChannel> id in StandardChannelForIds)
            {
                StandardChannelForKey.Add(id.Key.ToString(), id.Value);
                KeyForStandardChannel.Add(id.Value, id.Key.ToString());
            }

            // Time has no numeric id, so it is keyed by the reserved word instead of its enum
            // name.
            StandardChannelForKey.Add(Timekey, VBoxChannel.Time);
            KeyForStandardChannel.Add(VBoxChannel.Time, Timekey);

            foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
            {
                // This enum value is deliberately left out of both key maps, so looking it up by
                // name yields None and its key falls back to ToString.
                if ((long)channel == 2048L)
                    continue;

                // Channels already keyed by id or by the time word keep that key; adding them
                // again would throw on the duplicate key.
                if (KeyForStandardChannel.ContainsKey(channel))
                {
                    continue;
                }

                // Every remaining enum value is keyed by its own name, so names round-trip through
                // both maps.
                KeyForStandardChannel.Add(channel, channel.ToString());
                StandardChannelForKey.Add(channel.ToString(), channel);
            }
        }

        /// <summary>
        /// Determines whether a <see cref="VbbFile.ChannelDefinition"/> represents GPS or Non-GPS data.
        /// </summary>
        /// <param name="definition">The <see cref="VbbFile.ChannelDefinition"/> that is the subject of the test.</param>
        /// <returns>true if <see cref="VbbFile.ChannelDefinition"/> represents GPS data; false otherwise.</returns>
        public static bool IsGpsGroup(this VbbFile.ChannelDefinition definition) => definition.GroupId == VbbFile.GpsGroupIdentifier;

        /// <summary>
        /// Gets the <see cref="VBoxChannel"/> identifier for the channel definition if it represents a standard channel.
        /// </summary>
        /// <param name="definition">The <see cref="VbbFile.ChannelDefinition"/> that is the subject of the methdod.</param>
        /// <returns>The <see cref="VBoxChannel"/> identifier if the channel is a standard channel; VBoxChannel.None otherwise.</returns>
        internal static VBoxChannel GetStandardChannelIfApplicable(this VbbFile.ChannelDefinition definition)
        {
            // The numeric id takes precedence; the text key is only consulted when the id is not a
            // known standard id.
            if (StandardChannelForIds.ContainsKey(definition.Id))
                return StandardChannelForIds[definition.Id];
            else if (StandardChannelForKey.ContainsKey(definition.Key))
                return StandardChannelForKey[definition.Key];

            return VBoxChannel.None;
        }

        /// <summary>
        /// Gets the <see cref="VBoxChannel"/> identifier for the channel key if it represents a standard channel.
        /// </summary>
        /// <param name="channelstring">The channel key that is the subject of the methdod.</param>
        /// <returns>The <see cref="VBoxChannel"/> identifier if the channel is a standard channel; VBoxChannel.None otherwise.</returns>
        public static VBoxChannel GetStandardChannelIfApplicable(string channelstring)
        {
            // Lookup is case-sensitive and exact, so a key carrying a context suffix maps to None.
            if (StandardChannelForKey.ContainsKey(channelstring))
            {
                return StandardChannelForKey[channelstring];
            }

            return VBoxChannel.None;
        }

        /// <summary>
        /// Gets the channel key used in a VBox Being file to represent the channel.
        /// </summary>
        /// <param name="channel">The <see cref="VBoxChannel"/> that is the subject of the methdod.</param>
        /// <returns>The <see cref="VBoxChannel"/> string key used in a VBox Being file to represent the channel.</returns>
        internal static string GetVbbChannelKey(this VBoxChannel channel)
        {
            // Falls back to the enum name for values with no entry, such as the excluded one.
            if (KeyForStandardChannel.ContainsKey(channel))
            {
                return KeyForStandardChannel[channel];
            }

            return channel.ToString();
        }

        /// <summary>
        /// Determines whether a definition is the same as another channel.
        /// </summary>
        /// <param name="definition">The <see cref="VbbFile.ChannelDefinition"/> that is the subject of the test.</param>
        /// <param name="channel">The <see cref="MelmevoChannel"/> definition to test against.</param>
        /// <returns>true if the definition is the same as the <see cref="MelmevoChannel"/> definition; false otherwise.</returns>
        internal static bool SameAs(this VbbFile.ChannelDefinition definition, MelmevoChannel channel)
        {
            // Standard channels are matched on the definition's numeric id and custom channels on
            // its key, both ignoring case; a channel that carries a group id must also be in the
            // same group.
            return (((channel.GetVbbChannelKey()?.Equals(definition?.Id.ToString(), StringComparison.CurrentCultureIgnoreCase) == true) && (channel.StandardChannel != VBoxChannel.None)) ||
                     ((channel.GetVbbChannelKey()?.Equals(definition?.Key.ToString(), StringComparison.CurrentCultureIgnoreCase) == true) && (channel.StandardChannel == VBoxChannel.None))) &&
                     (!(channel is VbbMelmevoChannel melmevoChannel) || (melmevoChannel.GroupId == definition.GroupId));
        }

        /// <summary>
        /// Gets the original channel key as either the standard channel id or an id string representation.
        /// </summary>
        /// <param name="definition">The <see cref="VbbFile.ChannelDefinition"/> that is the subject of the methdod.</param>
        /// <returns>A string representing the channel.</returns>
        internal static string GetKeyOrIdBasedOnChannelType(this VbbFile.ChannelDefinition definition)
        {
            VBoxChannel standardChannel = definition.GetStandardChannelIfApplicable();

            // Standard channels report their canonical key (id string or time word), not the raw
            // key stored in the file.
            if (standardChannel != VBoxChannel.None)
                return standardChannel.GetVbbChannelKey();

            return definition.Key;
        }

        /// <summary>
        /// Converts a VBB <see cref="VbbFile.ChannelDefinition"/> to a <see cref="MelmevoChannel"/>
        /// </summary>
        /// <param name="vbbChannelDefinition">The VBB file channel definition to convert to a chart definition</param>
        /// <param name="removeContextSuffix">when true, any "Context specific" flag in the file is removed if the channel is standard</param>
        public static MelmevoChannel ToMelmevoChannel(this VbbFile.ChannelDefinition vbbChannelDefinition, bool removeContextSuffix = false)
        {
            if (vbbChannelDefinition == null)
                return null;

            string key = vbbChannelDefinition.Key;

            VBoxChannel standardChannel = VBoxChannel.None;

            // Without suffix removal the standard channel stays None, so even a standard channel
            // becomes a custom channel named by its full key.
            if (removeContextSuffix)
            {
                // The replaced-channel marker is checked first; if both markers are present only
                // the text before this one is kept.
                if (key.Contains("_|_ReplacedChannel_|_"))
                {
                    key = key.Split(new string[] { "_|_ReplacedChannel_|_" }, StringSplitOptions.None)[0];
                }
                else if (key.Contains("_|_ContextSpecificChannel_|_"))
                {
                    key = key.Split(new string[] { "_|_ContextSpecificChannel_|_" }, StringSplitOptions.None)[0];
                }

                // Only the part before the marker is looked up, so a suffixed standard channel
                // resolves to its base channel.
                standardChannel = GetStandardChannelIfApplicable(key);
            }

            // Standard channels get an empty name and are identified by enum value alone; custom
            // channels are identified by key.
            VbbMelmevoChannel channel = new VbbMelmevoChannel(standardChannel, standardChannel == VBoxChannel.None ? key : string.Empty,
                                                            vbbChannelDefinition.Units, (int)vbbChannelDefinition.GroupId, string.Empty);

            return channel;
        }
    }
}
