/*
 * Drives a LabSat unit through a hardware abstraction layer over two paths. Bulk samples move over
 * the DIO stream interface. FPGA registers are reached byte by byte through a 3-bit address on
 * dedicated pins and an 8-bit data bus on port A, with write and read strobes. Initialise must run
 * first: it validates the device, stores Index, configures the port, caches the EEPROM and reads
 * the attenuation, and later members depend on Index, Config or that cache. Multi-step register
 * sequences are serialized with the _databus lock, and the level of the RecordReplay pin (B0)
 * decides how streams are opened and closed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using Melmevo.LabSat.FileFormat;
using Melmevo.LabSat.Properties;

namespace Melmevo.LabSat.Implementation
{
    internal abstract class LabSatBase : ILabSat
    {
        /// <summary>
        /// Block size in 16-bit words used by the parameterless OpenReadStream; it matches the
        /// 81840-short frames read by the recorder.
        /// </summary>
        protected const int DefaultReadBlockSize = 81840;
        protected const int DefaultWriteBlockSize = 81840;
        /// <summary>
        /// Number of attempts TryAndThenPoll gives an FPGA command when polling times out.
        /// </summary>
        protected internal const int Retries = 3;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards multi-step register sequences: selecting an address and then moving a byte must
        /// not interleave with another thread's sequence, because the address pins and the data bus
        /// are shared.
        /// </summary>
        protected object _databus = new object();

        /// <summary>
        /// Cached copy of the FPGA EEPROM, filled by Initialise through ReadEeprom; SerialNumber
        /// and LabSatType read from it, and WriteEepromBytes keeps it in step with writes.
        /// </summary>
        protected byte[] _eeprom;

        protected internal IHardwareAbstractionLayer _hal;

        // fields to store cached (expensive to query) values for record/replay and databus used by the stream open/close functions
        protected ulong _dioSerialNumber;

        /// <summary>
        /// Stays Unset until LabSatType first decodes the EEPROM model string; after that the
        /// decoded value is returned without reading the EEPROM again.
        /// </summary>
        protected LabSatType _labSatType = LabSatType.Unset;

        /// <summary>
        /// Null until LabSatType runs; every branch of its decoding sets both _record and _replay.
        /// </summary>
        protected bool? _record = null;

        protected bool? _replay = null;

        protected byte _attenuation = 0x00; // assume an attenuation of 0dB until we've checked with the LabSat

        protected LabSatBase(IHardwareAbstractionLayer hal)
        {
            // Milliseconds slept between FPGA ready checks in PollFpga; Timeout is this times
            // MaxFpgaPolls, so 2 × 150 = 300.
            FpgaPollDelay = 2;

            // For 0.75 seconds @ 2 msec per try
            MaxFpgaPolls = 150;
            _hal = hal;
        }

        public abstract int Version { get; }

        protected internal int MaxFpgaPolls { get; set; }

        protected internal int FpgaPollDelay { get; set; }

        /// <summary>
        /// Reading compares the first output-mask byte with 10. Setting writes mask 10 for input or
        /// 11 for output and re-applies the current pin states from DioReadAll, so the outputs keep
        /// their levels. Each set is a hardware call, and TxData and RxData make it on every byte.
        /// </summary>
        protected virtual bool DataBusInputMode
        {
            get { return _hal.DioConfigurationQuery(Index).OutMask[0] == 10; }

            set
            {
                _hal.DioConfigureEx(Index, new byte[] { (byte) (value ? 10 : 11) }, _hal.DioReadAll(Index), new byte[4]);
            }
        }

        /// <summary>
        /// The getter halves the raw byte and the setter doubles the value and truncates it to a
        /// byte. So 3.5 gives 7 and reads back as 3.5, while 3.3 gives 6.6, stored as 6, and reads
        /// back as 3.0.
        /// </summary>
        public float Attenuation
        {
            get { return (float) (_attenuation * 0.5); }

            set
            {
                var rawAttenuation = (byte) (value * (float) 2);
                SetAttenuation(rawAttenuation);
                // The getter returns this cached byte; it does not read the unit.
                _attenuation = rawAttenuation;
            }
        }

        /// <summary>
        /// Writes the raw byte to the attenuation register: output mode, select
        /// Config.AddressOutAtten, then strobe the byte out. A HardwareException is discarded and
        /// the unit is left as it was.
        /// </summary>
        protected virtual void SetAttenuation(byte b)
        {
            try
            {
                lock (_databus)
                {
                    DataBusInputMode = false;
                    SetAddress(Config.AddressOutAtten);
                    TxData(b);
                }
            }
            catch (HardwareException)
            {
            }
        }

        /// <summary>
        /// Treats 0xFF as no valid value yet and reads again. readCount is checked before each
        /// read, so at most 11 reads happen. After that, or on a HardwareException, it falls back
        /// to 0x00, which is 0 dB.
        /// </summary>
        protected internal virtual byte GetAttenuation()
        {
            try
            {
                byte attenuation = 0xFF;

                int readCount = 0;

                while (attenuation == 0xFF)
                {
                    // Try to read up to 11 times
                    if (readCount++ > 10)
                    {
                        return 0x00;
                    }

                    lock (this._databus)
                    {
                        this.DataBusInputMode = true;
                        this.SetAddress(this.Config.AddressOutAtten);
                        attenuation = this.RxData();
                    }
                }

                return attenuation;
            }
            catch (HardwareException)
            {
               return 0x00; // normal attenuation
            }
        }

        #region ILabSat2 Members

        /// <summary>
        /// Reads a status block from the FPGA: after selecting address 1 and then 0, it discards 14
        /// bytes, takes the 15th as buffer fullness and the 16th as PeakBufferLevel.
        /// </summary>
        public virtual int BufferLevel
        {
            get
            {
                int i;
                byte fullness;
                lock (_databus)
                {
                    DataBusInputMode = true;
                    SetAddress(1);
                    SetAddress(0);

                    for (i = 0; i < 14; i++)
                    {
                        RxData();
                    }

                    fullness = RxData();

                    PeakBufferLevel = RxData();
                }

                // Fullness is scaled as a percentage of 256 and truncated: 128 gives 50 and 255
                // gives 99, so 100 is never returned.
                return (int) (fullness*100.0/256.0);
            }
        }

        /// <summary>
        /// Updated as a side effect of reading BufferLevel; it holds the raw byte, not a
        /// percentage.
        /// </summary>
        public virtual byte PeakBufferLevel { get; protected set; }
        #endregion

        #region ILabSat Members

        /// <summary>
        /// Index is set only after both checks pass, and Configure, ReadEeprom and GetAttenuation
        /// all reach the device through it, so their order after that assignment matters.
        /// </summary>
        public virtual void Initialise(uint index)
        {
            uint nbrDevices = _hal.GetDevices();

            // The index must be below 32 and its bit must be set in the device bitmask, so a mask
            // of 0b101 accepts 0 and 2 and rejects 1.
            if (index >= 32u || (nbrDevices & (1u << ((int) index))) == 0)
            {
                throw new ArgumentException("Invalid LabSat index");
            }

            // Cached so ReInit can find this unit again by serial number rather than by index.
            _dioSerialNumber = _hal.GetDeviceSerialNumber(index);

            AIOUSB.DeviceInfo deviceInfo = _hal.QueryDeviceInfo(index);
            if (deviceInfo.Pid != 32783)
            {
                throw new ArgumentException("Invalid PID at given index");
            }

            Index = index;
            Configure();

            _eeprom = ReadEeprom();

            Powered = true;

            // Replaces the assumed 0 dB default with the value read from the unit.
            _attenuation = GetAttenuation();
        }

        /// <summary>
        /// Re-enumerates devices, finds the unit by the serial cached in Initialise and runs
        /// Initialise again. It returns false when the serial is not found or a test DioReadAll
        /// throws. Exceptions from Initialise itself are not caught here.
        /// </summary>
        public virtual bool ReInit()
        {
            _hal.ClearDevices();
            _hal.GetDevices();
            uint index = _hal.GetDeviceBySerialNumber(_dioSerialNumber);
            if (index == _hal.NoDeviceId)
            {
                return false;
            }

            Initialise(index);
            try
            {
                _hal.DioReadAll(Index);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the stream clocks to 0, 0 and puts the data bus into output mode (mask 11),
        /// carrying over the current pin levels read by DioReadAll.
        /// </summary>
        public virtual void Configure()
        {
            _hal.DioStreamSetClocks(Index, 0, 0);

            _hal.DioConfigureEx(Index, new byte[] { 11 }, _hal.DioReadAll(Index), new byte[4]);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public void Upgrade(string upgradeFileName)
        {
            Upgrade(new Upgrade(upgradeFileName));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        internal void Upgrade(Upgrade upgrade)
        {
            // The unit name must match exactly. The serial must equal SerialNumber unless the
            // file's serial is blank or "000000", either of which is accepted for any unit.
            // SerialNumber reads the cached EEPROM, so Initialise must have run.
            if (!"LabSat".Equals(upgrade.ForUnit))
            {
                throw new HardwareException("Upgrade file is for wrong unit type");
            }
            if (!SerialNumber.Equals(upgrade.ForSerial) && !string.IsNullOrWhiteSpace(upgrade.ForSerial) &&
                !"000000".Equals(upgrade.ForSerial))
            {
                throw new HardwareException("Upgrade file is not for this unit");
            }
            // Each section is written at the same start address to both the FPGA EEPROM and the
            // DIO device's custom EEPROM.
            foreach (DataSection ds in upgrade.Sections)
            {
                WriteEepromBytes(ds.Start, ds.Data);
                WriteDioEepromBytes(ds.Start, ds.Data);
            }
        }

        /// <summary>
        /// Total FPGA poll wait in milliseconds. Setting it keeps FpgaPollDelay and divides with
        /// truncation: 301 with a delay of 2 gives 150 polls, which reads back as 300.
        /// </summary>
        internal int Timeout
        {
            get { return FpgaPollDelay*MaxFpgaPolls; }
            set { MaxFpgaPolls = value/FpgaPollDelay; }
        }

        public IScenario GetScenario(string fileName)
        {
            var scenarioFactory = new ScenarioFactory();
            return scenarioFactory.GetFile(this, fileName);
        }

        public ILabSatAction GetRecorder(string fileName)
        {
            return GetRecorder(GetScenario(fileName));
        }

        public ILabSatAction GetRecorder(IScenario scenario)
        {
            var actionFactory = new ActionFactory();
            return actionFactory.GetRecord(this, scenario);
        }

        public ILabSatAction GetReplayer(string fileName)
        {
            return GetReplayer(GetScenario(fileName));
        }

        public ILabSatAction GetReplayer(IScenario scenario)
        {
            var actionFactory = new ActionFactory();
            return actionFactory.GetReplay(this, scenario);
        }

        // counts in 16 byte words
        public virtual void OpenReadStream(int blockSizeIn16BitWords)
        {
            // Ensure the port bit configuration is correct
            try
            {
                // A failure is logged at debug level and ignored, so opening works whether or not
                // a stream was already open.
                _hal.DioStreamClose(Index);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }

            // In LabSat Version 3, B0 is now Record/Replay select. So if using the databus, we need to set B0 to write (0), before disabling the databus, otherwise, after we disable the databus the fpga will think we're reading

            // B0 low indicates replay, so the unit has to be switched over to record first
            if (!_hal.DioRead1(Index, Config.RecordReplay))
            {
                // Write a block of FFs
                int bytesTransferred = 0;
                // Switch-over from replay. A block of 0xFFFF words goes out through a temporary
                // write stream, and 0x01 at FPGA address 7 disables the databus. Then B0 is
                // raised, a block is read and discarded through a temporary read stream, and
                // address 7 is set back to 0x00. Only the address-7 writes run under the lock.
                var data = new short[blockSizeIn16BitWords];
                for (int i = 0; i < data.Length; ++i)
                {
                    data[i] = -1;
                }
                _hal.DioSetStreamingBlockSize(Index, blockSizeIn16BitWords);
                _hal.DioStreamOpen(Index, false); // Open the DIO interface for writing.
                _hal.DioStreamFrame(Index, blockSizeIn16BitWords, ref data, ref bytesTransferred);

                _hal.DioStreamClose(Index);

                lock (_databus)
                {
                    SetAddress(7); // Select fpga address 0x07
                    TxData(0x01); // Write a 0x01 to disable the databus via the fpga logic (FWRev4+)
                }

                // Write B0 high - indicates record
                SetRecordReplayPin(LabSatMode.Record);

                // The contents of this read are thrown away; only the transfer itself is needed.
                data = new short[blockSizeIn16BitWords];
                _hal.DioSetStreamingBlockSize(Index, blockSizeIn16BitWords);
                _hal.DioStreamOpen(Index, true); // Open the DIO interface for reading.
                _hal.DioStreamFrame(Index, blockSizeIn16BitWords, ref data, ref bytesTransferred);
                _hal.DioStreamClose(Index);

                lock (_databus)
                {
                    SetAddress(7); // Select fpga address 0x07
                    TxData(0x00); // Write a 0x00
                }
            }

            // Write B0 high - indicates record
            SetRecordReplayPin(LabSatMode.Record);

            // The FIFO is cleared after B0 is set to record and before the real stream opens, so
            // the first frame read comes after the reset.
            ResetFpgaFifo();

            _hal.DioSetStreamingBlockSize(Index, blockSizeIn16BitWords);
            // Left open for ReadShorts until CloseStream ends it.
            _hal.DioStreamOpen(Index, true);
        }

        // counts in 16 byte words
        public virtual void OpenWriteStream(int blockSizeIn16BitWords)
        {
            // Ensure the port bit configuration is correct
            try
            {
                // As in OpenReadStream, a failed close of a previous stream is only logged.
                _hal.DioStreamClose(Index);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }

            // In LabSat Version 3, B0 is now Record/Replay select. So if using the databus, we need to set B0 to write (0), before disabling the databus, otherwise, after we disable the databus the fpga will think we're reading

            // B0 high indicates record, so the unit has to be switched over to replay first
            if (_hal.DioRead1(Index, Config.RecordReplay))
            {
                // Switch-over from record. The databus is disabled through address 7 first, then
                // B0 is lowered, one block of 0xFFFF words is written through a temporary stream,
                // and address 7 is reset to 0x00. Unlike OpenReadStream, the whole sequence runs
                // inside the lock.
                lock (_databus)
                {
                    // B0 would be 1 here, indicating record, which is wrong...

                    // Disable databus - write 0x1 to fpga address 0x7
                    Logger.Debug("Was read, switching to write with funky shit");
                    Logger.Trace("Set address to 0x7");
                    SetAddress(7);
                    Logger.Trace("Tx 0x1");
                    TxData(0x01);

                    // Go into a write with junk
                    int bytesTransferred = 0;
                    var data = new short[blockSizeIn16BitWords];
                    for (int i = 0; i < data.Length; ++i)
                    {
                        data[i] = -1;
                    }

                    // First set B0 low to indicate write (replay)
                    Logger.Trace("Switch to replay mode (B0 low)");
                    SetRecordReplayPin(LabSatMode.Replay);

                    _hal.DioSetStreamingBlockSize(Index, blockSizeIn16BitWords);
                    Logger.Trace("Open temporary write stream");
                    _hal.DioStreamOpen(Index, false); // Open the DIO interface for writing.
                    Logger.Trace("Read in FFs");
                    _hal.DioStreamFrame(Index, blockSizeIn16BitWords, ref data, ref bytesTransferred);
                    Logger.Trace("Close temporary write stream");
                    _hal.DioStreamClose(Index);

                    Logger.Trace("Set address to 0x7");
                    SetAddress(7); // Select fpga address 0x07
                    Logger.Trace("Tx 0x0");
                    TxData(0x00); // Write a 0x00
                }
            }

            // so B0 = 0 indicates write with the databus enabled
            SetRecordReplayPin(LabSatMode.Replay);

            // The FIFO is reset with B0 low, before the write stream opens.
            ResetFpgaFifo();

            _hal.DioSetStreamingBlockSize(Index, blockSizeIn16BitWords);

            _hal.DioStreamOpen(Index, false); // Open the DIO interface for writing.
        }

        public virtual void OpenReadStream()
        {
            OpenReadStream(DefaultReadBlockSize);
        }

        public virtual void OpenWriteStream()
        {
            OpenWriteStream(DefaultWriteBlockSize);
        }

        /// <summary>
        /// The shutdown branch is chosen by the current B0 level, so it relies on the matching Open
        /// method having set B0. Each branch opens a temporary stream with a 4096-word block size
        /// and transfers two frames of 8192 words.
        /// </summary>
        public virtual void CloseStream()
        {
            _hal.DioStreamClose(Index);

            // these functions are called from all the processes that open an AIOUSB stream. These will also be the processes that set the record or replay flag. Thus, by checking the state of B0 here, we know what to do at the end of the process
            if (!_hal.DioRead1(Index, Config.RecordReplay))
            {
                // if B0 was 0 (WRITE), then the stream was being used for replay, and now we've finished

                // to close the connection without incident we need to break a deadlock (ring-buffer overflow writing in the Adapter.dll)!
                int bytesTransferred = 0;
                var retVal = new short[8192];
                for (int i = 0; i < retVal.Length; ++i)
                {
                    retVal[i] = -1;
                }

                // Two frames of 0xFFFF words are written, then the stream is closed again.
                _hal.DioSetStreamingBlockSize(Index, 4096);
                _hal.DioStreamOpen(Index, false);
                _hal.DioStreamFrame(Index, retVal.Length, ref retVal, ref bytesTransferred);

                // send a second set of ff
                _hal.DioStreamFrame(Index, retVal.Length, ref retVal, ref bytesTransferred);

                _hal.DioStreamClose(Index);
            }
            else
            {
                // if B0 was 1 (READ), then the stream was being used for recording, and now we've finished

                byte populatedDioByte;
              
                    // Before the read shutdown, the byte at Config.AddressDioControl is saved and
                    // 0x01 is written to address 7.
                    lock (_databus)
                    {
                        Console.WriteLine("CloseStream entering lock");

                        DataBusInputMode = true;
                        SetAddress(Config.AddressDioControl);
                        populatedDioByte = RxData(); // read out data bus before we change into output mode
                        DataBusInputMode = false;

                        SetAddress(7); // Select fpga address 0x07

                        TxData(0x01); // Write a 0x01 on address 7, to disable the databus via the fpga logic (FWRev4+)

                        Console.WriteLine("CloseStream exiting lock");
                    }

                // to close the connection without incident we need to break a deadlock (ring-buffer overflow writing in the Adapter.dll)!
                int bytesTransferred = 0;
                // Here the buffer is the read target, and the 0xFFFF fill is overwritten by
                // whatever is received.
                var retVal = new short[8192];
                for (int i = 0; i < retVal.Length; ++i)
                {
                    retVal[i] = -1;
                }

                _hal.DioSetStreamingBlockSize(Index, 4096);
                _hal.DioStreamOpen(Index, true);
                _hal.DioStreamFrame(Index, retVal.Length, ref retVal, ref bytesTransferred);

                // send a second set of ff
                _hal.DioStreamFrame(Index, retVal.Length, ref retVal, ref bytesTransferred);

                _hal.DioStreamClose(Index);

                // Writes the saved byte back to address 7 with bit 0 cleared, so 0x0B becomes
                // 0x0A. This clears the bit that was set above to disable the databus.
                lock (_databus)
                {
                    Console.WriteLine("CloseStream 2 entering lock");

                    DataBusInputMode = false;
                    SetAddress(7); // Select fpga address 0x07
                    TxData((byte)(populatedDioByte & 0xFE)); // Write back the data bus value with bit 0 cleared on address 7

                    Console.WriteLine("CloseStream 2 exiting lock");
                }
            }
        }

        /// <summary>
        /// Reads one frame of up to length shorts from the open stream. Record comes from the
        /// EEPROM model string, so a replay-only unit throws before any transfer. Zero bytes on a
        /// non-empty request raises HardwareException with code -1, which the recorder treats as a
        /// reason to reconnect.
        /// </summary>
        public virtual short[] ReadShorts(int length)
        {
            if (!Record)
            {
                throw new InvalidOperationException("LabSat does not support recording");
            }

            short[] retVal = new short[length];

            int bytesTransferred = 0;

            _hal.DioStreamFrame(Index, retVal.Length, ref retVal, ref bytesTransferred);

            if (bytesTransferred == 0 && retVal.Length > 0)
            {
                throw new HardwareException("0 bytes read", -1);
            }

            // Trim array down to actual bytes received
            var final = new short[bytesTransferred / sizeof(Int16)];
            // The result holds bytesTransferred / 2 shorts, rounded down: 163680 bytes give 81840
            // shorts and 1001 bytes give 500.
            Array.Copy(retVal, final, final.Length);

            return final;
        }

        /// <summary>
        /// Writes the whole array as one frame on the open write stream; the replay check and the
        /// zero-byte rule mirror ReadShorts.
        /// </summary>
        public virtual void WriteShorts(short[] shorts)
        {
            if (!Replay)
            {
                throw new InvalidOperationException("LabSat does not support replay");
            }

            int bytesTransferred = 0;

            _hal.DioStreamFrame(Index, shorts.Length, ref shorts, ref bytesTransferred);

            if (bytesTransferred == 0 && shorts.Length > 0)
            {
                throw new HardwareException("0 bytes written", -1);
            }
        }

        /// <summary>
        /// Overload for unmanaged buffers; count is passed where the array overload passes its
        /// length.
        /// </summary>
        public virtual void WriteShorts(IntPtr shortsPointer, int count)
        {
            if (!Replay)
            {
                throw new InvalidOperationException("LabSat does not support replay");
            }

            int bytesTransferred = 0;

            _hal.DioStreamFrame(Index, count, shortsPointer, ref bytesTransferred);

            if (bytesTransferred == 0 && count > 0)
            {
                throw new HardwareException("0 bytes written", -1);
            }
        }

        /// <summary>
        /// Writes command 128 to the EEPROM command address and waits for the FPGA ready flag,
        /// retrying on timeout. It takes no lock of its own; ReadEeprom and WriteEepromBytes call
        /// it while holding _databus.
        /// </summary>
        public virtual void ResetFpgaCounters()
        {
            TryAndThenPoll(delegate
            {
                DataBusInputMode = false;
                SetAddress(Config.AddressEepromCommand);
                TxData(128);
            });
        }

        /// <summary>
        /// Pulses the write pin low then high with the FIFO-reset address selected; no data byte is
        /// placed on port A.
        /// </summary>
        public virtual void ResetFpgaFifo()
        {
            lock (_databus)
            {

                Console.WriteLine("Reset FPGA entering lock");


                DataBusInputMode = false;
                SetAddress(Config.AddressFifoReset);
                _hal.DioWrite1(Index, Config.PinWrite, false);
                _hal.DioWrite1(Index, Config.PinWrite, true);

                Console.WriteLine("Reset FPGA exiting lock");


            }
        }

        /// <summary>
        /// Pin and address map used by every register and stream method; LabSatV1 overrides it with
        /// a shared static instance.
        /// </summary>
        internal virtual LabSatConfig Config { get; set; }

        #endregion

        #region ILabSatInformation members

        public uint Index { get; protected set; }

        public int Pid { get; protected set; }

        public string Name { get; protected set; }

        public int DioBytes { get; protected set; }

        public int Counters { get; protected set; }

        /// <summary>
        /// Decoded as ASCII from the cached EEPROM at Config.SerialNumberStart. Before ReadEeprom
        /// has filled _eeprom, Array.Copy throws ArgumentNullException.
        /// </summary>
        public virtual string SerialNumber
        {
            get
            {
                var serial = new byte[Config.SerialNumberLength];
                Array.Copy(_eeprom, Config.SerialNumberStart, serial, 0, serial.Length);
                return Encoding.ASCII.GetString(serial);
            }
        }

        /// <summary>
        /// Returns whether the LabSat is currently connected to power.
        /// </summary>
        public bool Powered { get; protected set; }
        #endregion

        /// <summary>
        /// Checks the state of the LabSat to determine whether it is 
        /// in Recording or Replaying mode
        /// </summary>
        public LabSatMode Mode
        {
            get
            {
                bool mode;

                lock (_databus)
                {
                    Console.WriteLine("Mode entering lock");

                    mode = _hal.DioRead1(Index, Config.RecordReplay);
                    Console.WriteLine("Mode exiting lock");
                }

                // A low B0 means replay and a high B0 means record.
                if (!mode)
                {
                    return LabSatMode.Replay;
                }
                return LabSatMode.Record;
            }

            set
            {
                // When the mode changes, a full open and close of the matching stream runs, so the
                // switch-over and shutdown handshakes in those methods reach the FPGA. B0 is then
                // set explicitly, and Mode is read from the hardware both before and after.
                if (Mode != value)
                {
                    Logger.Debug("Setting Mode to {0}", value);

                    if (value == LabSatMode.Record)
                    {
                        OpenReadStream();
                    }
                    else
                    {
                        OpenWriteStream();
                    }

                    CloseStream();

                    SetRecordReplayPin(value);
                    Logger.Debug("Mode set to {0}", Mode);
                }
            }
        }

        /// <summary>
        /// Drives the write and read strobe pins high before setting B0, high for record and low
        /// for replay. It takes no lock.
        /// </summary>
        private void SetRecordReplayPin(LabSatMode value)
        {
            _hal.DioWrite1(Index, Config.PinWrite, true);
            _hal.DioWrite1(Index, Config.PinRead, true);
            _hal.DioWrite1(Index, Config.RecordReplay, value == LabSatMode.Record);
        }

        public virtual bool Replay
        {
            get
            {
                // Reading LabSatType fills _replay on first use; false is returned only while
                // _replay is still null.
                if (!_replay.HasValue ||  _labSatType == LabSatType.Unset)
                {
                    _labSatType = LabSatType;
                }

                return (_replay.HasValue && _replay.Value);
            }
        }

        public virtual bool Record
        {
            get
            {
                // Same lazy decoding as Replay, reading the record flag instead.
                if (!_record.HasValue || _labSatType == LabSatType.Unset)
                {
                    _labSatType = LabSatType;
                }

                return (_record.HasValue && _record.Value);
            }
        }

        public virtual LabSatType LabSatType
        {
            get
            {
                // determine labsat type for first time
                if( _labSatType == LabSatType.Unset )
                {
                    // Find Device Model Type at byte 89
                    var deviceModelType = Encoding.ASCII.GetString(_eeprom, 89, 10);

                    // Remove endline characters, etc.
                    deviceModelType = deviceModelType.Trim();

                    switch (deviceModelType)
                    {
                        case  "Record":
                        {
                            _record = true;
                            _replay = false;
                            _labSatType = LabSatType.Record;
                        }
                            break;

                        case "RecRep":
                        {
                            _record = true;
                            _replay = true;
                            _labSatType = LabSatType.RecordReplay;
                        }
                            break;
                        case "Replay":
                        {
                            _record = false;
                            _replay = true;
                            _labSatType = LabSatType.Replay;
                        }
                            break;
                        case "RecRentRep":
                        {
                            // The expiry date is built from EEPROM bytes 99, 100 and 101 as year
                            // offset from 2000, month and day. An invalid month or day makes the
                            // DateTime constructor throw.
                            var date = new DateTime(2000 + _eeprom[99], _eeprom[100], _eeprom[101]);

                            // Record is granted only if expiry is today or later, today is not
                            // before a fixed earliest date, and today is not before the last-run
                            // date stored in application settings as ticks. On success today
                            // becomes the new last-run date, so a clock set earlier than a
                            // previous run leaves the unit replay-only.
                            if( date >= DateTime.Today && DateTime.Today >= new DateTime(2011, 2, 14) && DateTime.Today >= new DateTime(Settings.Default.LastRunDate) )
                            {
                                Settings.Default.LastRunDate = DateTime.Today.Ticks;
                                Settings.Default.Save();
                                
                                _record = true;
                                _replay = true;
                                _labSatType = LabSatType.RecordReplay;
                            }
                            else
                            {
                                Logger.Warn("Rental record not enabled because: Expiry = {0}, today = {1}, last run = {2}", date, DateTime.Today, Settings.Default.LastRunDate);
                                _record = false;
                                _replay = true;
                                _labSatType = LabSatType.Replay;
                            }
                        }
                            break;
                        default:
                        {
                            _record = false;
                            _replay = true;
                            _labSatType = LabSatType.Replay;
                        }
                            break;
                    }
                }
                
                return _labSatType;
            }
        }

        public virtual string DefaultFileExtension
        {
            get { return @".bin"; }
        }

        public virtual string[] AcceptedFileExtensions
        {
            // Each of these getters returns a new array, so a caller may change it without
            // affecting others.
            get { return new string[] {@".bin", @".bip"}; }
        }

        public virtual string[] AcceptedFileTypeDescriptions
        {
            get { return new string[] {"LabSat Binary Files", "LabSat Partitioned Scenarios"}; }
        }

        public virtual string[] AcceptedRecordFileExtensions
        {
            get { return new string[] {@".bin"}; }
        }

        public virtual string[] AcceptedRecordFileTypeDescriptions
        {
            get { return new string[] {"LabSat Binary Files"}; }
        }

        #region private functions

        /// <summary>
        /// Reads count shorts in one frame and returns the whole buffer whatever bytesReceived is;
        /// unlike ReadShorts it does no capability check or trimming.
        /// </summary>
        public virtual short[] ReadBytes(int count)
        {
            int bytesReceived = 0;
            var retVal = new short[count];

            _hal.DioStreamFrame(Index, count, ref retVal, ref bytesReceived);

            return retVal;
        }

        /// <summary>
        /// Reads the EEPROM one byte per step: counters are reset, then each step sends a
        /// read-and-increment command, waits for ready, selects the data address and reads. The
        /// first SacrificialHeader bytes are read and dropped. With a header of 2 and a length of
        /// 128 there are 130 reads, and reads 2 to 129 land at 0 to 127.
        /// </summary>
        public virtual byte[] ReadEeprom()
        {
            // Sacrificial header and data
            int totalBytes = Config.EepromLength + Config.SacrificialHeader;
            var data = new byte[Config.EepromLength];
            lock (_databus)
            {
                Console.WriteLine("Read EEPROM entering lock");

                ResetFpgaCounters();

                for (int i = 0; i < totalBytes; i++)
                {
                    TryAndThenPoll(delegate
                    {
                        DataBusInputMode = false;
                        SetAddress(Config.AddressEepromCommand);
                        TxData(Config.DataReadAndIncrement);
                    });
                    SetAddress(Config.AddressEepromData);

                    if (i >= Config.SacrificialHeader)
                    {
                        data[i - Config.SacrificialHeader] = RxData();
                    }
                }

                Console.WriteLine("Read EEPROM exiting lock");
            }

            return data;
        }

        /// <summary>
        /// Writes bytes to EEPROM
        /// </summary>
        /// <param name="startAddress">Start address</param>
        /// <param name="data">Array of bytes to write</param>
        internal virtual void WriteEepromBytes(int startAddress, byte[] data)
        {
            // Sacrificial header and data
            int i;

            // An empty array returns before the lock, without resetting counters or touching the
            // EEPROM.
            if (data.Length == 0)
            {
                return;
            }

            lock (_databus)
            {
                Console.WriteLine("Write EEPROM entering lock");

                ResetFpgaCounters();

                // Moves to startAddress by issuing read-and-increment commands, counting the
                // sacrificial header as well. With startAddress 10 and a header of 2, 12 commands
                // are sent before the first write.
                for (i = 0; i < startAddress + Config.SacrificialHeader; i++)
                {
                    TryAndThenPoll(delegate
                    {
                        DataBusInputMode = false;
                        SetAddress(Config.AddressEepromCommand);
                        TxData(Config.DataReadAndIncrement);
                    });
                }


                // Each byte is placed on the data address and committed with a write-and-increment
                // command, then polled. The lambda captures i but runs synchronously, so it sees
                // the current byte.
                for (i = 0; i < data.Length; ++i)
                {
                    TryAndThenPoll(delegate
                    {
                        SetAddress(Config.AddressEepromData);
                        TxData(data[i]);
                        SetAddress(Config.AddressEepromCommand);
                        TxData(Config.DataWriteAndIncrement);
                    });

                    // The cache is updated so SerialNumber reflects the write. Bytes past the
                    // cached length go to the device only, and LabSatType keeps the value it
                    // already decoded.
                    if (startAddress + i < _eeprom.Length)
                    {
                        _eeprom[startAddress + i] = data[i];
                    }
                }

                Console.WriteLine("Write EEPROM exiting lock");
            }
        }

        /// <summary>
        /// Only the low three bits are used, so addresses run from 0 to 7. For example, 5 sets pins
        /// 0 and 2 high and pin 1 low.
        /// </summary>
        public virtual void SetAddress(uint address)
        {
            _hal.DioWrite1(Index, Config.PinAddress0, (address & 0x01) != 0);
            _hal.DioWrite1(Index, Config.PinAddress1, (address & 0x02) != 0);
            _hal.DioWrite1(Index, Config.PinAddress2, (address & 0x04) != 0);
        }

        /// <summary>
        /// Switches to output, places the byte on port A and pulses the write pin low then high;
        /// the address must already be selected.
        /// </summary>
        public virtual void TxData(byte data)
        {
            DataBusInputMode = false;
            _hal.DioWrite8(Index, AIOUSB.PORTA, data);
            _hal.DioWrite1(Index, Config.PinWrite, false);
            _hal.DioWrite1(Index, Config.PinWrite, true);
        }

        /// <summary>
        /// Switches to input and holds pin 10 low while port A is sampled, then raises it again.
        /// </summary>
        public virtual byte RxData()
        {
            DataBusInputMode = true;
            _hal.DioWrite1(Index, 10u, false);
            byte data = _hal.DioRead8(Index, AIOUSB.PORTA);
            _hal.DioWrite1(Index, 10u, true);
            return data;
        }

        /// <summary>
        /// Runs the action and waits for FPGA ready up to Retries times, repeating both only when
        /// PollFpga times out. After the last timeout it returns without throwing; any other
        /// exception propagates at once.
        /// </summary>
        public virtual void TryAndThenPoll(Action action)
        {
            for (int i = 0; i < Retries; i++)
            {
                try
                {
                    action();
                    PollFpga();
                }
                catch (TimeoutException)
                {
                    Logger.Warn("FPGA polling timeout exception");
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Waits for bit 7 of port A to go high with pin 10 held low, sleeping FpgaPollDelay ms
        /// between checks. The counter is tested after each sleep, so with the default of 150 the
        /// timeout fires after 152 sleeps.
        /// </summary>
        public virtual void PollFpga()
        {
            DataBusInputMode = true;
            SetAddress(Config.AddressEepromCommand);
            _hal.DioWrite1(Index, 10u, false);
            int poll = 0;
            while (!_hal.DioRead1(Index, AIOUSB.PORTA_7))
            {
                Thread.Sleep(FpgaPollDelay);
                if (poll++ > MaxFpgaPolls)
                {
                    throw new TimeoutException("Timeout polling FPGA");
                }
            }
            _hal.DioWrite1(Index, 10u, true);
            // The logged time counts only the sleeps, not the hardware calls.
            Logger.Trace("Polling FPGA took {0} ms", poll*FpgaPollDelay);
        }

        /// <summary>
        /// Reads the DIO device's own custom EEPROM through the HAL, separate from the FPGA EEPROM
        /// path and not under _databus.
        /// </summary>
        internal byte[] ReadDioEepromBytes(int startAddress, int length)
        {
            return _hal.CustomEepromRead(Index, (uint)startAddress, (uint)length);
        }

        internal void WriteDioEepromBytes(int startAddress, byte[] data)
        {
            _hal.CustomEepromWrite(Index, (uint)startAddress, (uint)data.Length, data);
        }

        #endregion
    }
}
