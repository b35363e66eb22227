/*
 * Holds the editable list of CAN pass-through slots and keeps it in step with packed settings
 * arrays. Each slot pairs a CAN identifier with up to two source channels and an in-use flag. One
 * constructor builds the slots from tuples through SetChannels. The other decodes an enable mask,
 * an identifier array and a channel-index array. UpdateEeprom writes every slot back into those
 * arrays. PropertyHasChanged handles one changed property: it updates a single array entry and
 * moves the per-slot usage bits on the source channels. Bit 31 of a stored identifier marks an
 * extended frame, slot i owns bit i of the enable mask and usage flags, and channel index 255
 * means no source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.Utilities;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    // Note: When edits happen the PropertyHasChanged() method must be called
    public class CanPassThrough : BasePropertyChanged
    {
        #region Public Methods

        /// <summary>
        /// Slots are matched to data by position. When the collection is empty, every entry is
        /// appended as a new CanPassThroughChannel. When it already holds data.Length slots, each
        /// one is updated in place instead.
        /// </summary>
        public void SetChannels((uint Identifier, bool IsUsed, AvailableChannel Channel0, AvailableChannel Channel1)[] data, IStandardChannels standardChannels = null, Func<CanBusType, bool> isInUseEnabled = null)
        {
            for (var i = 0; i < data.Length; i++)
            {
                if (Channels.Count < data.Length)
                {
                    // Slot is new
                    Channels.Add(new CanPassThroughChannel(standardChannels, data[i].Identifier, data[i].IsUsed, data[i].Channel0, data[i].Channel1, isInUseEnabled));
                }
                else
                {
                    // Slot exists already
                    Channels[i].IsExtended = (data[i].Identifier & 0x7FFFFFFF) != data[i].Identifier;
                    // Bit 31 of the incoming identifier carries the extended flag set just above
                    // and is masked off here. For example, 0x80000123 gives IsExtended true and
                    // Identifier 0x123.
                    Channels[i].Identifier = data[i].Identifier & (~0x80000000);
                    Channels[i].IsInUse = data[i].IsUsed;
                    // A null source becomes AvailableChannel.NotUsed instead of staying null.
                    Channels[i].Channel0 = data[i].Channel0 ?? AvailableChannel.NotUsed;
                    Channels[i].Channel1 = data[i].Channel1 ?? AvailableChannel.NotUsed;
                }
            }
            // value holds the usage bit of the current slot: 1 for slot 0, 2 for slot 1, 4 for
            // slot 2, and so on.
            int value = 1;

            foreach (var channel in Channels)
            {
                if (channel.IsInUse)
                {
                    channel.Channel0?.SetCanPassThroughUsage((CanPassThroughUsage)value);
                    channel.Channel1?.SetCanPassThroughUsage((CanPassThroughUsage)value);
                }
                // The shift runs for every slot, used or not, so the bit always matches the slot's
                // position.
                value <<= 1;
            }
        }

        /// <summary>
        /// Builds the slots from tuples; Channels starts empty here, so SetChannels appends one
        /// slot per element.
        /// </summary>
        public CanPassThrough(IStandardChannels standardChannels, Action checkLogEnabledStatus, Func<CanBusType, bool> isInUseEnabled, (uint Identifier, bool IsUsed, AvailableChannel Channel0, AvailableChannel Channel1)[] data)
        {
            SetChannels(data, standardChannels, isInUseEnabled);
            // Only slots that exist at this point get the handler, and it reacts only to IsInUse.
            // Unlike the other constructor, it does not set IsModified.
            Channels.ForEach(c => c.PropertyChanged += (s, e) =>
                                                       {
                                                           if (string.Equals(e.PropertyName, "IsInUse"))
                                                           {
                                                               checkLogEnabledStatus();
                                                           }
                                                       });
            DeselectAll = new MelmevoCommand(ExecuteDeselectAll, CanDeselectAll);
            SelectAll = new MelmevoCommand(ExecuteSelectAll, CanSelectAll);
            // Reset last so that a newly built object reports no edits.
            IsModified = false;
        }

        /// <summary>
        /// Decodes stored settings. canPassThroughEnable is a bit mask over slots,
        /// canPassThroughIdentifier holds identifiers with bit 31 as the extended flag, and
        /// canPassThroughChannels holds two channel indices per slot, translated through
        /// channelMapping before lookup.
        /// </summary>
        public CanPassThrough(IStandardChannels standardChannels, Action checkLogEnabledStatus, Func<CanBusType, bool> isInUseEnabled, uint canPassThroughEnable, uint[] canPassThroughIdentifier, CanPassThroughChannelsDefinition[] canPassThroughChannels,
            List<Tuple<int, int>> channelMapping)
        {
            // Both arrays are read with the same index, so a length mismatch is rejected before
            // any slot is created.
            if (canPassThroughIdentifier.Length != canPassThroughChannels.Length)
            {
                throw new ArgumentException("CanPassThrough constructor error, length of canPassThroughIdentifier does not equal length of canPassThroughChannels");
            }

            // Incomming uint channel index -> new index (maybe accounting for the channel being removed)
            for (int i = 0; i < canPassThroughIdentifier.Length; i++)
            {
                // Slot i is in use when bit i of the mask is set; for example, a mask of 0b101
                // marks slots 0 and 2.
                Channels.Add(new CanPassThroughChannel(standardChannels,
                                                       canPassThroughIdentifier[i],
                                                       ((canPassThroughEnable & (1 << i)) == (1 << i)),
                                                       MelmevoModule.GetAvailableChannel(standardChannels.AvailableChannels, (byte)SpeedSensorModule.GetMappedChannelIndex(channelMapping, canPassThroughChannels[i].Channel[0])),
                                                       MelmevoModule.GetAvailableChannel(standardChannels.AvailableChannels, (byte)SpeedSensorModule.GetMappedChannelIndex(channelMapping, canPassThroughChannels[i].Channel[1])),
                                                       isInUseEnabled));
            }

            int value = 1;

            foreach (var channel in Channels)
            {
                if (channel.IsInUse)
                {
                    channel.Channel0?.SetCanPassThroughUsage((CanPassThroughUsage)value);
                    channel.Channel1?.SetCanPassThroughUsage((CanPassThroughUsage)value);
                }
                value <<= 1;
                // The handler is attached only after the usage bits are pushed. From then on, any
                // property change on a slot marks the whole object modified.
                channel.PropertyChanged += (s, e) =>
                                           {
                                               if (string.Equals(e.PropertyName, "IsInUse"))
                                               {
                                                   checkLogEnabledStatus();
                                               }

                                               IsModified = true;
                                           };
            }
            DeselectAll = new MelmevoCommand(ExecuteDeselectAll, CanDeselectAll);
            SelectAll = new MelmevoCommand(ExecuteSelectAll, CanSelectAll);
            // Cleared at the end so that construction itself does not count as an edit.
            IsModified = false;
        }

        #endregion

        #region Public Properties

        public ObservableCollection<CanPassThroughChannel> Channels
        {
            get
            {
                // Created on first access, so Channels is never null.
                return slots ?? (slots = new ObservableCollection<CanPassThroughChannel>());
            }
            set
            {
                // The notification is raised only when a different collection instance is
                // assigned.
                if (slots != value)
                {
                    slots = value;
                    RaisePropertyChanged("Channels");
                }
            }
        }

        /// <summary>
        /// When set, ExecuteDeselectAll raises a flag on this object while it clears slots in bulk.
        /// </summary>
        public IRobotSetup Robot { get; set; }

        #endregion

        #region Commands

        public ICommand DeselectAll { get; private set; }

        public ICommand SelectAll { get; private set; }

        #endregion

        #region Private Member Variables

        private ObservableCollection<CanPassThroughChannel> slots;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Set by PropertyHasChanged and, after the stored-settings constructor, by any slot
        /// property change; both constructors leave it false.
        /// </summary>
        internal bool IsModified { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The three arrays must hold at least Channels.Count entries; slot i writes index i of
        /// each array and bit i of the mask.
        /// </summary>
        public void UpdateEeprom(CanModuleConfigurationDefinition[] canConfiguration, ref uint canPassThroughEnable, ref uint[] canPassThroughIdentifier, ref CanPassThroughChannelsDefinition[] canPassThroughChannels)
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                // Extended slots are stored with bit 31 set, so an extended identifier 0x123
                // becomes 0x80000123.
                canPassThroughIdentifier[i] = Channels[i].IsExtended ? Channels[i].Identifier | 0x80000000U : Channels[i].Identifier;
                // The result is cast to byte, so only slots 0 to 7 can be represented and any
                // higher bits of canPassThroughEnable are cleared. For example, a mask of 0x05
                // with slot 1 in use becomes 0x07.
                canPassThroughEnable = Channels[i].IsInUse ? (byte)(canPassThroughEnable |= (byte)(1 << i)) : (byte)(canPassThroughEnable & (byte)~(1 << i));
                canPassThroughChannels[i].Channel[0] = MelmevoModule.GetAvailableChannelIndex(canConfiguration, Channels[i].Channel0);
                canPassThroughChannels[i].Channel[1] = MelmevoModule.GetAvailableChannelIndex(canConfiguration, Channels[i].Channel1);
            }
        }

        /// <summary>
        /// Produces one signal per used source: Channel0 at start bit 24 and Channel1 at start bit
        /// 56. Channel1 is left out when it equals Channel0, and slots not in use produce nothing.
        /// </summary>
        public Collection<CanFullSignal> GetCanSignals()
        {
            var canSignals = new Collection<CanFullSignal>();
            foreach (var channel in Channels.Where(s => s.IsInUse))
            {
                AddSignalToCollection(canSignals, channel.Identifier, channel.IsExtended, channel.Channel0, 24);

                if (channel.Channel0 != channel.Channel1)
                {
                    AddSignalToCollection(canSignals, channel.Identifier, channel.IsExtended, channel.Channel1, 56);
                }
            }

            return canSignals;
        }

        // Must be called directly from Robot
        public void PropertyHasChanged(CanPassThroughChannel channel, ref uint canPassThroughEnable, ref uint[] canPassThroughIdentifier, ref CanPassThroughChannelsDefinition[] canPassThroughChannels,
            PropertyChangedEventArgs e)
        {
            // The channel must be taken from Channels; it is located by IndexOf, and that index
            // selects the array entries and the usage bit.
            var index = Channels.IndexOf(channel);

            if (index == -1)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), "CanPassThrough.PropertyHasChanged - CanPassThroughChannel channel is not part of the ObservableCollection Channels");
            }

            // The identifier with its extended bit is built on every call, but it is written only
            // for Identifier or IsExtended changes.
            var identifier = channel.Identifier;
            if (channel.IsExtended)
            {
                identifier = identifier | 0x80000000;
            }

            switch (e.PropertyName)
            {
                case ("Identifier"):
                case ("IsExtended"):
                    {
                        canPassThroughIdentifier[index] = identifier;
                        break;
                    }
                case ("IsInUse"):
                    {
                        // Uses the same byte-wide mask update as UpdateEeprom, so it too covers
                        // only slots 0 to 7.
                        canPassThroughEnable = channel.IsInUse ? (byte)(canPassThroughEnable |= (byte)(1 << index)) : (byte)(canPassThroughEnable & (byte)~(1 << index));
                        break;
                    }
                case ("Channel0"):
                    {
                        if (channel.Channel0 != null)
                        {
                            canPassThroughChannels[index].Channel[0] = channel.Channel0.Index;
                        }
                        else
                        {
                            // 255 records that the slot has no source; AddSignalToCollection and
                            // ChannelIsSelected treat that index as empty.
                            canPassThroughChannels[index].Channel[0] = 255;
                        }

                        break;
                    }
                case ("Channel1"):
                    {
                        if (channel.Channel1 != null)
                        {
                            canPassThroughChannels[index].Channel[1] = channel.Channel1.Index;
                        }
                        else
                        {
                            canPassThroughChannels[index].Channel[1] = 255;
                        }

                        break;
                    }
                case ("IsInUseEnabled"):
                {
                        // Do nothing
                        break;
                }
                // Any property name not listed here throws, so each new notifying property on
                // CanPassThroughChannel needs a case.
                default:
                    {
                        throw new ArgumentException("Unrecognised property name in class CanPassThrough - " + e.PropertyName);
                    }
            }

            // Whichever property changed, the current sources get this slot's bit set when the
            // slot is in use and cleared otherwise; for example, slot 2 sets or clears value 4.
            if (channel.Channel0 != null)
            {
                var channelAsConfigurable0 = channel.Channel0.Channel as ISupportsCanPassThroughUsage;
                if (channelAsConfigurable0 != null)
                {
                    channelAsConfigurable0.CanPassThroughUsage = channel.IsInUse
                        ? channelAsConfigurable0.CanPassThroughUsage | (CanPassThroughUsage)(1 << index)
                        : channelAsConfigurable0.CanPassThroughUsage & ~(CanPassThroughUsage)(1 << index);
                }
            }

            if (channel.Channel1 != null)
            {
                var channelAsConfigurable1 = channel.Channel1.Channel as ISupportsCanPassThroughUsage;
                if (channelAsConfigurable1 != null)
                {
                    channelAsConfigurable1.CanPassThroughUsage = channel.IsInUse
                        ? channelAsConfigurable1.CanPassThroughUsage | (CanPassThroughUsage)(1 << index)
                        : channelAsConfigurable1.CanPassThroughUsage & ~(CanPassThroughUsage)(1 << index);
                }
            }

            // The loop below treats values[j] as the bit of slot j−1. That relies on the enum's
            // values, as returned by GetValues in ascending order, being None followed by one flag
            // per slot in bit order.
            var values = (CanPassThroughUsage[])Enum.GetValues(typeof(CanPassThroughUsage));

            // For both of the old channels, ensure they are not using the CAN pass through channel that we've just been modified
            for (int i = 0; i < 2; ++i)
            {
                ISupportsCanPassThroughUsage chan = null;
                if (i == 0)
                {
                    if ((channel.OldChannel0 != null) && channel.OldChannel0.Channel is ISupportsCanPassThroughUsage)
                    {
                        chan = (ISupportsCanPassThroughUsage)channel.OldChannel0.Channel;
                    }
                }
                else
                {
                    if ((channel.OldChannel1 != null) && channel.OldChannel1.Channel is ISupportsCanPassThroughUsage)
                    {
                        chan = (ISupportsCanPassThroughUsage)channel.OldChannel1.Channel;
                    }
                }

                // Example: an old channel with usage 3 serves slots 0 and 1. If slot 1 moves away
                // while slot 0 still uses the channel, the slot 1 bit (2) is cleared and the usage
                // becomes 1.
                if ((chan != null) && (chan.CanPassThroughUsage != CanPassThroughUsage.None))
                {
                    // For all the types of pass through, ensure that it is not used by the old channel
                    for (int j = 1; j < values.Length; ++j)
                    {
                        if ((chan.CanPassThroughUsage & values[j]) == values[j])
                        {
                            // A bit is kept when slot j−1 still uses this same channel object as
                            // Channel0 or Channel1. It is cleared when that slot does not exist or
                            // points elsewhere.
                            if ((j - 1 >= Channels.Count) || (Channels[j - 1].Channel0?.Channel == null) || (!(Channels[j - 1].Channel0.Channel is CanModuleChannel)) ||
                                (((CanModuleChannel)Channels[j - 1].Channel0.Channel) != chan))
                            {
                                if ((j - 1 >= Channels.Count) || (Channels[j - 1].Channel1?.Channel == null) || (!(Channels[j - 1].Channel1.Channel is CanModuleChannel)) ||
                                    (((CanModuleChannel)Channels[j - 1].Channel1.Channel) != chan))
                                {
                                    chan.CanPassThroughUsage = chan.CanPassThroughUsage & ~values[j];
                                }
                            }
                        }
                    }
                }
            }
            IsModified = true;
        }

        #endregion

        #region Internal Methods

        internal void Create()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sources that are null or carry index 255 add no signal. Every signal added is an 8-byte
        /// frame with a 32-bit Motorola float.
        /// </summary>
        private void AddSignalToCollection(Collection<CanFullSignal> signals, uint identifier, bool isExtended, AvailableChannel channel, byte startBit)
        {
            if ((channel != null) && channel.Index != 255)
            {
                var signal = new CanFullSignal
                {
                    Identifier = (int)identifier,
                    IsExtended = isExtended,
                    DataLengthCode = 8,
                    ByteOrder = ByteOrder.MotorolaMsb,
                    DataFormat = DataFormat.Unsigned32bitFloat,
                    Length = 32,
                    StartBit = startBit,
                    Name = channel.ToString(),
                    Units = string.Empty
                };

                // Units are copied only from CAN module channels; other sources keep the empty
                // string.
                if (channel.Channel is CanModuleChannel)
                {
                    signal.Units = ((CanModuleChannel)channel.Channel).Units;
                }

                signals.Add(signal);
            }
        }

        #region Commands

        private bool CanDeselectAll(object param)
        {
            // Enabled when at least one editable slot is currently in use.
            return Channels.Any(c => c.IsInUseEnabled && c.IsInUse);
        }

        private bool CanSelectAll(object param)
        {
            // Enabled when at least one editable, unused slot has a real source to send.
            return Channels.Any(c => c.IsInUseEnabled && !c.IsInUse && (ChannelIsSelected(c.Channel0) || ChannelIsSelected(c.Channel1)));
        }

        private void ExecuteDeselectAll(object param)
        {
            // The Robot flag is raised for the whole bulk clear and lowered afterwards; with no
            // Robot set, the slots are still cleared.
            if (Robot != null)
            {
                Robot.IsDeselectingAllCanPassThroughTxIdentifiers = true;
            }

            Channels.ForEach(c =>
                             {
                                 if (c.IsInUseEnabled && c.IsInUse)
                                 {
                                     c.IsInUse = false;
                                 }
                             });

            if (Robot != null)
            {
                Robot.IsDeselectingAllCanPassThroughTxIdentifiers = false;
            }
        }

        private void ExecuteSelectAll(object param)
        {
            Channels.ForEach(c =>
                             {
                                 // Slots with neither source selected stay unused, which matches
                                 // the test in CanSelectAll.
                                 if (c.IsInUseEnabled && !c.IsInUse)
                                 {
                                     if (ChannelIsSelected(c.Channel0) || ChannelIsSelected(c.Channel1))
                                     {
                                         c.IsInUse = true;
                                     }
                                 }
                             });
        }

        private bool ChannelIsSelected(AvailableChannel channel)
        {
            if (channel == null)
            {
                return false;
            }

            // 255 is the no-source marker, so any other index counts as selected.
            return !(channel.Index == 255);
        }

        #endregion

        #endregion
    }
}
