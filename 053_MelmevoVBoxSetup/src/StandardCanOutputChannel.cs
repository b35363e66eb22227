using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class StandardCanOutputChannel.
    /// </summary>
    /// <seealso cref="BasePropertyChanged" />
    public partial class StandardCanOutputChannel : BasePropertyChanged
    {
        #region Fields

        /// <summary>
        /// The identifier
        /// </summary>
        uint identifier;

        /// <summary>
        /// The IS can delay enabled
        /// </summary>
        bool isCanDelayEnabled;

        /// <summary>
        /// The IS extended
        /// </summary>
        bool isExtended;

        /// <summary>
        /// The IS extended enabled
        /// </summary>
        bool isExtendedEnabled;

        /// <summary>
        /// The IS in channel use
        /// </summary>
        bool isInUse;

        /// <summary>
        /// The is in use enabled
        /// </summary>
        Func<CanBusType, bool> isInUseEnabled;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardCanOutputChannel" /> class.
        /// </summary>
        /// <param name="unitType">Type of the unit.</param>
        /// <param name="unitFirmwareVersion">The unit firmware version.</param>
        /// <param name="defaultIdentifier">The default identifier.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="isInUse">if set to <c>true</c> [is in channel use].</param>
        /// <param name="isInUseEnabled">Checks whether the channels are in use</param>
        /// <param name="canBus">The can bus.</param>
        /// <param name="channels">The channels.</param>
        /// <param name="byteOrder">The byte order.</param>
        public StandardCanOutputChannel(short unitType, Version unitFirmwareVersion, uint defaultIdentifier, uint identifier, bool isInUse, Func<CanBusType, bool> isInUseEnabled, CanBusType canBus, ChannelNameAndLength[] channels, ByteOrder byteOrder = ByteOrder.BigEndian)
        {
            // The byte order is stored before anything else, so the property setters called below
            // see the final value. Note that the optional parameter defaults to big-endian.
            this.ByteOrder = byteOrder;
            this.UnitType = unitType;
            // The version is rebuilt from its string form, so this channel holds its own Version
            // object rather than the caller's reference.
            this.UnitFirmwareVersion = new Version(unitFirmwareVersion.ToString());
            
            // For the unit types listed here, the channel can never be switched off. For these
            // units, IsInUse is forced true below and IsInUseEnabled always returns false.
            switch (unitType)
            {
                case 2:
                case 36:
                case 39:
                case 41:
                case 48:
                case 58:
                case 62:
                    this.CanTurnOff = false;
                    break;

                default:
                    this.CanTurnOff = true;
                    break;
            }

            // Unit type 2 cannot choose standard or extended framing. When this is false, the
            // IsExtended getter always reports true.
            this.IsExtendedEnabled = !(unitType == 2);

            // Bit 31 of the raw identifier (0x80000000) carries the extended flag, and the low 31
            // bits carry the identifier. For example, 0x80000302 splits into extended = true and
            // identifier 0x302.
            this.DefaultIsExtended = (defaultIdentifier & 2147483648) == 2147483648;
            this.DefaultIdentifier = defaultIdentifier & 2147483647;
            // IsExtended has to be assigned before Identifier. The Identifier setter validates
            // against IsExtended, so the other order would check the value against the wrong frame
            // type.
            this.IsExtended = (identifier & 2147483648) == 2147483648;
            this.Identifier = identifier & 2147483647;
            // Units that cannot turn off ignore the stored flag and are always in use.
            this.IsInUse = this.CanTurnOff ? isInUse : true;
            this.SetChannels(channels.ToList());
            // This delegate may be null. IsInUseEnabled treats null as "editable".
            this.isInUseEnabled = isInUseEnabled;
            this.CanBus = canBus;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <value>The channels.</value>
        public ReadOnlyCollection<ChannelNameAndLength> Channels { get; private set; }

        /// <summary>
        /// Gets the default identifier.
        /// </summary>
        /// <value>The default identifier.</value>
        public uint DefaultIdentifier { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [default is extended].
        /// </summary>
        /// <value><c>true</c> if [default is extended]; otherwise, <c>false</c>.</value>
        public bool DefaultIsExtended { get; private set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public uint Identifier
        {
            get
            {
                return this.identifier;
            }

            set
            {
                // CheckIdentifierIsValid returns the value that is actually kept. The change event
                // is raised only when that returned value differs from the one already stored.
                if (CanSignal.CheckIdentifierIsValid(value, this.IsExtended) != this.identifier)
                {
                    this.identifier = CanSignal.CheckIdentifierIsValid(value, this.IsExtended);
                    this.RaisePropertyChanged(nameof(this.Identifier));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is identifier enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is identifier enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsIdentifierEnabled
        {
            get
            {
                // On unit types 73 and 83 with firmware below 1.7, CAN delay locks the identifier.
                // IsInUse and IsInUseEnabled repeat this same test, so a change here must be made
                // in all three places.
                if (this.UnitType == 73 || this.UnitType == 83)
                {
                    if (this.isCanDelayEnabled
                        && this.UnitFirmwareVersion.CompareTo(new Version(1, 7)) == -1)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is extended.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is extended; otherwise, <c>false</c>.
        /// </value>
        public bool IsExtended
        {
            get
            {
                // When extended framing cannot be chosen, the channel always reports extended,
                // whatever the stored field says.
                if (!this.IsExtendedEnabled)
                {
                    return true;
                }

                return this.isExtended;
            }

            set
            {
                if (value != this.isExtended)
                {
                    this.isExtended = value;
                    // Re-validating the current identifier against the new frame type keeps it
                    // inside the range allowed for that type.
                    this.Identifier = CanSignal.CheckIdentifierIsValid(this.Identifier, this.IsExtended);
                    this.RaisePropertyChanged(nameof(this.IsExtended));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is extended enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is extended enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsExtendedEnabled
        {
            get
            {
                return this.isExtendedEnabled;
            }

            private set
            {
                this.isExtendedEnabled = value;
                this.RaisePropertyChanged(nameof(this.IsExtendedEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in use.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in use; otherwise, <c>false</c>.
        /// </value>
        public bool IsInUse
        {
            get
            {
                if (this.UnitType == 73 || this.UnitType == 83)
                {
                    if (this.isCanDelayEnabled
                        && this.UnitFirmwareVersion.CompareTo(new Version(1, 7)) == -1)
                    {
                        // While CAN delay is active on older 73/83 firmware, only the channel
                        // whose default identifier is 0x302 reports in use. The stored flag is
                        // ignored but kept.
                        return this.DefaultIdentifier == 0x302;
                    }
                }

                return this.isInUse;
            }

            set
            {
                if (value != this.isInUse)
                {
                    this.isInUse = value;
                    this.RaisePropertyChanged(nameof(this.IsInUse));
                }
            }
        }

        /// <summary>
        /// Gets the byte order.
        /// </summary>
        /// <value>The byte order.</value>
        public ByteOrder ByteOrder { get; private set; }

        /// <summary>
        /// Should be used to clear the is in channel use state of a custom can channel it has been turned off
        /// e.g. on configuration file revert when the channel being reverted is not in use.
        /// </summary>
        internal void ClearIsInUse()
        {
            // This writes the field directly, so no PropertyChanged is raised.
            this.isInUse = false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in channel use enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in channel use enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsInUseEnabled
        {
            get
            {
                if (!this.CanTurnOff)
                {
                    return false;
                }

                if (this.UnitType == 73 || this.UnitType == 83)
                {
                    if (this.isCanDelayEnabled
                        && this.UnitFirmwareVersion.CompareTo(new Version(1, 7)) == -1)
                    {
                        return false;
                    }
                }

                //If the isInUseEnabled is null then the channel can be edited.
                //If the CAN bus it's part of isn't in use then the channel can be edited.
                //Or if the channel is in use i.e. the CAN bus is in use but the channel isn't turned off, then theoretically the channel could be disabled but this would require the bus not in use.
                return this.isInUseEnabled == null || (this.isInUseEnabled(this.CanBus) || this.isInUse);
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the channel information.
        /// </summary>
        /// <value>The channel information.</value>
        internal Collection<VBoxCanChannel> ChannelInformation { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is can delay v260 or later.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is can delay v260 or later; otherwise, <c>false</c>.
        /// </value>
        internal bool IsCanDelayEnabled
        {
            get
            {
                return this.isCanDelayEnabled;
            }

            set
            {
                this.isCanDelayEnabled = value;
                // The CAN delay flag feeds three computed getters. Each of them is notified here
                // so that bound views refresh.
                this.RaisePropertyChanged(nameof(this.IsIdentifierEnabled));
                this.RaisePropertyChanged(nameof(this.IsInUseEnabled));
                this.RaisePropertyChanged(nameof(this.IsInUse));
            }
        }

        /// <summary>
        /// Gets the can bus.
        /// </summary>
        /// <value>The can bus.</value>
        internal CanBusType CanBus { get; private set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets a value indicating whether this instance is can turn off.
        /// This property determines whether the channels in this bus are allowed to be editted or they are always turned on
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance [can turn off]; otherwise, <c>false</c>.
        /// </value>
        bool CanTurnOff { get; set; }

        /// <summary>
        /// Gets the version of the firmware.
        /// </summary>
        /// <value>The version of the firmware.</value>
        Version UnitFirmwareVersion { get; set; }

        /// <summary>
        /// Gets the unit type.
        /// </summary>
        /// <value>The type of the unit.</value>
        short UnitType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Properties the has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        /// <param name="canOutputIdentifier">The can output identifier.</param>
        public static void PropertyHasChanged(object sender, PropertyChangedEventArgs e, ref uint canOutputIdentifier)
        {
            // Only the identifier is copied. The extended flag is not merged into the value in
            // this overload.
            var standardCanOutputChannel = (StandardCanOutputChannel)sender;
            canOutputIdentifier = standardCanOutputChannel.Identifier;
        }

        /// <summary>
        /// Properties the has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        /// <param name="canOutputIdentifier">The can output identifier.</param>
        /// <param name="canIdentifiersEnabled">The can identifiers enabled.</param>
        /// <param name="bitPosition">The bit position.</param>
        public static void PropertyHasChanged(
            object sender,
            PropertyChangedEventArgs e,
            ref uint canOutputIdentifier,
            ref byte canIdentifiersEnabled,
            byte bitPosition)
        {
            var standardCanOutputChannel = (StandardCanOutputChannel)sender;
            var canIdentifier = standardCanOutputChannel.Identifier;

            // If the identifier is extended.
            if (standardCanOutputChannel.IsExtended && standardCanOutputChannel.IsExtendedEnabled)
            {
                // Set the 29th bit - indicates extended.
                canIdentifier = canIdentifier | 2147483648;
            }

            canOutputIdentifier = canIdentifier;

            // bitPosition must be 0–7 for a byte mask. Above that, the shifted bit is dropped by
            // the cast and the mask is left unchanged.
            canIdentifiersEnabled = standardCanOutputChannel.IsInUse
                                        ? (byte)(canIdentifiersEnabled | (1 << bitPosition))
                                        : (byte)(canIdentifiersEnabled & ~(1 << bitPosition));
        }

        /// <summary>
        /// Properties the has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        /// <param name="canOutputIdentifier">The can output identifier.</param>
        /// <param name="canIdentifiersEnabled">The can identifiers enabled.</param>
        /// <param name="bitPosition">The bit position.</param>
        public static void PropertyHasChanged(
            object sender,
            PropertyChangedEventArgs e,
            ref uint canOutputIdentifier,
            ref uint canIdentifiersEnabled,
            byte bitPosition)
        {
            var standardCanOutputChannel = (StandardCanOutputChannel)sender;
            var canIdentifier = standardCanOutputChannel.Identifier;

            // If the identifier is extended.
            if (standardCanOutputChannel.IsExtended && standardCanOutputChannel.IsExtendedEnabled)
            {
                // Set the 29th bit - indicates extended.
                canIdentifier = canIdentifier | 2147483648;
            }

            canOutputIdentifier = canIdentifier;

            // bitPosition must be 0–31. C# masks shift counts to 5 bits, so 32 would wrap around
            // to bit 0.
            canIdentifiersEnabled = standardCanOutputChannel.IsInUse
                                        ? (canIdentifiersEnabled | (uint)(1 << bitPosition))
                                        : (uint)(canIdentifiersEnabled & ~(1 << bitPosition));
        }

        /// <summary>
        /// Sets the channels.
        /// </summary>
        /// <param name="channels">The channels.</param>
        public void SetChannels(IList<ChannelNameAndLength> channels)
        {
            // A null list is ignored, and the previous Channels collection stays in place.
            if (channels != null)
            {
                // This wraps the caller's list rather than copying it, so later changes to that
                // list show through Channels.
                this.Channels = new ReadOnlyCollection<ChannelNameAndLength>(channels);
                this.RaisePropertyChanged(nameof(this.Channels));
            }
        }

        /// <summary>
        /// Checks for in use enabled.
        /// </summary>
        internal void CheckForInUseEnabled()
        {
            // Callers use this to re-query the bus-use delegate after the state of another bus
            // changes.
            this.RaisePropertyChanged(nameof(this.IsInUseEnabled));
        }

        #endregion
    }
}
