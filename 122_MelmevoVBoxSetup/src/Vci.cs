/*
 * Builds the VCI channel list for a unit from stored PhantomUnitDefinition entries. The unit type
 * decides how many entries are read. Each entry's packed identifier and direction bits are split
 * into VciChannel properties. The list is exposed only while IsEnabled is true. Each channel gets
 * IsChannelEnabled as a callback, so its enabled state follows the owner's current IsEnabled value
 * rather than a copy.
 */
using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class that holds the VCI collection for the current unit
    /// </summary>
    public class Vci : BasePropertyChanged
    {
        private bool isEnabled;
        private ObservableCollection<VciChannel> channels;
               
        /// <summary>
        /// Initializes a new instance of the <see cref="Vci"/> class.
        /// </summary>
        internal Vci(short unitType, bool isEnabled, PhantomUnitDefinition[] vciChannels)
        {
            this.isEnabled = isEnabled;
            this.channels = new ObservableCollection<VciChannel>();
            int vciCount;
            // Unit types 64 and 66 read 16 entries and every other type reads one, so vciChannels
            // must hold at least that many or indexing throws IndexOutOfRangeException.
            switch (unitType)
            {
                case 64:
                case 66:
                    vciCount = 16;
                    break;
                default:
                    vciCount = 1;
                    break;
            }

            for (int i = 0; i < vciCount; i++)
            {
                var channel = new VciChannel(i, this.IsChannelEnabled);
                channel.Name = vciChannels[i].Name.Data;
                channel.Units = vciChannels[i].Units.Data;
                channel.Scale = vciChannels[i].ScaleOffset.Scale;
                channel.Offset = vciChannels[i].ScaleOffset.Offset;
                channel.StartBit = vciChannels[i].RequestPositionStart;
                channel.Length = vciChannels[i].RequestLength;
                // The low 29 bits are the CAN identifier and the top bit marks an extended frame.
                // For example, 0x80000123 gives Identifier 0x123 with IsExtended true.
                channel.Identifier = (int)(vciChannels[i].RequestIdentifier & 0x1FFFFFFF);
                channel.IsExtended = (vciChannels[i].RequestIdentifier & 0x80000000) == 0x80000000;
                channel.DataLengthCode = vciChannels[i].DataLengthCode;
                // In RequestDirection, bit 0x80 selects Intel byte order, with Motorola when it is
                // clear. Bit 0x01 marks encryption.
                channel.ByteOrder = ((vciChannels[i].RequestDirection & 0x80) == 0x80) ? ByteOrder.Intel : ByteOrder.Motorola;
                channel.IsEncrypted = ((vciChannels[i].RequestDirection & 0x01) == 0x01);

                // The format bits are tested in the order 0x20, 0x10, 0x08, 0x40, and the first
                // set bit wins. For example, 0x30 yields Float even though 0x10 is also set, and a
                // value with none of these bits set yields Boolean.
                if ((vciChannels[i].RequestDirection & 0x20) == 0x20)
                {
                    channel.DataFormat = DataFormat.Float;
                }
                else if ((vciChannels[i].RequestDirection & 0x10) == 0x10)
                {
                    channel.DataFormat = DataFormat.Signed;
                }
                else if ((vciChannels[i].RequestDirection & 0x08) == 0x08)
                {
                    channel.DataFormat = DataFormat.Unsigned;
                }
                else if ((vciChannels[i].RequestDirection & 0x40) == 0x40)
                {
                    channel.DataFormat = DataFormat.UnsignedValue;
                }
                else
                {
                    channel.DataFormat = DataFormat.Boolean;
                }

                this.channels.Add(channel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged(() => this.IsEnabled);
            }
        }
        
        /// <summary>
        /// Gets or sets the channels.
        /// </summary>
        public ObservableCollection<VciChannel> Channels
        {
            get
            {
                // While disabled this returns null, but the channels built in the constructor stay
                // in the field and reappear once IsEnabled is set back to true.
                return this.IsEnabled ? this.channels : null;
            }

            private set
            {
                this.channels = value;
                this.RaisePropertyChanged(() => this.Channels);
            }
        }

        /// <summary>
        /// Determines whether [is channel enabled] [the specified channel].
        /// </summary>
        /// <param name="channel">The channel.</param>
        private bool IsChannelEnabled(CanModuleChannel channel)
        {
            // The channel argument is ignored, and every channel gets the same answer, read from
            // IsEnabled at call time.
            return this.IsEnabled;
        }
    }
}
