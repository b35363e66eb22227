/*
 * Turns an array of PhantomUnitDefinition records into VciChannel entries for one unit and lets
 * logging be selected on them. The constructor builds 16 channels for unit types 64 and 66 and one
 * otherwise, decoding identifier, byte order, start bit, scaling and data format from each record.
 * Channels are visible only while IsEnabled is true, and one command selects or clears logging on
 * all of them. Changes to IsEnabled and to any channel go out both as PropertyChanged and through
 * the callback given to the constructor.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Melmevo.Core.Win;

namespace Melmevo.VBox.Setup
{
    public class VbMicroVci : BasePropertyChanged
    {
        private bool isEnabled;
        private ObservableCollection<CanModuleChannel> channels;
        private ICommand selectDeSelectLogAll;

        public VbMicroVci(short unitType, bool isEnabled, PhantomUnitDefinition[] vciChannels, Action<string, object> propertyHasChanged)
        {
            PropertyHasChanged = propertyHasChanged;
            channels = new ObservableCollection<CanModuleChannel>();
            // vciChannels must hold at least this many records, 16 or 1, or the loop throws
            // IndexOutOfRangeException; any extra records are ignored.
            var channelCount = unitType == 64 || unitType == 66 ? 16 : 1;
            for (int i = 0; i < channelCount; i++)
            {
                channels.Add(this.CreateChannel(vciChannels[i], i));
            }
            this.isEnabled = isEnabled;
        }

        private Action<string, object> PropertyHasChanged { get; set; }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                this.isEnabled = value;
                this.RaiseNewPropertyChangedEvent("IsEnabled", value);
                // Channels depends on isEnabled, so its change is raised as well.
                this.RaisePropertyChanged("Channels");
            }
        }

        public ObservableCollection<CanModuleChannel> Channels
        {
            get
            {
                // While disabled, a new empty collection is returned on every read; the stored
                // channels and their logging flags are kept for when the unit is enabled again.
                return isEnabled ? channels : new ObservableCollection<CanModuleChannel>();
            }

            private set
            {
                this.channels = value;
                this.RaisePropertyChanged("Channels");
            }
        }

        public ICommand SelectDeSelectLog
        {
            get
            {
                return this.selectDeSelectLogAll ?? (this.selectDeSelectLogAll = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSelectDeSelectLog, this.CanExecuteSelectDeSelectLog));
            }

            set
            {
                this.selectDeSelectLogAll = value;
            }
        }

        private bool CanExecuteSelectDeSelectLog(object param)
        {
            // A null parameter disables the command; a non-string parameter throws
            // InvalidCastException on the cast below.
            if (param == null)
            {
                return false;
            }

            bool selectedLoggingState = false;
            string command = (string)param;
            // The command is available if at least one channel qualifies: for SelectLogAll, one
            // that allows logging but is not logged; for DeSelectLogAll, one that is logged. While
            // disabled, Channels is empty, so both give false, and an unknown string then gives
            // false instead of throwing.
            foreach (var canModuleChannel in Channels)
            {
                switch (command)
                {
                    case "SelectLogAll":
                        if (isEnabled == true && canModuleChannel.IsLoggingEnabled && canModuleChannel.IsBeingLogged == false)
                        {
                            selectedLoggingState = true;
                        }
                        break;
                    case "DeSelectLogAll":
                        if (canModuleChannel.IsBeingLogged)
                        {
                            selectedLoggingState = true;
                        }
                        break;
                    default:
                        throw new ArgumentException($"CanExecuteSelectDeSelectLog - Unrecognised param value - {command}");
                }
            }

            return selectedLoggingState;
        }

        private CanModuleChannel CreateChannel(PhantomUnitDefinition channel, int i)
        {
            // RequestIdentifier holds the CAN identifier in its low 29 bits and the extended flag
            // in bit 31, e.g. 0x80000123 gives identifier 0x123 with IsExtended true; bit 7 of
            // RequestDirection set means little-endian, clear means big-endian.
            var returntChannel = new VciChannel(i, this.IsChannelEnabled);
            returntChannel.Name = channel.Name.Data;
            returntChannel.IsLiveDataSupported = false;
            ((VciChannel)returntChannel).Identifier = (Int32)(channel.RequestIdentifier & 0x1FFFFFFF);
            ((VciChannel)returntChannel).SetSupportsDataLengthCode(true);
            ((VciChannel)returntChannel).IsExtended = (channel.RequestIdentifier & 0x80000000u) == 0x80000000u;
            ((VciChannel)returntChannel).DataLengthCode = channel.DataLengthCode;
            ((VciChannel)returntChannel).Length = channel.RequestLength;
            ((VciChannel)returntChannel).ByteOrder = (channel.RequestDirection & 0x80) == 0x80 ? DataSource.ByteOrder.LittleEndian : DataSource.ByteOrder.BigEndian;
            // Start bit is per byte, so least sig byte goes 0, 8, 16, 24, 32, 40, 48, 56
            var startBit = channel.RequestPositionStart;

            // If big endian, flip the byte number and add bit back on.
            if (((VciChannel)returntChannel).ByteOrder == DataSource.ByteOrder.BigEndian)
            {
                // Byte n moves to byte 7 - n with its bit kept, e.g. start 10 (byte 1, bit 2)
                // gives 56 - 16 + 10 = 50 (byte 6, bit 2); values wrap to a byte, so start 63
                // gives 200 + 63 = 263, stored as 7.
                startBit = (byte)(56 - ((startBit / 8) * 16));
                startBit += channel.RequestPositionStart;
            }

            ((VciChannel)returntChannel).StartBit = (byte)startBit;
            ((VciChannel)returntChannel).Scale = channel.ScaleOffset.Scale;
            ((VciChannel)returntChannel).Offset = channel.ScaleOffset.Offset;

            // The bits are tested from 0x08 upward and the first set bit wins, e.g. 0x18 gives
            // Integer, not Signed; with none of 0x08 to 0x40 set, the format is Unsigned.
            if ((channel.RequestDirection & 0x08) == 0x08)
            {
                ((VciChannel)returntChannel).DataFormat = DataSource.DataFormat.Integer;
            }
            else if ((channel.RequestDirection & 0x10) == 0x10)
            {
                ((VciChannel)returntChannel).DataFormat = DataSource.DataFormat.Signed;
            }
            else if ((channel.RequestDirection & 0x20) == 0x20)
            {
                ((VciChannel)returntChannel).DataFormat = DataSource.DataFormat.BinaryCodedDecimal;
            }
            else if ((channel.RequestDirection & 0x40) == 0x40)
            {
                ((VciChannel)returntChannel).DataFormat = DataSource.DataFormat.FloatingPoint;
            }
            else
            {
                ((VciChannel)returntChannel).DataFormat = DataSource.DataFormat.Unsigned;
            }

            // Bit 0 of Status is the initial logging flag; it is set before the handler below is
            // attached, so loading it is not forwarded.
            returntChannel.IsBeingLogged = (channel.Status & 0x01) == 0x01;
            returntChannel.PropertyChanged += (s, e) => 
            {
                // Every property change on a channel is reported under the name "VciChannel", with
                // the channel itself as the value.
                this.RaiseNewPropertyChangedEvent("VciChannel", s);
            };

            return returntChannel;
        }

        private void ExecuteSelectDeSelectLog(object param)
        {
            bool log = false;
            // Unlike CanExecuteSelectDeSelectLog, an unknown string throws here even when there
            // are no channels, because the switch runs before the loop.
            switch ((string)param)
            {
                case "SelectLogAll":
                    log = true;
                    break;
                case "DeSelectLogAll":
                    log = false;
                    break;
                default:
                    throw new ArgumentException($"ExecuteSelectDeSelectLog - Unrecognised param value - {(string)param}");
            }

            foreach (var canModuleChannel in Channels)
            {
                // Only channels that allow logging are touched; selecting also needs the unit
                // enabled, while clearing applies regardless.
                if (canModuleChannel.IsLoggingEnabled)
                {
                    if (log == false || (log == true && isEnabled == true))
                    {
                        canModuleChannel.IsBeingLogged = log;
                    }
                }
            }
        }

        private bool IsChannelEnabled(CanModuleChannel channel)
        {
            // The channel argument is ignored; every channel gets the unit-wide IsEnabled as it
            // stands at the time of the call.
            return this.IsEnabled;
        }

        private void RaiseNewPropertyChangedEvent(string propertyName, object value)
        {
            this.RaisePropertyChanged(propertyName);
            this.PropertyHasChanged?.Invoke(propertyName, value);
        }
    }
}
