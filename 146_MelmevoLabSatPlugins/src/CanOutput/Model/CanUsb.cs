using System;
using System.Collections.Generic;
using System.Text;

namespace Melmevo.LabSat.Plugins.CanOutput.Model {
    /// <summary>
    /// Wraps one adapter, addressed by serial number, through the native CANUSB calls. A port
    /// handle of 0 means the port is not open, and Status, Close, Open and Dispose all key off that
    /// value.
    /// </summary>
    public class CanUsb : IDisposable {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Single status bits from canusb_Status. Status compares the whole returned value against
        /// each of these in turn.
        /// </summary>
        private const int StatusReceiveFifoFull = 0x01;
        private const int StatusTransmitFifoFull = 0x02;
        private const int StatusErrorWarning = 0x04;
        private const int StatusDataOverrun = 0x08;
        private const int StatusErrorPassive = 0x20;
        private const int StatusArbitrationLost = 0x40;

        /// <summary>
        /// The flags value that marks a frame as carrying a 29-bit extended identifier in Transmit.
        /// </summary>
        private const byte ExtendedFrameFlag = 0x80;

        private uint portHandle;
        private Lawicel.CANUSB.CANMsgCallbackDef rxHandler;

        /// <summary>
        /// Create an instance of a CANUSB adaptor object
        /// </summary>
        /// <param name="serialNumber">String representation of the the serial number of the CAN USB device, e.g. "LBSC"</param>
        public CanUsb(string serialNumber, CanBaudRates baudRate) {
            this.SerialNumber = serialNumber;
            this.BaudRate = baudRate;

            //Try to set the baud rate on the CAN USB device
            CanUsbComponent.CanUsbComponentClass canDevice = new CanUsbComponent.CanUsbComponentClass();
            // The bus is opened here only to read the adapter version, and it is closed again
            // below. The port that carries traffic is opened later by Open.
            canDevice.OpenCanBus(serialNumber, CanUsbComponent.ECanBps.ECanBps500KBps);

            String versioninfo = canDevice.AdaptorVersion;

            if (!String.IsNullOrEmpty(versioninfo)) {
                // AdaptorVersion must start with four decimal digits. Digits 1 and 2 give the
                // hardware major.minor and digits 3 and 4 the software, so "1234" gives HW 1.2 and
                // SW 3.4. A shorter string or a non-digit throws here.
                HardwareVersion = new Version(Int32.Parse(versioninfo.Substring(0, 1)), Int32.Parse(versioninfo.Substring(1, 1)));
                SoftwareVersion = new Version(Int32.Parse(versioninfo.Substring(2, 1)), Int32.Parse(versioninfo.Substring(3, 1)));

                Logger.Trace("HW Version = {0}", HardwareVersion);
                Logger.Trace("SW Version = {0}", SoftwareVersion);
            }

            // A failed close is retried once. A second failure is only logged, so construction
            // still completes.
            try {
                canDevice.CloseCanBus();
            } catch (Exception) {
                Logger.Warn("Exception setting baud rate, attempting to close and retry");

                try {
                    canDevice.CloseCanBus();
                } catch (Exception ex) {
                    Logger.TraceException("Couldn't close CAN USB Channel", ex);
                }
            }

        }

        /// <summary>
        /// A dictionary of connected CAN USB devices, with the serial number as key and optional name as a value.
        /// This value will be null if the driver dll doesnt support retrieval of the device name
        /// </summary>
        public static Dictionary<string, string> AvailableDevices {
            get {
                // Each read enumerates again and briefly opens and closes every connected adapter.
                return GetCanUSBDevices();
            }
        }

        /// <summary>
        /// The Hardware Version of the device
        /// </summary>
        public Version HardwareVersion { get; protected set; }

        /// <summary>
        /// The Software Version of the device
        /// </summary>
        public Version SoftwareVersion { get; protected set; }

        /// <summary>
        /// The serial number of the Can USB Device
        /// </summary>
        public string SerialNumber { get; protected set; }

        /// <summary>
        /// The Baud Rate of the Can USB, measured in CanBaudrates
        /// </summary>
        public CanBaudRates BaudRate { get; protected set; }

        /// <summary>
        /// If the driver libraries support getting the device name, this will be populated
        /// </summary>
        public string DeviceName { get; protected set; }

        /// <summary>
        /// Returns whether the CAN USB Port is open or not
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Returns the status flags for the CAN USB
        /// </summary>
        public CanUsbComponent.CanStatusFlags Status {
            get {
                CanUsbComponent.CanStatusFlags flags = new CanUsbComponent.CanStatusFlags();

                // With no open port, every flag stays false.
                if (portHandle == 0) return flags;

                int status = Lawicel.CANUSB.canusb_Status(portHandle);

                // Only an exact single-bit value sets its matching flag, and every other value
                // sets BusError. At most one flag is true per read.
                switch (status) {
                    case StatusReceiveFifoFull:
                        flags.RxFifoFull = true;
                        break;
                    case StatusTransmitFifoFull:
                        flags.TxFifoFull = true;
                        break;
                    case StatusErrorWarning:
                        flags.ErrorWarning = true;
                        break;
                    case StatusDataOverrun:
                        flags.DataOverrun = true;
                        break;
                    case StatusErrorPassive:
                        flags.ErrorPassive = true;
                        break;
                    case StatusArbitrationLost:
                        flags.ArbitrationLost = true;
                        break;
                    default:
                        flags.BusError = true;
                        break;
                }

                return flags;
            }
        }

        /// <summary>
        /// Close the CAN Port
        /// </summary>
        /// <returns></returns>
        public bool Close() {
            Logger.Trace("Closing channel");

            if (portHandle != 0) {
                try {
                    Lawicel.CANUSB.canusb_Close(portHandle);
                } catch (Exception) {
                    // do nothing
                } finally {
                    // The handle is cleared even if the native close throws, so a later Open opens
                    // a fresh port instead of returning early.
                    this.IsOpen = false;
                    this.portHandle = 0;
                }
            }

            // Always true, whether or not a port was open.
            return true;
        }

        /// <summary>
        /// Open the CAN Bus port
        /// </summary>
        public void Open() {
            Logger.Trace("Opening channel");

            // When already open, the existing handle and callback are kept.
            if (portHandle != 0) return;

            // The baud rate is passed as the enum's numeric value in text form.
            portHandle = Lawicel.CANUSB.canusb_Open(this.SerialNumber, ((int)this.BaudRate).ToString(), 0, 0xFFFFFFFF, 1);

            // The delegate is held in a field so the garbage collector cannot reclaim it while
            // native code still holds the callback.
            this.rxHandler = canRxData;

            Lawicel.CANUSB.canusb_setReceiveCallBack(portHandle, this.rxHandler);

            this.IsOpen = true;
        }

        /// <summary>
        /// Transmits a CAN message
        /// </summary>
        /// <param name="frame">The Can message to transmit</param>
        /// <returns></returns>
        public int Transmit(Lawicel.CANUSB.CANMsg frame) {
            // Only a flags value of exactly 0x80 counts as extended. Any other flags value is
            // checked against the 11-bit range of 0x7FF.
            switch (frame.flags) {
                case ExtendedFrameFlag:
                    if (frame.id > 0x1FFFFFFF) {
                        throw new ArgumentException("Extended CAN message identifier out of range (0 <= ID <= 0x1FFFFFFF)", "frame");
                    }
                    break;
                default:
                    //Safe to assume the format is standard
                    if (frame.id > 0x7FF) {
                        throw new ArgumentException("Standard CAN message identifier out of range (0 <= ID <= 0x7FF)", "frame");
                    }
                    break;
            }

            // The driver's result code is returned unchanged.
            return Lawicel.CANUSB.canusb_Write(portHandle, ref frame);
        }

        /// <summary>
        /// Disposes of the CanUSB port
        /// </summary>
        public void Dispose() {
            if (portHandle == 0) return;

            try {
                Lawicel.CANUSB.canusb_Close(portHandle);
            } catch (Exception ex) {
                Logger.InfoException("Couldn't close when disposing", ex);
            }
        }

        /// <summary>
        /// Gets a Dictionary of serial numbers of connected CAN USB devices.
        /// </summary>
        /// <returns>A Dictionary of serial numbers of connected CAN USB devices  with the serial number as key and optional device name as value</returns>
        private static Dictionary<string, string> GetCanUSBDevices() {
            Dictionary<string, string> Devices = new Dictionary<string, string>();
            StringBuilder sb;
            int numServers;
            uint hObj;
            int err;
            int i;

            try {
                sb = new StringBuilder(32);
                // Returns the adapter count and writes the first serial number into sb. Later
                // serial numbers come from getNextAdapter.
                numServers = Lawicel.CANUSB.canusb_getFirstAdapter(sb, sb.Capacity);

                for (i = 0; i < numServers; i++) {
                    err = 0;
                    if (i > 0)
                        err = Lawicel.CANUSB.canusb_getNextAdapter(sb, sb.Capacity);
                    // A failed step skips this adapter and the loop moves to the next one.
                    if (err < 0)
                        continue;

                    // The serial number is copied out here because sb is reused for the version
                    // string below.
                    string serialNumber = sb.ToString();

                    /* Ignore errors for now */
                    /* Open the adapter using bogus values */
                    hObj = Lawicel.CANUSB.canusb_Open(serialNumber, "500", 0, 0xFFFFFFFF, 1);
                    if (hObj == 0)
                        continue;

                    /* request version info to query for connection */
                    /* Ignore port speed errors for now */
                    err = Lawicel.CANUSB.canusb_VersionInfo(hObj, sb);
                    if (err < 0)
                        continue;

                    // The second '-'-separated field becomes the device name, so "a - b - c" gives
                    // "b". An adapter whose version text has no '-' is left out.
                    string[] parts = Array.ConvertAll(sb.ToString().Split('-'), part => part.Trim());

                    if (parts.Length >= 2) {
                        // Add throws on a repeated serial number, and the catch below then ends
                        // enumeration.
                        Devices.Add(serialNumber, parts[1]);
                    }

                    /* Close adapter */
                    Lawicel.CANUSB.canusb_Close(hObj);
                }
            } catch (Exception ex) {
                // Any exception ends enumeration, and the devices found so far are still returned.
                Logger.WarnException("Getting CAN USB Devices from Can Library", ex);
            }

            return Devices;
        }

        /// <summary>
        /// Called when data is received from the CAN Bus
        /// </summary>
        /// <param name="messageIn">A structure containing the CAN bus message, with the flag, ID, length and data.</param>
        private void canRxData(ref Lawicel.CANUSB.CANMsgCallback messageIn) {
            byte[] b = BitConverter.GetBytes(messageIn.data);
        }
    }
}
