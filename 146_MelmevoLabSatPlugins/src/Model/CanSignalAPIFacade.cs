namespace Melmevo.LabSat.Plugins.Model {
    /// <summary>
    /// Exposes a Signal through ISignal for the automation interface. Every property reads and
    /// writes the wrapped Signal, which raises its own change notifications. No range checks are
    /// made here.
    /// </summary>
    public class CanSignalAPIFacade : ISignal {
        private Model.Signal signal = new Model.Signal();

        public CanFormat CanFormat {
            get {
                return signal.CanFormat;
            }
            set {
                signal.CanFormat = value;
            }
        }

        public bool Extended {
            get {
                return signal.Extended;
            }
            set {
                signal.Extended = value;
            }
        }

        /// <summary>
        /// Gets or sets the CAN Bus Identifier
        /// </summary>
        public uint Id {
            get {
                return signal.Id;
            }
            set {
                signal.Id = value;
            }
        }

        /// <summary>
        /// Gets or sets the byte length in the CAN Bus Data field for this signal
        /// </summary>
        public byte Length {
            get {
                return signal.Length;
            }
            set {
                signal.Length = value;
            }
        }

        /// <summary>
        /// Gets or sets the NumberFormat
        /// </summary>
        public NumberFormat NumberFormat {
            get {
                return signal.NumberFormat;
            }
            set {
                signal.NumberFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the Offset
        /// </summary>
        public double Offset {
            get {
                return signal.Offset;
            }
            set {
                signal.Offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of GPS data to transmit
        /// </summary>
        public SignalName Payload {
            get {
                return signal.Payload;
            }
            set {
                signal.Payload = value;
            }
        }

        /// <summary>
        /// Gets or sets the Scale
        /// </summary>
        public double Scale {
            get {
                return signal.Scale;
            }
            set {
                signal.Scale = value;
            }
        }

        /// <summary>
        /// Gets or sets the start byte in the CAN Bus Data field for this signal
        /// </summary>
        public byte StartByte {
            get {
                return signal.StartByte;
            }
            set {
                signal.StartByte = value;
            }
        }

        /// <summary>
        /// Returns the live wrapped instance rather than a copy, so later sets through this facade
        /// change it too.
        /// </summary>
        public Signal GetSignal() {
            return this.signal;
        }
    }
}
