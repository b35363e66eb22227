using System;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The port members the unit set-up modules call beside the standard protocol: whether the
    /// unit is streaming, quieting it without waiting for the reply, the progress of long
    /// transfers and the shorter call forms.
    /// </summary>
    public partial class ComPort
    {
        private string progressText = string.Empty;
        private double percentComplete;

        /// <summary>
        /// True when the unit is streaming data on the open port (bytes are waiting or arrive
        /// within a tenth of a second).
        /// </summary>
        public bool IsReceivingComms
        {
            get
            {
                if (!IsOpen)
                {
                    return false;
                }
                if (BytesToRead > 0)
                {
                    return true;
                }
                new DelayTimer(100).Delay(100);
                return BytesToRead > 0;
            }
        }

        /// <summary>The text shown beside the progress of a long transfer.</summary>
        public string ProgressText
        {
            get => progressText;
            set
            {
                progressText = value;
                RaisePropertyChanged(nameof(ProgressText));
            }
        }

        /// <summary>How far a long transfer has got, 0 to 100.</summary>
        public double PercentComplete
        {
            get => percentComplete;
            set
            {
                percentComplete = value;
                RaisePropertyChanged(nameof(PercentComplete));
            }
        }

        /// <summary>
        /// Silences the unit's serial output (or lets it stream again) without waiting for its
        /// acknowledgement; what it still sends is dropped.
        /// </summary>
        public bool SetQuietNoWaitForResponse_StandardProtocol(bool quiet)
        {
            if (!IsOpen)
            {
                return false;
            }
            bool sent = TxData(StandardProtocol.VBoxRequest(VBoxSubCommand.Quiet, quiet ? StandardProtocol.QuietOn : (byte)0));
            FlushRxTx();
            return sent;
        }

        /// <summary>
        /// Silences the unit's serial output (or lets it stream again) without waiting for the
        /// line to fall silent.
        /// </summary>
        public bool SetQuiet_StandardProtocol(bool quiet) => SetQuiet_StandardProtocol(quiet, false);

        /// <summary>
        /// Stops (or starts again) the unit's GPS engine without quieting the unit first.
        /// </summary>
        public bool StopGPS(bool stop) => StopGPS(stop, false);

        /// <summary>
        /// Makes the unit check the CAN bit rate again over the standard protocol.
        /// </summary>
        public bool ReScanCan_StandardProtocol() => ReScanCan(ProtocolTypes.Standard);
    }
}
