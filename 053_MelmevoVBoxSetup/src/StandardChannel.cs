using System;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class StandardChannel.
    /// </summary>
    /// <seealso cref="BasePropertyChanged" />
    public class StandardChannel : BasePropertyChanged
    {
        #region Fields

        /// <summary>
        /// The can edit name
        /// </summary>
        bool canEditName;

        /// <summary>
        /// The can edit offset
        /// </summary>
        bool canEditOffset;

        /// <summary>
        /// The can edit scale
        /// </summary>
        bool canEditScale;

        /// <summary>
        /// The can edit units
        /// </summary>
        bool canEditUnits;

        /// <summary>
        /// Default state for log and serial status on revert
        /// </summary>
        bool defaultLogState;

        /// <summary>
        /// Default serial state that is used when serial sending cannot be configured.
        /// </summary>
        bool defaultSerialState;

        /// <summary>
        /// The is being logged
        /// </summary>
        bool isBeingLogged;

        /// <summary>
        /// The is being sent over serial
        /// </summary>
        bool isBeingSentOverSerial;

        /// <summary>
        /// The name
        /// </summary>
        string name;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardChannel" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="index">The index.</param>
        /// <param name="isLoggingConfigurable">IsLoggingConfigurable.</param>
        /// <param name="isSerialConfigurable">IsSerialConfigurable.</param>
        /// <param name="logChannels1">The log channels1.</param>
        /// <param name="telemetryChannels1">The telemetry channels1.</param>
        public StandardChannel(string name, byte index, IsConfigurable isLoggingConfigurable, IsConfigurable isSerialConfigurable, uint logChannels1, uint telemetryChannels1, bool defaultLogState = true, bool defaultSerialState = true)
        {
            this.defaultLogState = defaultLogState;
            this.defaultSerialState = defaultSerialState;

            this.Name = name;
            this.Index = index;
            this.IsLoggingEnabled = isLoggingConfigurable == IsConfigurable.Yes;
            // A non-configurable channel ignores the mask and takes its default. Index must be
            // 0–31, because the shift count wraps at 32.
            this.IsBeingLogged = IsLoggingEnabled ? (logChannels1 & (1u << index)) == (1u << index) : this.defaultLogState;

            this.IsSerialEnabled = isSerialConfigurable == IsConfigurable.Yes;
            this.IsBeingSentOverSerial = IsSerialEnabled ? (telemetryChannels1 & (1u << index)) == (1u << index) : this.defaultSerialState;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance can edit name.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can edit name; otherwise, <c>false</c>.
        /// </value>
        public bool CanEditName
        {
            get
            {
                return this.canEditName;
            }

            set
            {
                this.canEditName = value;
                this.RaisePropertyChanged(nameof(this.CanEditName));
            }
        }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>The offset.</value>
        public bool CanEditOffset
        {
            get
            {
                return this.canEditOffset;
            }

            set
            {
                this.canEditOffset = value;
                this.RaisePropertyChanged(nameof(this.CanEditOffset));
            }
        }

        /// <summary>
        /// Gets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public bool CanEditScale
        {
            get
            {
                return this.canEditScale;
            }

            set
            {
                this.canEditScale = value;
                this.RaisePropertyChanged(nameof(this.CanEditScale));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can edit units.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can edit units; otherwise, <c>false</c>.
        /// </value>
        public bool CanEditUnits
        {
            get
            {
                return this.canEditUnits;
            }

            set
            {
                this.canEditUnits = value;
                this.RaisePropertyChanged(nameof(this.CanEditUnits));
            }
        }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        /// <value>The channel.</value>
        public VBoxChannel Channel
        {
            get
            {
                // Each channel maps to a single flag bit. For example, index 3 gives 0x8.
                return (VBoxChannel)(1 << this.Index);
            }
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        public byte Index { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is being logged.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is being logged; otherwise, <c>false</c>.
        /// </value>
        public bool IsBeingLogged
        {
            get
            {
                return this.isBeingLogged;
            }

            set
            {
                // Writes to a non-configurable channel are replaced with the default. The change
                // event is still raised.
                this.isBeingLogged = (this.IsLoggingEnabled) ? value : this.defaultLogState;
                this.RaisePropertyChanged(nameof(this.IsBeingLogged));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is being sent over serial.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is being sent over serial; otherwise, <c>false</c>.
        /// </value>
        public bool IsBeingSentOverSerial
        {
            get
            {
                return this.isBeingSentOverSerial;
            }

            set
            {
                this.isBeingSentOverSerial = (this.IsSerialEnabled) ? value : this.defaultSerialState;
                this.RaisePropertyChanged(nameof(this.IsBeingSentOverSerial));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is logging enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is logging enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoggingEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is serial enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is serial enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSerialEnabled { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Properties the has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        /// <param name="standardChannels">The standard channels.</param>
        /// <param name="logChannels1">The log channels1.</param>
        /// <param name="telemetryChannels1">The telemetry channels1.</param>
        public static void PropertyHasChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e, StandardVBoxChannels standardChannels, ref uint logChannels1, ref uint telemetryChannels1)
        {
            var channel = (StandardChannel)sender;
            if (e.PropertyName == nameof(channel.IsBeingLogged))
            {
                // Only the bit for this channel is set or cleared. The other channels in the mask
                // are preserved.
                logChannels1 = channel.IsBeingLogged ? logChannels1 | (uint)(1 << channel.Index) : logChannels1 & ~(uint)(1 << channel.Index);
            }
            else if (e.PropertyName == nameof(channel.IsBeingSentOverSerial))
            {
                telemetryChannels1 = channel.IsBeingSentOverSerial ? telemetryChannels1 | (uint)(1 << channel.Index) : telemetryChannels1 & ~(uint)(1 << channel.Index);
            }

            // Any property change, including name or edit flags, marks the set as modified.
            standardChannels.IsModified = true;
        }

        #endregion
    }
}
