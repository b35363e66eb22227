using Caliburn.Micro;
using System;
using System.ComponentModel;
using Melmevo.LabSat.Plugins.Properties;
using System.Security.Permissions;

namespace Melmevo.LabSat.Plugins.Model {
    /// <summary>
    /// Represents a signal to be output on the CAN bus
    /// </summary>
    [Serializable]
    public class Signal : PropertyChangedBase, IDataErrorInfo, ISignal {
        /// <summary>
        /// The defaults give a 2-byte unsigned, Intel-order speed signal at ID 0x100 with scale 10,
        /// and they pass every check in the indexer.
        /// </summary>
        private CanFormat canFormat = CanFormat.Intel;
        private bool extended = false;
        private uint id = 0x100;
        private byte length = 2;
        private NumberFormat numberFormat = NumberFormat.UnsignedInteger;
        private double offset = 0;
        private SignalName payload = SignalName.Speed;
        private double scale = 10;
        private byte startByte = 0;

        /// <summary>
        /// Gets or sets the CAN message bit order format
        /// </summary>
        public CanFormat CanFormat {
            get {
                return this.canFormat;
            }
            set {
                this.canFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the identifier is standard or extended
        /// </summary>
        public bool Extended {
            get {
                return this.extended;
            }
            set {
                this.extended = value;
                this.NotifyOfPropertyChange(() => this.Extended);
            }
        }

        /// <summary>
        /// Gets or sets the CAN Bus Identifier
        ///  NOTE that the bounds for extended identifiers are not validated here
        /// </summary>
        public uint Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
                this.NotifyOfPropertyChange(() => this.Id);
            }
        }

        /// <summary>
        /// Gets or sets the byte length in the CAN Bus Data field for this signal
        /// </summary>
        public byte Length {
            get {
                return this.length;
            }
            set {
                this.length = value;
                this.NotifyOfPropertyChange(() => this.Length);
            }
        }

        /// <summary>
        /// Gets or sets the NumberFormat
        /// </summary>
        public NumberFormat NumberFormat {
            get {
                return this.numberFormat;
            }
            set {
                this.numberFormat = value;
                this.NotifyOfPropertyChange(() => this.NumberFormat);
            }
        }

        /// <summary>
        /// Gets or sets the Offset
        /// </summary>
        public double Offset {
            get {
                return this.offset;
            }
            set {
                this.offset = value;
                this.NotifyOfPropertyChange(() => this.Offset);
            }
        }

        /// <summary>
        /// Gets or sets the type of GPS data to transmit
        /// </summary>
        public SignalName Payload {
            get {
                return this.payload;
            }
            set {
                this.payload = value;
                this.NotifyOfPropertyChange(() => this.Payload);
            }
        }

        /// <summary>
        /// Gets or sets the Scale
        /// </summary>
        public double Scale {
            get {
                return this.scale;
            }
            set {
                this.scale = value;
                this.NotifyOfPropertyChange(() => this.Scale);
            }
        }

        /// <summary>
        /// Gets or sets the start byte in the CAN Bus Data field for this signal
        /// </summary>
        public byte StartByte {
            get {
                return this.startByte;
            }
            set {
                this.startByte = value;
                this.NotifyOfPropertyChange(() => this.StartByte);
            }
        }

        /// <summary>
        /// Per-property IDataErrorInfo check. It returns a message for an invalid Id, Length or
        /// StartByte, and null for a valid value or any other property name.
        /// </summary>
        public string this[string columnName] {
            get {
                string result = null;
                switch (columnName) {
                    case "Id":
                        // Id is unsigned, so the >= 0 tests always hold and only the upper bound
                        // matters. 536870911 is 0x1FFFFFFF, the 29-bit limit, and 2047 is 0x7FF,
                        // the 11-bit limit. An ID such as 0x800 passes only when Extended is true.
                        if (this.Extended && (this.Id >= 0 && this.Id <= 536870911) || !this.Extended && (this.Id >= 0 && this.Id <= 2047))
                            break;
                        if (this.Extended && (this.Id < 0 || this.Id > 536870911))
                            result = "Extended IDs must be between 0x0 and 0x1FFFFFFF";
                        else
                            result = "Standard IDs must be between 0x0 and 0x7FF";
                        break;
                    case "Length":
                        // A CAN data field carries at most 8 bytes, so the length must be 1 to 8,
                        // and 0 is rejected.
                        if (this.Length > 0 && this.Length <= 8)
                            break;
                        result = "Each signal can only be from 1 to 8 bytes long";
                        break;
                    case "StartByte":
                        // Start byte is an index into the 8-byte data field, so it must be 0 to 7.
                        if (this.StartByte >= 0 && this.StartByte <= 7)
                            break;
                        result = "Start byte must be between 0 and 7";
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Always null. Errors are reported only per property, through the indexer.
        /// </summary>
        public string Error {
            get {
                return null;
            }
        }
    }
}
