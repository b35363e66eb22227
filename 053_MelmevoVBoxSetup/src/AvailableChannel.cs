/*
 * Wraps one selectable channel of any of several kinds, held as a plain object, together with its
 * index, serial number and unit details. ToString, Category and the two Set...Usage methods all
 * dispatch on the runtime type of Channel, with the RecordId, VBoxApiChannelBase and ushort tuple
 * standing for an API channel. The static helpers convert between an AvailableChannel, a
 * ChannelInfo_t and a single int that packs the module id above the low byte and the index in it,
 * and remap that int through a module mapping list.
 */
using System.Linq;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    public partial class AvailableChannel : BasePropertyChanged
    {
        /// <summary>
        /// Index 255 marks the not-used entry: OutputConfigureName shows the logging-state text for
        /// it instead of the channel name.
        /// </summary>
        public readonly byte Index;
        /// <summary>
        /// Typed as object; the members below recognise CanModuleChannel, StandardChannel,
        /// InternalAnalogueToDigitalChannel, ExternalOutputChannel and the API tuple, and anything
        /// else, such as the string in NotUsed, takes their fallback path.
        /// </summary>
        public readonly object Channel;
        public readonly bool IsBeingSentOverSerial;
        public readonly int SerialNumber;
        public readonly short UnitType;
        public readonly byte SubType;

        public AvailableChannel(byte index, object channel, bool isBeingSentOverSerial, int serialnumber, short unittype = 0, byte subtype = 0)
        {
            Index = index;
            Channel = channel;
            IsBeingSentOverSerial = isBeingSentOverSerial;
            SerialNumber = serialnumber;
            UnitType = unittype;
            SubType = subtype;
        }

        /// <summary>
        /// Shared entry with index 255 and text "---"; because its Channel is not an API tuple,
        /// GetChannel_tFromAvailableChannel turns it into module 0, index 255.
        /// </summary>
        public static AvailableChannel NotUsed = new AvailableChannel(255, "---", false, 0, 0, 0);

        public string OutputConfigureName
        {
            get
            {
                return Index != 255 ? ToString() : Properties.BaseModulesResources.LoggingState;
            }
        }
       
        public override string ToString()
        {
            var canModuleChannel = Channel as CanModuleChannel;
            if (canModuleChannel != null)
            {
                return canModuleChannel.Name;
            }

            var channel = Channel as StandardChannel;
            if (channel != null)
            {
                return channel.Name;
            }

            var internalAnalogueToDigitalChannel = Channel as InternalAnalogueToDigitalChannel;
            if (internalAnalogueToDigitalChannel != null)
            {
                return internalAnalogueToDigitalChannel.Name;
            }

            if (Channel is ExternalOutputChannel externalOutputChannel)
            {
                return externalOutputChannel.LocalisedString(false);
            }

            if (Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> apiChannel)
            {
                return apiChannel.Item2.Name;
            }

            // Any other object, such as the "---" string of NotUsed, shows its own text; a null
            // Channel would throw here.
            return Channel.ToString();
        }

        public string Category
        {
            get
            {
                if (Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> apiChannel)
                {
                    // Built-in modules are described from the RecordId and the ushort in Item3
                    // alone, while external modules also get the serial number appended.
                    return apiChannel.Item1.IsExternalModule() ? ApiChannelWithSerialNumber(apiChannel, SerialNumber) : apiChannel.Item1.GetDescription(apiChannel.Item3);
                }

                var channelAsString = Channel as string;

                return channelAsString != null && string.Equals(channelAsString, Properties.BaseModulesResources.LoggingState) ? BaseModulesResources.Logging : BaseModulesResources.NotUsed;
            }
        }

        public static string ApiChannelWithSerialNumber((RecordId recordId, VBoxApiChannelBase vBoxApiChannelBase, ushort channelIndex) channel, int serialNumber)
        {
            return ApiChannelWithSerialNumber(channel.recordId.GetDescription(channel.channelIndex), serialNumber);
        }

        public static string ApiChannelWithSerialNumber(string moduleDescription, int serialNumber)
        {
            // Three spaces separate the parts, e.g. description "M" and serial 42 give "M   #42".
            return $"{moduleDescription}   #{serialNumber}";
        }

        /// <summary>
        /// Stores the pass-through slot on the wrapped channel itself; only CAN module, internal
        /// analogue-to-digital and API channels take it, and any other kind is left unchanged
        /// without error.
        /// </summary>
        internal void SetCanPassThroughUsage(CanPassThroughUsage slot)
        {
            var canModuleChannel = Channel as CanModuleChannel;
            if (canModuleChannel != null)
            {
                canModuleChannel.CanPassThroughUsage = slot;
                return;
            }
            
            var internalAnalogueToDigitalChannel = Channel as InternalAnalogueToDigitalChannel;
            if (internalAnalogueToDigitalChannel != null)
            {
                internalAnalogueToDigitalChannel.CanPassThroughUsage = slot;
                return;
            }

            if (Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> apiChannel)
            {
                apiChannel.Item2.CanPassThroughUsage = slot;
            }
        }

        /// <summary>
        /// Only CAN module and API channels take the advanced-logging slot; every other kind is
        /// left unchanged.
        /// </summary>
        internal void SetAdvancedLoggingUsage(AdvancedLoggingUsage slot)
        {
            var canModuleChannel = Channel as CanModuleChannel;
            if (canModuleChannel != null)
            {
                canModuleChannel.AdvancedLoggingUsage = slot;
                return;
            }

            if (Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> apiChannel)
            {
                apiChannel.Item2.AdvancedLoggingUsage = slot;
            }
        }

        public static ChannelInfo_t GetChannel_tFromAvailableChannel(AvailableChannel availableChannel)
        {
            // A null entry and any non-API channel, NotUsed included, fall through to module 0
            // with index 255.
            if (availableChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> apiChannel)
            {
                return new ChannelInfo_t() { ModuleId = apiChannel.Item1, Index = apiChannel.Item2.Index };
            }
            return new ChannelInfo_t() { ModuleId = (RecordId)0, Index = 255 };
        }

        public static AvailableChannel GetAvailableChannelFromChannelInfo_t(ObservableCollection<AvailableChannel> availableChannels, ChannelInfo_t channelInfo_t)
        {
            var availableChannelsArray = availableChannels.ToArray();
            // The first entry is the default when nothing matches, so an empty collection makes
            // this indexing throw; when several entries match, the loop keeps the last one.
            var retval = availableChannelsArray[0];

            foreach (var ac in availableChannelsArray.Where(ac => ac.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> apiChannel && apiChannel.Item1 == channelInfo_t.ModuleId && apiChannel.Item2.Index == channelInfo_t.Index))
            {
                retval = ac;
            }

            return retval;
        }

        public static int GetRcfChannelIndexFromChannel_t(ChannelInfo_t channel)
        {
            // E.g. module 3 with index 5 gives 0x0305, which is 773.
            return (((int)channel.ModuleId) << 8) | channel.Index;
        }

        public static ChannelInfo_t GetChannel_tFromRcfChannelIndex(int channel)
        {
            // Reverses the packing, so 0x0305 gives module 3 and index 5; only bits 8 to 15
            // survive the byte cast, so module ids above 255 do not round-trip.
            return new ChannelInfo_t() { ModuleId = (RecordId)(byte)(channel >> 8), Index = (byte)channel };
        }

        internal static int GetMappedChannel(int channel, List<Tuple<int, int>> channelMapping)
        {
            // Mappings are matched on everything above the low byte, and only the first match is
            // used, so a later duplicate for the same module never applies; with no match the
            // value passes through unchanged.
            foreach (var cm in channelMapping.Where(i => i.Item1 == (channel >> 8)))
            {
                // A target with a zero low byte or above 0xFF is a full channel value and is
                // returned as-is, e.g. target 0x0100 gives 0x0100; otherwise the old index is kept,
                // e.g. 0x0305 with target 4 gives 0x0405.
                return (byte)cm.Item2 == 0 || cm.Item2 > 0xFF ? cm.Item2 : (cm.Item2 << 8) | (byte)channel;
            }

            return channel;
        }
    }
}
