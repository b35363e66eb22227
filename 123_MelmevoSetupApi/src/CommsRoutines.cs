/*
 * Drives a serial link to a unit. It configures and opens the port, and exchanges short
 * checksummed command/reply frames to read settings, modules, EEPROM blocks and GPS speed. Every
 * request goes through WriteData, which flushes the port and appends a checksum. Every reply goes
 * through WaitForResponse, which waits for an exact byte count and checks the checksum. EEPROM and
 * configuration access is bracketed by Unlock(false) and Unlock(true). Connect must come before
 * BeginParse, which reads the channel layout, turns the stream on and starts ParserThread;
 * OnDataReceived then fills a 128 KiB ring buffer and ParseData decodes it until EndParse stops
 * it.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;

namespace Melmevo.SetupApi
{
    internal partial class CommsRoutines
    {
        /// <summary>
        /// Sets 115200 baud, 8 data bits, one stop bit, no parity, no handshake, DTR raised and a
        /// 500 ms write timeout. The port name is set later by OpenPort, so the port stays closed
        /// until Connect.
        /// </summary>
        internal CommsRoutines()
        {
            Port = new SerialPort();
            Port.WriteTimeout = 500;
            Port.BaudRate = 115200;
            Port.DataBits = 8;
            Port.StopBits = StopBits.One;
            Port.Handshake = Handshake.None;
            Port.Parity = Parity.None;
            Port.DtrEnable = true;
        }

        /// <summary>
        /// The one port shared by the command routines and the DataReceived handler; each method
        /// checks IsOpen rather than assuming it.
        /// </summary>
        internal SerialPort Port { get; private set; }
        /// <summary>
        /// Needs a port already opened by Connect. The setup chain runs in order and stops at the
        /// first failing step. The stream is silenced so command replies are not mixed with
        /// telemetry, the layout is read, and then the stream is turned back on. Handlers and the
        /// parser thread start only after that, so parsing always begins with ExpectedChannels and
        /// ParsedData already set. On failure both outputs are null and every channel field is
        /// cleared.
        /// </summary>
        internal bool BeginParse(out String[] channels, out int[] serialNumbers)
        {
            bool result = false;
            channels = null;
            serialNumbers = null;

            if (Port.IsOpen)
            {
                if (MakeQuiet() && StopGps(true) && GetChannelInformation(out channels, out serialNumbers) && StopGps(false) && MakeNoise())
                {
                    // Clear the port buffers to ensure that the messages are correct.
                    Flush();

                    result = true;
                    // Subscribing after the flush means the ring buffer only receives bytes that
                    // arrive after the stream was restarted and its first output discarded.
                    SubscribeToDataReceived();

                    // A thread is created only when none exists; EndParse nulls this field after
                    // the old thread exits, so a BeginParse that follows EndParse gets a fresh
                    // thread.
                    if (ParserThread == null)
                    {
                        ParserThread = new Thread(ParseData) { Name = "ParserThread" };
                    }
                    if (ParserThread.IsAlive == false)
                    {
                        ParserThread.Start();
                    }
                }
            }

            // Leaves no partial layout behind, so UpdateVBoxData cannot run against a stale mask
            // or array.
            if (result == false)
            {
                channels = null;
                serialNumbers = null;

                ExpectedChannels = 0;
                ExpectedCanChannels = 0;
                ExpectedChannelsCount = 0;
                ExpectedCanChannelsCount = 0;
                ExtraChannelsCount = 0;
                ParsedData = null;
                VboxChannelData.Reset();
            }

            // Checksum-error and peak-buffer statistics restart on every attempt, whether it
            // succeeded or not.
            CrcError = 0;
            CrcString.Clear();
            MaxRxCount = 0;

            return result;
        }

        /// <summary>
        /// Opens the named port, silences the stream and reads the unit's serial number. The number
        /// is stored in VboxSerialNumber, which PopulateChannelNames later writes into the internal
        /// channel entries. Any exception, such as Port.Open failing, becomes a false result, and
        /// serialNumber is 0 whenever the result is false.
        /// </summary>
        internal bool Connect(String portName, out int serialNumber)
        {
            bool result = false;
            serialNumber = 0;
            try
            {
                if (OpenPort(portName) && MakeQuiet() && StopGps(true) && GetSerialNumber(out byte _, out serialNumber))
                {
                    VboxSerialNumber = serialNumber;
                    result = true;
                }
                else
                {
                    serialNumber = 0;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Restores the unit's output before closing. The close runs under ClosePortLock so it
        /// cannot interleave with OnDataReceived reading the port. Returns true whenever the port
        /// ends up closed, including when it was never open.
        /// </summary>
        internal bool Disconnect()
        {
            if (Port.IsOpen)
            {
                StopGps(false);
                MakeNoise();
                lock (ClosePortLock)
                {
                    Port.Close();
                }
            }
            return !Port.IsOpen;
        }

        /// <summary>
        /// None means the parser is still scanning bytes for a header; NewCan and VBox choose which
        /// extractor ParseData runs on the bytes that follow.
        /// </summary>
        internal enum Header { None, NewCan, VBox };
        /// <summary>
        /// Counterpart of BeginParse. Channel state is cleared first. Then the DataReceived handler
        /// is removed so no more bytes are buffered, and the parser thread is cancelled and polled
        /// every 50 ms until it exits. Only then is the unit silenced again. Exceptions are
        /// swallowed, so callers get no failure signal.
        /// </summary>
        internal void EndParse()
        {
            try
            {
                ExpectedChannels = 0;
                ExpectedCanChannels = 0;
                ExpectedChannelsCount = 0;
                ExpectedCanChannelsCount = 0;
                ExtraChannelsCount = 0;
                ParsedData = null;
                VboxChannelData.Reset();
                CrcError = 0;
                CrcString.Clear();

                if (Port.IsOpen)
                {
                    UnsubscribeToDataReceived();

                    if (ParserThread != null)
                    {
                        // CancelRequested has to be set before the event is signalled: the woken
                        // thread tests it straight after WaitOne and leaves its loop instead of
                        // blocking again.
                        CancelRequested = true;
                        ParserResetEvent.Set();
                        while (ParserThread.IsAlive)
                        {
                            Thread.Sleep(50);
                        }
                        ParserThread = null;
                    }

                    MakeQuiet();
                    StopGps(true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads one of two battery channels from a 6-byte reply. The ADC count is bytes 2 and 3
        /// big-endian, scaled by 5/1024, and the external reading is further multiplied by 4.3.
        /// Example: a count of 512 gives 512 × 5 / 1024 = 2.5 V internal, or 10.75 V external.
        /// voltage stays 0 on failure.
        /// </summary>
        internal bool GetBatteryVoltage(bool getInternal, out float voltage)
        {
            bool result = false;
            voltage = 0;
            if (WriteData(new byte[] { 7, 5, getInternal ? (byte)12 : (byte)13 }))
            {
                // As with most replies here, success means a checksum-valid frame whose first two
                // bytes are 255 and 1.
                if (WaitForResponse(6, 100, out byte[] data) && data[0] == 255 && data[1] == 1)
                {
                    result = true;
                    uint voltageADC = (uint)(data[2] << 8) | (uint)data[3];
                    voltage = (float)(voltageADC * 5.0f);
                    voltage = (voltage / 1024);
                    if (getInternal == false) voltage = (voltage * 4.3f);
                }
            }
            return result;
        }

        /// <summary>
        /// While unlocked, reads 192 bytes starting at address 256 and treats them as 16 slots of
        /// 12 bytes, each beginning with a 4-byte little-endian serial number. Slots holding 0 are
        /// left out of the result. The unit is relocked whether or not the read worked.
        /// </summary>
        internal bool GetConnectedModules(out int[] moduleSerialNumbers)
        {
            bool result = false;
            moduleSerialNumbers = null;
            if (Unlock(false))
            {
                if (WriteData(GetDataWithAddress(4, 8, 256, 192)))
                {
                    if (WaitForResponse(197, 100, out byte[] data) && data[0] == 255 && data[1] == 1)
                    {
                        List<int> moduleIds = new List<int>();
                        for (int moduleLoop = 0; moduleLoop < 16; moduleLoop++)
                        {
                            int id = 0;
                            // Walking offsets 3 down to 0 makes the highest-addressed byte most
                            // significant: slot bytes 01 02 00 00 give 0x00000201 = 513.
                            for (int byteLoop = 3; byteLoop >= 0; byteLoop--)
                            {
                                id <<= 8;
                                // The +3 skips the reply's leading bytes, so slot 1 starts at
                                // reply index 15.
                                id |= data[byteLoop + moduleLoop * 12 + 3];
                            }
                            if (id != 0)
                            {
                                moduleIds.Add(id);
                            }
                        }
                        moduleSerialNumbers = moduleIds.ToArray();
                        result = true;
                    }
                }
                Unlock(true);
            }
            return result;
        }

        /// <summary>
        /// Builds a 6-byte addressed request: command, length byte, 24-bit big-endian address and
        /// the number of bytes wanted. Example: address 1588 is sent as 0x00, 0x06, 0x34. Only the
        /// low 24 bits of address are sent.
        /// </summary>
        internal byte[] GetDataWithAddress(byte command, byte length, int address, byte numBytes)
        {
            byte[] data = new byte[6];
            data[0] = command;
            data[1] = length;
            data[2] = (byte)(address >> 16);
            data[3] = (byte)(address >> 8);
            data[4] = (byte)address;
            data[5] = numBytes;
            return data;
        }

        /// <summary>
        /// Builds an addressed frame of length + 5 bytes: command, length, 24-bit big-endian
        /// address, then the first length bytes of data. data must hold at least length bytes or
        /// indexing throws.
        /// </summary>
        internal byte[] GetDataWithAddress(byte command, byte length, int address, List<byte> data)
        {
            byte[] message = new byte[length + 5];
            message[0] = command;
            message[1] = length;
            message[2] = (byte)(address >> 16);
            message[3] = (byte)(address >> 8);
            message[4] = (byte)(address);

            for (int i = 0; i < length; i++)
            {
                message[i + 5] = data[i];
            }
            return message;
        }

        /// <summary>
        /// While unlocked, reads 25 bytes at address 1 and turns them into a string through
        /// Helper.GetMelmevoModuleFirmwareVersion; version stays empty on failure. ReadEeprom
        /// parses this string with System.Version, so its format decides the EEPROM size there.
        /// </summary>
        internal bool GetFirmwareVersion(out string version)
        {
            bool result = false;
            version = "";

            if (Unlock(false))
            {
                if (WriteData(GetDataWithAddress(4, 8, 1, 25)))
                {
                    result = WaitForResponse(30, 100, out byte[] data) && data[0] == 255 && data[1] == 1;
                    if (result)
                    {
                        sbyte[] firmwareArray = new sbyte[25];
                        for (int i = 0; i < 25; i++)
                        {
                            firmwareArray[i] = (sbyte)data[i + 3];
                        }
                        version = Helper.GetMelmevoModuleFirmwareVersion(firmwareArray).ToString();
                    }
                }

                Unlock(true);
            }
            return result;
        }
        /// <summary>
        /// Queries without changing anything by calling GpsSpeed with the set flag clear; the four
        /// default bytes are still sent in the query. On failure speed holds GpsSpeed's default 0,
        /// 46, 0, 0.
        /// </summary>
        internal bool GetGpsSpeed(out byte[] speed)
        {
            bool result = false;
            speed = new byte[] { 0, 46, 0, 0 };
            if (GpsSpeed(false, speed, out speed)) result = true;
            return result;
        }

        /// <summary>
        /// Returns as many entries as SerialPort.GetPortNames, but replaces each name with the
        /// Win32_PnPEntity caption that contains it, found through a WMI query. Matching on "(" +
        /// name + ")" stops COM1 from matching a COM10 caption. A port with no matching caption
        /// becomes null in the array, so callers must handle null entries.
        /// </summary>
        internal String[] GetPortNames()
        {
            String[] ports = SerialPort.GetPortNames();

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                var portnames = searcher.Get().Cast<ManagementBaseObject>().ToList();
                var portList = portnames.Select(p => p["Caption"].ToString());

                for (int i = 0; i < ports.Length; i++)
                {
                    ports[i] = portList.FirstOrDefault(s => s.Contains("(" + ports[i] + ")"));
                }
            }

            return ports;
        }

        /// <summary>
        /// Expects a 12-byte reply. Byte 2 is returned as unitType, and only type 60 is decoded.
        /// For that type, bytes 4 to 9 must be ASCII digits and are read as a decimal number; e.g.
        /// "012345" gives 12345. A non-digit clears both outputs and fails. Other types fail but
        /// still return their type byte. Unlike most calls, the 255/1 prefix is not checked here.
        /// </summary>
        internal bool GetSerialNumber(out byte unitType, out int serialNumber)
        {
            bool result = false;
            serialNumber = 0;
            unitType = 0;
            if (WriteData(new byte[] { 7, 5, 6 }))
            {
                if (WaitForResponse(12, 100, out byte[] data))
                {
                    unitType = data[2];
                    if (data[2] == 60)
                    {
                        result = true;
                        for (int i = 4; i < 10; i++)
                        {
                            if (data[i] >= 48 && data[i] <= 57)
                            {
                                serialNumber *= 10;

                                serialNumber += data[i] - 48;
                            }
                            else
                            {
                                result = false;
                                unitType = 0;
                                serialNumber = 0;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Drops everything pending in both directions; WriteData calls it before each request so
        /// stale bytes cannot make up the exact count WaitForResponse waits for.
        /// </summary>
        internal void Flush()
        {
            Port.DiscardOutBuffer();
            Port.DiscardInBuffer();
        }

        /// <summary>
        /// Sends the output-on command, waits 100 ms, flushes, then allows 500 ms for bytes to
        /// appear. It succeeds only if something arrived, i.e. the unit is streaming again.
        /// </summary>
        internal bool MakeNoise()
        {
            bool result = false;

            if (WriteData(new byte[] { 7, 6, 2, 0x00 }, 100))
            {
                Flush();

                Thread.Sleep(500);

                result = Port.BytesToRead != 0;
            }
            return result;
        }

        /// <summary>
        /// Mirror of MakeNoise: succeeds only when nothing arrives in the 500 ms after the flush,
        /// which is what lets later replies be read without telemetry mixed in. Each call takes at
        /// least 600 ms.
        /// </summary>
        internal bool MakeQuiet()
        {
            bool result = false;

            if (WriteData(new byte[] { 7, 6, 2, 255 }, 100))
            {
                Flush();

                Thread.Sleep(500);

                result = Port.BytesToRead == 0;
            }

            return result;
        }

        /// <summary>
        /// While unlocked, reads the whole EEPROM in 200-byte blocks. Size is 4096 bytes, except
        /// for unit type 60 with firmware 1.12 or newer (CompareTo not -1), which gets 8192. For
        /// type 60 a failed firmware read fails the whole call. Example for 4096: 20 blocks at
        /// addresses 0 to 3800 leave i = 4000, then one tail read fetches the last 96 bytes. For
        /// 8192 it reads 40 blocks and a 192-byte tail.
        /// </summary>
        internal bool ReadEeprom(byte unitType, out byte[] data)
        {
            bool result = false;
            data = new byte[] { };

            int size = 4096;
            if (unitType == 60)
            {
                if (GetFirmwareVersion(out string firmwareVersion))
                {
                    result = true;
                    if (new Version(firmwareVersion).CompareTo(new Version(1, 12)) != -1) size = 8192;
                }
            }
            else
            {
                result = true;
            }

            if (result && Unlock(false))
            {
                data = new byte[size];

                const int maxBytesPerRead = 200;
                int i = 0;
                // The bound (size - 200) + 1 lets a block run only while it fits completely, so
                // the remainder left for the tail is always below 200 and fits in the byte count.
                for (i = 0; i < (size - maxBytesPerRead) + 1; i += maxBytesPerRead)
                {
                    if (WriteData(GetDataWithAddress(4, 8, i, maxBytesPerRead)))
                    {
                        if (WaitForResponse(5 + maxBytesPerRead, 150, out byte[] packetData) && packetData[0] == 255 && packetData[1] == 1)
                        {
                            for (int j = 0; j < maxBytesPerRead; j++)
                            {
                                // Payload starts at reply index 3; each reply is payload + 5 bytes
                                // long.
                                data[i + j] = packetData[j + 3];
                            }
                        }
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }

                if (result && i < size)
                {
                    if (WriteData(GetDataWithAddress(4, 8, i, (byte)(size - i))))
                    {
                        if (WaitForResponse(5 + size - i, 100, out byte[] packetData) && packetData[0] == 255 && packetData[1] == 1)
                        {
                            for (int j = 0; j < size - i; j++)
                            {
                                data[i + j] = packetData[j + 3];
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }

                Unlock(true);
            }

            return result;
        }

        /// <summary>
        /// Reads count bytes big-endian from startIndex and moves startIndex past them, so
        /// successive calls walk a message field by field. At the end of the list it stops early
        /// and returns only the bytes it got. Because value is an int, a 4-byte field with its top
        /// bit set comes back negative.
        /// </summary>
        private int ReadFromMessage(List<byte> data, ref int startIndex, int count)
        {
            int value = 0;
            while (count-- > 0 && startIndex < data.Count)
            {
                value <<= 8;
                value |= data[startIndex++];
            }

            return value;
        }

        /// <summary>
        /// Allows up to 5 s for the 4-byte acknowledgement.
        /// </summary>
        internal bool ReloadEeprom()
        {
            bool result = false;
            if (WriteData(new byte[] { 7, 5, 21 }))
            {
                result = WaitForResponse(4, 5000, out byte[] data) && data[0] == 255 && data[1] == 1;
            }
            return result;
        }

        /// <summary>
        /// Allows up to 7.5 s for a reply of exactly 4 bytes. The 50 ms sleep runs after every
        /// call, success or not.
        /// </summary>
        internal bool ReScanCan()
        {
            bool result = false;
            if (WriteData(new byte[] { 7, 5, 10 }))
            {
                if (WaitForResponse(4, 7500, out byte[] data))
                {
                    result = data.Length == 4 && data[0] == 255 && data[1] == 1;
                }
            }
            Thread.Sleep(50);
            return result;
        }

        /// <summary>
        /// Succeeds only when the unit echoes back exactly the four bytes sent. newSpeed needs at
        /// least four elements.
        /// </summary>
        internal bool SetGpsSpeed(byte[] newSpeed)
        {
            bool result = false;
            byte[] messageSpeed = new byte[4];
            if (GpsSpeed(true, newSpeed, out messageSpeed))
            {
                result = true;
                for (int i = 0; i < 4; i++)
                {
                    if (newSpeed[i] != messageSpeed[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// After a CAN rescan, reads 8 bytes at address 74: reply bytes 3–6 are the telemetry mask
        /// and 7–10 the CAN mask, both little-endian. Set bits are counted. Telemetry bits named in
        /// the switch are extra channels that get a name and a ParsedData slot. Bit 0 adds 3 more
        /// to the telemetry count. Example: masks 0x00003001 and 0x7 give telemCount 3 + 3 = 6,
        /// ExtraChannelsCount 2 and canCount 3, so all three arrays hold 5 entries.
        /// </summary>
        private bool GetChannelInformation(out string[] channels, out int[] serialNumbers)
        {
            bool result = false;
            channels = null;
            serialNumbers = null;

            VboxChannelData.Reset();

            if (ReScanCan())
            {
                if (Unlock(false))
                {
                    if (WriteData(GetDataWithAddress(4, 8, 74, 8)) && WaitForResponse(13, 100, out byte[] data))
                    {
                        uint telemChannels = 0;
                        uint canChannels = 0;
                        ExtraChannelsCount = 0;

                        // Reply bytes 01 30 00 00 at indices 3–6 give 0x00003001, since index 6 is
                        // shifted in first.
                        for (int i = 3; i >= 0; i--)
                        {
                            telemChannels <<= 8;
                            telemChannels |= data[i + 3];

                            canChannels <<= 8;
                            canChannels |= data[i + 7];
                        }
                        ExpectedChannels = telemChannels;
                        ExpectedCanChannels = canChannels;

                        uint telemCount = 0;
                        uint canCount = 0;
                        for (int i = 0; i < 32; i++)
                        {
                            if ((telemChannels & (1 << i)) == (1 << i))
                            {
                                ++telemCount;
                                switch (i)
                                {
                                    case 10:
                                    case 11:
                                    case 12:
                                    case 13:
                                    case 14:
                                    case 15:
                                    case 18:
                                    case 19:
                                    case 20:
                                    case 25:
                                    case 26:
                                    case 27:
                                    case 29:
                                    case 30:
                                    case 31:
                                        ExtraChannelsCount++;
                                        break;

                                    default:
                                        break;
                                }
                            }

                            if ((canChannels & (1 << i)) == (1 << i)) ++canCount;
                        }

                        if ((telemChannels & 1) == 1)
                        {
                            telemCount += 3;
                        }
                        ExpectedChannelsCount = telemCount;
                        ExpectedCanChannelsCount = canCount;

                        // The three arrays share one index: the first ExtraChannelsCount positions
                        // are the internal channels, the rest the CAN channels.
                        channels = new string[canCount + ExtraChannelsCount];
                        serialNumbers = new int[canCount + ExtraChannelsCount];
                        ParsedData = new double[canCount + ExtraChannelsCount];

                        PopulateChannelNames(telemChannels, ref channels, ref serialNumbers);

                        // Only the CAN name reads decide the result; a failed A2D name read just
                        // keeps its default name.
                        result = PopulateCanChannelNames(ExtraChannelsCount, canCount, ref channels, ref serialNumbers);
                    }
                }
                // Runs after every successful rescan, even when Unlock(false) failed.
                Unlock(true);
            }
            return result;
        }

        /// <summary>
        /// For each CAN channel i, reads 23 bytes at 1536 + 26 × i; channel 2 reads at 1588. The
        /// name is the 10 bytes at reply index 3, and the serial number is reply bytes 22–25
        /// little-endian. Both go to index i + count, after the extra channels. Stops at the first
        /// failed read and returns false, leaving later entries unset.
        /// </summary>
        private bool PopulateCanChannelNames(uint count, uint canCount, ref string[] channels, ref int[] serialNumbers)
        {
            bool result = true;
            byte[] tempChar = new byte[10];

            for (int i = 0; i < canCount; i++)
            {
                if (WriteData(GetDataWithAddress(4, 8, 1536 + (i * 26), 23)) && WaitForResponse(28, 100, out byte[] data))
                {
                    for (int j = 0; j < 10; j++)
                    {
                        tempChar[j] = data[j + 3];
                    }

                    int serialID = 0;

                    for (int j = 3; j >= 0; j--)
                    {
                        serialID <<= 8;
                        serialID |= data[j + 22];
                    }

                    serialNumbers[i + count] = serialID;
                    channels[i + count] = StructureFunctions.ByteArrayToString(tempChar);
                }
                else
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads four 10-byte names at 3948 + 43 × i (3948, 3991, 4034, 4077), keeping the default
        /// "Internal A2D n" name when a read fails. It then walks the telemetry mask from bit 0
        /// upward, writing VboxSerialNumber and names at position count. count advances each time a
        /// name is stored, so names appear in bit order.
        /// </summary>
        private void PopulateChannelNames(uint telemChannels, ref string[] channels, ref int[] serialNumbers)
        {
            string[] a2dName = { "Internal A2D 1", "Internal A2D 2", "Internal A2D 3", "Internal A2D 4" };
            byte[] tempChar = new byte[10];
            for (int i = 0; i < 4; i++)
            {
                if (WriteData(GetDataWithAddress(4, 8, 3948 + (i * 43), 10)) && WaitForResponse(15, 100, out byte[] data))
                {
                    for (int j = 0; j < 10; j++) tempChar[j] = data[j + 3];
                    a2dName[i] = StructureFunctions.ByteArrayToString(tempChar);
                }
            }

            int count = 0;
            for (int i = 0; i < 32; i++)
            {
                if ((telemChannels & (1 << i)) == (1 << i))
                {
                    switch (i)
                    {
                        case 10:
                            serialNumbers[count] = VboxSerialNumber;
                            break;

                        case 11:
                            serialNumbers[count] = VboxSerialNumber;
                            break;

                        case 12:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = a2dName[0];
                            break;

                        case 13:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = a2dName[1];
                            break;

                        case 14:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = a2dName[2];
                            break;

                        case 15:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = a2dName[3];
                            break;

                        case 18:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Yaw rate (YAW01)";
                            break;

                        case 19:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Lateral acceleration (YAW01)";
                            break;

                        case 20:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Status (YAW01)";
                            break;

                        case 25:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Internal temperature";
                            break;

                        case 26:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Compact flash buffer size";
                            break;

                        case 27:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Memory used";
                            break;

                        case 29:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Event time 2";
                            break;

                        case 30:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Battery voltage 1";
                            break;

                        case 31:
                            serialNumbers[count] = VboxSerialNumber;
                            channels[count++] = "Battery voltage 2";
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends 7, 10, 35, then 255 to set or 0 to query, followed by the bytes of newSpeed. The
        /// reply must be 9 bytes, with bytes 3–6 holding the unit's four speed bytes. messageSpeed
        /// keeps the default 0, 46, 0, 0 unless the reply starts with 255, 1.
        /// </summary>
        private bool GpsSpeed(bool setSpeed, byte[] newSpeed, out byte[] messageSpeed)
        {
            bool result = false;
            messageSpeed = new byte[] { 0, 46, 0, 0 };

            Queue<byte> messageData = new Queue<byte>();
            messageData.Enqueue(7);
            messageData.Enqueue(10);
            messageData.Enqueue(35);
            messageData.Enqueue(setSpeed ? (byte)255 : (byte)0);

            foreach (byte speed in newSpeed)
            {
                messageData.Enqueue(speed);
            }

            if (WriteData(messageData.ToArray()))
            {
                if (WaitForResponse(9, 300, out byte[] data))
                {
                    if (data[0] == 255 && data[1] == 1)
                    {
                        result = true;
                        for (int i = 0; i < 4; i++)
                        {
                            messageSpeed[i] = data[i + 3];
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opens only a closed port whose name the system currently lists; otherwise it returns
        /// false without touching the port. Exceptions from Open go up to Connect's catch.
        /// </summary>
        private bool OpenPort(string portName)
        {
            bool result = false;

            if (!Port.IsOpen)
            {
                if (SerialPort.GetPortNames().Contains(portName))
                {
                    Port.PortName = portName;
                    Port.Open();
                    result = Port.IsOpen;
                }
            }

            return result;
        }

        private bool StopGps(bool stopGPS)
        {
            return true;
        }

        /// <summary>
        /// Request {18, 4} returns a 6-byte reply with two value bytes. Their checksum under the
        /// Unlock polynomial is sent back big-endian with command 19, and a 4-byte acknowledgement
        /// confirms. For lockUnit the checksum first passes through Maths.ByteSwap and the result
        /// is inverted, so locking counts as successful when the acknowledgement is not received.
        /// Callers use Unlock(false) before EEPROM and configuration access and Unlock(true)
        /// afterwards.
        /// </summary>
        private bool Unlock(bool lockUnit = false)
        {
            bool result = false;
            byte[] data = new byte[] { };

            if (WriteData(new byte[] { 18, 4 }))
            {
                if (WaitForResponse(6, 500, out data) && data[0] == 255 && data[1] == 1)
                {
                    uint dataToWrite = Checksum.Calculate(new List<byte>() { data[2], data[3] }, 2, PolynomialUnitType.Unlock);
                    if (lockUnit)
                    {
                        dataToWrite = Maths.ByteSwap(dataToWrite);
                    }

                    if (WriteData(new byte[] { 19, 6, (byte)(dataToWrite >> 8), (byte)(dataToWrite) }))
                    {
                        result = WaitForResponse(4, 150, out data) && data[0] == 255 && data[1] == 1;
                        if (lockUnit)
                        {
                            result = !result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Polls about every millisecond until exactly rxLength bytes are waiting, then reads them
        /// and validates them with Checksum.Check. The test is equality, so if more bytes arrive
        /// than expected the wait runs to the timeout and fails. On timeout rxData is empty, so
        /// callers test the result before indexing. A frame that is read but fails the checksum
        /// returns false with rxData filled.
        /// </summary>
        private bool WaitForResponse(int rxLength, int timeout, out byte[] rxData)
        {
            bool result = true;
            long startTime = DateTime.Now.Ticks;
            while (Port.BytesToRead != rxLength)
            {
                Thread.Sleep(1);
                if (TimeSpan.FromTicks(DateTime.Now.Ticks - startTime) > TimeSpan.FromMilliseconds(timeout))
                {
                    result = false;
                    break;
                }
            }

            if (result)
            {
                rxData = new byte[rxLength];
                Port.Read(rxData, 0, rxLength);
                result = Checksum.Check(rxData.ToList(), (uint)rxLength, PolynomialUnitType.User);
            }
            else
            {
                rxData = new byte[] { };
            }

            return result;
        }

        /// <summary>
        /// Flushes, then writes the frame with its checksum and, if asked, sleeps delay
        /// milliseconds afterwards. Returns false when the port is closed or the write throws, for
        /// example on the 500 ms write timeout.
        /// </summary>
        private bool WriteData(byte[] data, int delay = 0)
        {
            bool result = true;

            try
            {
                if (Port.IsOpen)
                {
                    //clear the comms port for new data
                    Flush();

                    // Copying into a queue lets Checksum.Append add the checksum without touching
                    // the caller's array.
                    Queue<byte> buffer = new Queue<byte>(data);
                    Checksum.Append(buffer);
                    Port.Write(buffer.ToArray(), 0, buffer.Count);
                    if (delay > 0)
                    {
                        Thread.Sleep(delay);
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Refuses input shorter than 4096 bytes. Otherwise it writes 200-byte blocks with command
        /// 3, each confirmed by a 4-byte acknowledgement, then a shorter tail block. Any missing
        /// acknowledgement stops the write at once. Example: 8192 bytes go as 40 blocks plus a
        /// 192-byte tail, while 4200 bytes go as 21 blocks with no tail. The unit is relocked even
        /// after a failure.
        /// </summary>
        internal bool WriteEeprom(byte[] data)
        {
            bool result = false;
            if (data != null && data.Length >= 4096)
            {
                if (Unlock(false))
                {
                    result = true;

                    const int maxBytesPerWrite = 200;
                    int i = 0;
                    for (i = 0; i < (data.Length - maxBytesPerWrite) + 1; i += maxBytesPerWrite)
                    {
                        List<byte> packetData = new List<byte>(maxBytesPerWrite);
                        for (int j = 0; j < maxBytesPerWrite; j++)
                        {
                            packetData.Add(data[i + j]);
                        }

                        if (WriteData(GetDataWithAddress(3, maxBytesPerWrite, i, packetData)))
                        {
                            if (!(WaitForResponse(4, 150, out byte[] dataRx) && dataRx[0] == 255 && dataRx[1] == 1))
                            {
                                result = false;
                                break;
                            }
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }

                    if (result && i < data.Length)
                    {
                        List<byte> packetData = new List<byte>(data.Length - i);
                        for (int j = 0; j < (data.Length - i); j++)
                        {
                            packetData.Add(data[i + j]);
                        }

                        // The tail is under 200 bytes because the loop sent every full block, so
                        // casting the length to byte cannot wrap.
                        if (WriteData(GetDataWithAddress(3, (byte)(data.Length - i), i, packetData)))
                        {
                            if (!(WaitForResponse(4, 150, out byte[] dataRx) && dataRx[0] == 255 && dataRx[1] == 1))
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }

                    Unlock(true);
                }
            }

            return result;
        }

        /// <summary>
        /// Created by the first BeginParse and set to null by EndParse once it has exited.
        /// </summary>
        private Thread ParserThread { get; set; }
        /// <summary>
        /// Shared by Disconnect and OnDataReceived so the port is not closed while the handler
        /// reads from it.
        /// </summary>
        private object ClosePortLock { get; set; } = new object();
        /// <summary>
        /// Taken only in the ReadIndex and WriteIndex setters; the getters read the fields without
        /// locking.
        /// </summary>
        private object ReadIndexLock = new object();
        private object WriteIndexLock = new object();
        /// <summary>
        /// Auto-reset: each Set releases one WaitOne in ParseData. OnDataReceived sets it after
        /// every batch, and EndParse sets it to wake the thread for cancellation.
        /// </summary>
        private AutoResetEvent ParserResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Both strings are 7 characters, which is why the extractors expect the header to occupy
        /// the first 7 bytes of CrcString.
        /// </summary>
        private static string[] HeaderList = new string[] { "$NEWCAN", "$VBOX3i" };
        /// <summary>
        /// Highest RxCount seen since the last BeginParse, recorded by the RxCount getter.
        /// </summary>
        private int MaxRxCount;
        /// <summary>
        /// 131072 bytes; both ring indices wrap to 0 on reaching it.
        /// </summary>
        private const int rxBufferSize = 128 * 1024;
        private ChannelData VboxChannelData { get; set; } = new ChannelData();

        /// <summary>
        /// A value of rxBufferSize or more is stored as 0, so ReadIndex++ wraps from 131071 to 0.
        /// Every reader advances it by exactly one.
        /// </summary>
        private int ReadIndex
        {
            get
            {
                return readIndex;
            }
            set
            {
                lock (ReadIndexLock)
                {
                    readIndex = (value < rxBufferSize) ? value : 0;
                }
            }
        }

        /// <summary>
        /// Bytes written but not yet parsed, counted across the wrap. Example: writeIndex 10 and
        /// readIndex 131000 give 10 + 131072 − 131000 = 82. Equal indices count as empty.
        /// </summary>
        private int RxCount
        {
            get
            {
                int rxCount = (writeIndex >= readIndex) ? (writeIndex - readIndex) : (writeIndex + rxBufferSize - readIndex);
                if (rxCount > MaxRxCount) MaxRxCount = rxCount;
                return rxCount;
            }
        }

        /// <summary>
        /// Same wrap rule as ReadIndex. OnDataReceived never passes it beyond rxBufferSize, and a
        /// value exactly equal to it becomes 0.
        /// </summary>
        private int WriteIndex
        {
            get
            {
                return writeIndex;
            }
            set
            {
                lock (WriteIndexLock)
                {
                    writeIndex = (value < rxBufferSize) ? value : 0;
                }
            }
        }

        /// <summary>
        /// Bytes still to read after a header's fixed prefix, including the 2 checksum bytes; set
        /// by the extractors once the mask matches.
        /// </summary>
        private int LengthOfMessage { get; set; }

        private int readIndex = 0;
        private int writeIndex = 0;
        private byte[] receivedDataBuffer = new byte[rxBufferSize];

        /// <summary>
        /// Keeps its value between ParseData passes, so a message split across several arrivals
        /// resumes where it stopped.
        /// </summary>
        private Header HeaderFound = Header.None;
        /// <summary>
        /// Characters that may still grow into a header; kept across DetectHeader calls.
        /// </summary>
        private string CurrentHeader = String.Empty;
        /// <summary>
        /// The current message from its header onward; once complete, its last two bytes are the
        /// received checksum.
        /// </summary>
        private List<byte> CrcString = new List<byte>();

        /// <summary>
        /// Layout taken from GetChannelInformation; an incoming mask must equal the matching field
        /// or the message is dropped.
        /// </summary>
        private uint ExpectedCanChannels = 0;
        private uint ExpectedCanChannelsCount = 0;
        private uint ExpectedChannels = 0;
        private uint ExpectedChannelsCount = 0;
        private uint ExtraChannelsCount = 0;

        private int VboxSerialNumber = 0;
        /// <summary>
        /// Sized canCount + ExtraChannelsCount by GetChannelInformation; UpdateVBoxData fills its
        /// leading entries.
        /// </summary>
        private double[] ParsedData = null;

        /// <summary>
        /// Counts telemetry frames whose checksum did not match; reset by BeginParse and EndParse.
        /// </summary>
        private ulong CrcError = 0;

        /// <summary>
        /// Length of a telemetry body after the 17-byte prefix: channel data plus 2 checksum bytes.
        /// Example: mask 0x00003001 gives 2 + 1 + 4 + 4 = 11.
        /// </summary>
        private int CalculateMessageLength(uint channels)
        {
            int length = 2;

            length += CalculateStandardChannelsMessageLength(channels);

            return length;
        }

        /// <summary>
        /// Adds a fixed byte width for each set bit from 0 to 31; all bits set give 86. The widths
        /// must match, bit for bit, the widths UpdateVBoxData reads. Otherwise every later field
        /// and the checksum position shift.
        /// </summary>
        public static int CalculateStandardChannelsMessageLength(uint availableChannels)
        {
            int length = 0;
            if ((availableChannels & 0x00000001) == 0x00000001)
            {
                length += 1;
            }
            if ((availableChannels & 0x00000002) == 0x00000002)
            {
                length += 3;
            }
            if ((availableChannels & 0x00000004) == 0x00000004)
            {
                length += 4;
            }
            if ((availableChannels & 0x00000008) == 0x00000008)
            {
                length += 4;
            }
            if ((availableChannels & 0x00000010) == 0x00000010)
            {
                length += 2;
            }
            if ((availableChannels & 0x00000020) == 0x00000020)
            {
                length += 2;
            }
            if ((availableChannels & 0x00000040) == 0x00000040)
            {
                length += 3;
            }
            if ((availableChannels & 0x00000080) == 0x00000080)
            {
                length += 2;
            }
            if ((availableChannels & 0x00000100) == 0x00000100)
            {
                length += 2;
            }
            if ((availableChannels & 0x00000200) == 0x00000200)
            {
                length += 2;
            }
            if ((availableChannels & 0x00000400) == 0x00000400)
            {
                length += 4;
            }
            if ((availableChannels & 0x00000800) == 0x00000800)
            {
                length += 4;
            }
            if ((availableChannels & 0x00001000) == 0x00001000)
            {
                length += 4;
            }
            if ((availableChannels & 0x00002000) == 0x00002000)
            {
                length += 4;
            }
            if ((availableChannels & 0x00004000) == 0x00004000)
            {
                length += 4;
            }
            if ((availableChannels & 0x00008000) == 0x00008000)
            {
                length += 4;
            }
            if ((availableChannels & 0x00010000) == 0x00010000)
            {
                length += 1;
            }
            if ((availableChannels & 0x00020000) == 0x00020000)
            {
                length += 1;
            }
            if ((availableChannels & 0x00040000) == 0x00040000)
            {
                length += 2;
            }
            if ((availableChannels & 0x00080000) == 0x00080000)
            {
                length += 2;
            }
            if ((availableChannels & 0x00100000) == 0x00100000)
            {
                length += 2;
            }
            if ((availableChannels & 0x00200000) == 0x00200000)
            {
                length += 2;
            }
            if ((availableChannels & 0x00400000) == 0x00400000)
            {
                length += 2;
            }
            if ((availableChannels & 0x00800000) == 0x00800000)
            {
                length += 2;
            }
            if ((availableChannels & 0x01000000) == 0x01000000)
            {
                length += 4;
            }

            if ((availableChannels & 0x02000000) == 0x02000000)
            {
                length += 4;
            }
            if ((availableChannels & 0x04000000) == 0x04000000)
            {
                length += 2;
            }
            if ((availableChannels & 0x08000000) == 0x08000000)
            {
                length += 3;
            }
            if ((availableChannels & 0x10000000) == 0x10000000)
            {
                length += 4;
            }
            if ((availableChannels & 0x20000000) == 0x20000000)
            {
                length += 2;
            }
            if ((availableChannels & 0x40000000) == 0x40000000)
            {
                length += 2;
            }
            if ((availableChannels & 0x80000000) == 0x80000000)
            {
                length += 2;
            }
            return length;
        }

        /// <summary>
        /// Moves bytes one at a time into CurrentHeader until it exactly equals an entry of
        /// HeaderList. The header characters are then copied into CrcString, which is cleared on
        /// entry, so they count toward the checksum. While CurrentHeader is still a prefix of some
        /// header it is kept even if the buffer runs dry, so a header split across arrivals is
        /// still found. Returns None when the buffer empties first.
        /// </summary>
        private Header DetectHeader()
        {
            Header returnHeader = Header.None;
            CrcString.Clear();
            bool Potential = false;
            while (returnHeader == Header.None && RxCount > 0)
            {
                Potential = false;

                //process the received char
                CurrentHeader += ((char)receivedDataBuffer[ReadIndex++]).ToString();

                //Now search the list of headers to see if we have any potential matches...
                foreach (string highPace in HeaderList.Where(h => h.StartsWith(CurrentHeader)))
                {
                    Potential = true;
                    int index = Array.IndexOf(HeaderList, CurrentHeader);
                    if (index != -1)
                    {
                        foreach (char chars in CurrentHeader)
                        {
                            CrcString.Add((byte)chars);
                        }
                        CurrentHeader = String.Empty;

                        switch (highPace)
                        {
                            case "$VBOX3i":
                                returnHeader = Header.VBox;
                                break;

                            case "$NEWCAN":
                                returnHeader = Header.NewCan;
                                break;

                            default:
                                break;
                        }
                    }
                    break;
                }

                //if we haven't found a complete high priority header reset the buffer
                if (!Potential)
                {
                    // Example: "$VB" followed by 'X' gives "$VBX", which no header starts with.
                    // The leading '$' goes, then "VBX" is stripped up to the next '$', leaving "".
                    // "$$" instead becomes "$", keeping a possible new header start.
                    CurrentHeader = CurrentHeader.Remove(0, 1);
                    //remove everything else before it
                    while (CurrentHeader.Length > 0 && CurrentHeader[0] != '$')
                    {
                        CurrentHeader = CurrentHeader.Remove(0, 1);
                    }
                }
            }

            return returnHeader;
        }

        /// <summary>
        /// Handles a NewCan header once 6 more bytes are buffered, making a 13-byte prefix. The CAN
        /// mask is read big-endian from prefix bytes 8–11 and compared with expectedCanChannels. On
        /// a match the body is 4 bytes per CAN channel plus 2 checksum bytes (14 for 3 channels),
        /// and handling passes to WaitForNewCanData. On a mismatch the message is dropped and
        /// header search restarts. A prefix completed on an earlier pass goes straight to
        /// WaitForNewCanData.
        /// </summary>
        private void ExtractNewCanData(uint expectedCanChannels, uint expectedCanChannelsCount, uint channelsCount)
        {
            if (CrcString.Count < 13)
            {
                if (RxCount >= 6)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        CrcString.Add(receivedDataBuffer[ReadIndex++]);
                    }

                    uint canBusChannels = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        canBusChannels <<= 8;
                        canBusChannels |= CrcString[8 + i];
                    }

                    if (canBusChannels == expectedCanChannels)
                    {
                        LengthOfMessage = (4 * (int)expectedCanChannelsCount + 2);
                        WaitForNewCanData(CrcString, expectedCanChannels, channelsCount);
                    }
                    else
                    {
                        CrcString.Clear();
                        HeaderFound = Header.None;
                    }
                }
            }
            else
            {
                WaitForNewCanData(CrcString, expectedCanChannels, channelsCount);
            }
        }

        /// <summary>
        /// Same pattern for a VBox header with a 17-byte prefix: the header plus 10 bytes. Here the
        /// mask at prefix bytes 8–11 is big-endian, unlike the little-endian mask read from the
        /// unit's configuration. The body length comes from CalculateMessageLength.
        /// </summary>
        private void ExtractVBoxData(uint expectedChannels)
        {
            if (CrcString.Count < 17)
            {
                if (RxCount >= 10)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        CrcString.Add(receivedDataBuffer[ReadIndex++]);
                    }

                    uint telemChannels = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        telemChannels <<= 8;
                        telemChannels |= CrcString[8 + i];
                    }

                    if (telemChannels == expectedChannels)
                    {
                        LengthOfMessage = CalculateMessageLength(telemChannels);
                        WaitForVBoxData(expectedChannels);
                    }
                    else
                    {
                        CrcString.Clear();
                        HeaderFound = Header.None;
                    }
                }
            }
            else
            {
                WaitForVBoxData(expectedChannels);
            }
        }

        internal delegate void SampleEventHandler(object sender, SampleEventArgs e);

        internal event SampleEventHandler SampleEvent;

        /// <summary>
        /// Runs on the port's event thread and moves every waiting byte into the ring buffer. A
        /// read that would pass the end is split in two: with writeIndex 131000 and 100 waiting
        /// bytes, 72 go at the end, 28 at the start, and WriteIndex becomes 28. A backlog larger
        /// than the whole buffer is discarded instead. The parser is signalled after the lock is
        /// released.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // This event is installed when the ports are in use, so it is important to ensure that we are locking the close port during this event.
            lock (ClosePortLock)
            {
                while (Port.IsOpen && Port.BytesToRead > 0)
                {
                    int bytesToRead = Port.BytesToRead;
                    if (bytesToRead > rxBufferSize)
                    {
                        Port.DiscardInBuffer();
                    }
                    else if (writeIndex + bytesToRead > rxBufferSize)
                    {
                        int bytesLeft = (writeIndex + bytesToRead) - rxBufferSize;
                        Port.Read(receivedDataBuffer, writeIndex, bytesToRead - bytesLeft);
                        Port.Read(receivedDataBuffer, 0, bytesLeft);

                        //reset wraparound
                        WriteIndex = bytesLeft;
                    }
                    else
                    {
                        Port.Read(receivedDataBuffer, writeIndex, bytesToRead);
                        WriteIndex += bytesToRead;
                    }
                }
            }

            ParserResetEvent.Set();
        }

        /// <summary>
        /// Parser thread body. After each wake-up it keeps processing while the previous pass
        /// changed RxCount, so it stops once a pass consumed nothing and waits for more data.
        /// Exceptions inside a pass are swallowed and the thread carries on. On cancellation it
        /// clears the partial message, flushes the port and resets CancelRequested so the next
        /// thread starts clean.
        /// </summary>
        private void ParseData()
        {
            while (true)
            {
                if (CancelRequested)
                {
                    break;
                }

                try
                {
                    ParserResetEvent.WaitOne();
                }
                catch (ThreadAbortException)
                {
                }

                try
                {
                    int CurrentRxCount = -1;
                    while (RxCount != CurrentRxCount && CancelRequested == false)
                    {
                        CurrentRxCount = RxCount;
                        // A header found on an earlier pass carries over in HeaderFound, so the
                        // extractor resumes instead of searching again.
                        if (HeaderFound == Header.None)
                        {
                            HeaderFound = DetectHeader();
                        }
                        if (HeaderFound == Header.VBox)
                        {
                            ExtractVBoxData(ExpectedChannels);
                        }
                        else if (HeaderFound == Header.NewCan)
                        {
                            ExtractNewCanData(ExpectedCanChannels, ExpectedCanChannelsCount, ExtraChannelsCount);
                        }
                    }
                }
                catch
                {
                }
            }

            if (CancelRequested)
            {
                CrcString.Clear();
                HeaderFound = Header.None;
                Flush();
                CancelRequested = false;
            }
        }

        /// <summary>
        /// volatile because EndParse writes it from another thread while ParseData polls it.
        /// </summary>
        private volatile bool CancelRequested = false;

        /// <summary>
        /// Paired with UnsubscribeToDataReceived in EndParse; each call adds the handler one more
        /// time.
        /// </summary>
        private void SubscribeToDataReceived()
        {
            Port.DataReceived += OnDataReceived;
        }

        private void UnsubscribeToDataReceived()
        {
            Port.DataReceived -= OnDataReceived;
        }

        /// <summary>
        /// Appends messageLength bytes from the ring buffer to CrcString, completing the message,
        /// then checks it. Callers must have confirmed RxCount first.
        /// </summary>
        private bool VerifyCheckSum(int messageLength)
        {
            bool result = true;

            for (int i = 0; i < messageLength; i++)
            {
                CrcString.Add(receivedDataBuffer[ReadIndex++]);
            }

            result &= VerifyCheckSum(CrcString);

            return result;
        }

        /// <summary>
        /// Computes the User-polynomial checksum over every byte except the last two, and compares
        /// it with those two read big-endian. data must hold at least two bytes.
        /// </summary>
        private bool VerifyCheckSum(List<byte> data)
        {
            uint calcCRC =
                Checksum.Calculate(data, (uint)(data.Count - 2), PolynomialUnitType.User);

            uint rxChecksum = 0;
            rxChecksum = data[data.Count - 2];
            rxChecksum <<= 8;
            rxChecksum |= data[data.Count - 1];

            return calcCRC == rxChecksum;
        }

        /// <summary>
        /// Decodes a verified VBox message. Reading starts at index 17, just after the prefix, and
        /// takes fields in bit order with the widths from CalculateStandardChannelsMessageLength.
        /// Some bits fill VboxChannelData properties, and the rest go to ParsedData from index 0
        /// upward, one entry each. ParsedData must already be sized by GetChannelInformation.
        /// </summary>
        private void UpdateVBoxData(uint availableChannels, List<byte> data)
        {
            int readIndex = 3 + 14;
            uint tmpInt;
            uint tmpIndex = 0;

            if ((availableChannels & 0x00000001) == 0x00000001)
            {
                // Bit 7 gives Dgps, bit 6 BrakeTrigger and bit 5 DualAntenna; the three masks
                // leave bits 0–4 as Satellites. Example: 0xE5 sets all three flags with 5
                // satellites.
                byte tmp = ((byte)ReadFromMessage(data, ref readIndex, 1));
                VboxChannelData.Dgps = (tmp & 128) == 128;
                tmp = (byte)(tmp & 127);
                VboxChannelData.BrakeTrigger = (tmp & 64) == 64;
                tmp = (byte)(tmp & 191);
                VboxChannelData.DualAntenna = (tmp & 32) == 32;
                VboxChannelData.Satellites = (byte)(tmp & 223);
            }
            if ((availableChannels & 0x00000002) == 0x00000002)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 3);
                // Units of 0.01: a raw 123456 becomes 1234.56.
                VboxChannelData.UtcTime = tmpInt / 100.0;
            }
            int tmpLat = 0;
            if ((availableChannels & 0x00000004) == 0x00000004)
            {
                tmpLat = ReadFromMessage(data, ref readIndex, 4);
                // A raw value with its top bit set comes back negative from ReadFromMessage,
                // giving a signed latitude.
                VboxChannelData.Latitude = tmpLat / 100000.0;
            }
            int tmpLong = 0;
            if ((availableChannels & 0x00000008) == 0x00000008)
            {
                tmpLong = ReadFromMessage(data, ref readIndex, 4);
                VboxChannelData.Longitude = tmpLong / 100000.0;
                VboxChannelData.Longitude *= -1;
            }
            if ((availableChannels & 0x00000010) == 0x00000010)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 2);
                // Raw hundredths, then divided by SpeedConstants.KilometresPerHourToKnots.
                VboxChannelData.Speed = tmpInt / 100.0 / SpeedConstants.KilometresPerHourToKnots;
            }
            if ((availableChannels & 0x00000020) == 0x00000020)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 2);
                VboxChannelData.Heading = tmpInt / 100.0;
            }
            if ((availableChannels & 0x00000040) == 0x00000040)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 3);

                if ((tmpInt & 0x00800000) == 0x00800000)
                {
                    VboxChannelData.Height = (double)(0x01000000 - tmpInt) * 0;
                }
                else
                {
                    VboxChannelData.Height = (float)tmpInt / 100;
                }
            }
            if ((availableChannels & 0x00000080) == 0x00000080)
            {
                // The short cast makes the 2-byte field signed: 0xFF38 becomes −200, i.e. −2.00
                // after scaling.
                short tmpSigned = (short)ReadFromMessage(data, ref readIndex, 2);
                VboxChannelData.VerticalVelocity = tmpSigned / 100.0;
                VboxChannelData.VerticalVelocity /= SpeedConstants.KilometresPerHourToMetresPerSecond;
            }
            if ((availableChannels & 0x00000100) == 0x00000100)
            {
                short tmpSigned = (short)ReadFromMessage(data, ref readIndex, 2);
                VboxChannelData.LongitudinalAcceleration = tmpSigned / 100.0;
            }
            if ((availableChannels & 0x00000200) == 0x00000200)
            {
                short tmpSigned = (short)ReadFromMessage(data, ref readIndex, 2);
                VboxChannelData.LateralAcceleration = tmpSigned / 100.0;
            }

            if ((availableChannels & 0x00000400) == 0x00000400)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 4);
            }
            if ((availableChannels & 0x00000800) == 0x00000800)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 4);
            }
            if ((availableChannels & 0x00001000) == 0x00001000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 4);
                // The 4 raw bytes go into Union.temp and are read back through Union.data.
                Union tmpFloat = new Union();
                tmpFloat.temp = (int)tmpInt;
                ParsedData[tmpIndex++] = tmpFloat.data;
            }
            if ((availableChannels & 0x00002000) == 0x00002000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 4);
                Union tmpFloat = new Union();
                tmpFloat.temp = (int)tmpInt;
                ParsedData[tmpIndex++] = tmpFloat.data;
            }
            if ((availableChannels & 0x00004000) == 0x00004000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 4);
                Union tmpFloat = new Union();
                tmpFloat.temp = (int)tmpInt;
                ParsedData[tmpIndex++] = tmpFloat.data;
            }
            if ((availableChannels & 0x00008000) == 0x00008000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 4);
                Union tmpFloat = new Union();
                tmpFloat.temp = (int)tmpInt;
                ParsedData[tmpIndex++] = tmpFloat.data;
            }
            if ((availableChannels & 0x00010000) == 0x00010000)
            {
                VboxChannelData.GlonassSatellites = (byte)ReadFromMessage(data, ref readIndex, 1);
            }
            if ((availableChannels & 0x00020000) == 0x00020000)
            {
                VboxChannelData.GpsSatellites = (byte)ReadFromMessage(data, ref readIndex, 1);
            }
            if ((availableChannels & 0x00040000) == 0x00040000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x00080000) == 0x00080000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x00100000) == 0x00100000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x00200000) == 0x00200000)
            {   //Serial Number
                VboxChannelData.SerialNumber = (short)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x00400000) == 0x00400000)
            {   //Kalman Filter Code
                VboxChannelData.KalmanFilterCode = (short)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x00800000) == 0x00800000)
            {   //Solution Type
                VboxChannelData.SolutionType = (short)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x01000000) == 0x01000000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 4);
                VboxChannelData.VelocityQuality = tmpInt / 100.0 / SpeedConstants.KilometresPerHourToKnots;
            }

            if ((availableChannels & 0x02000000) == 0x02000000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 4);
            }
            if ((availableChannels & 0x04000000) == 0x04000000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x08000000) == 0x08000000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 3);
                // 100 times a 3-byte value stays below 2^32, so the unsigned multiply cannot
                // overflow before the division.
                double tmpF = 100 * tmpInt / 980991.0;

                // this is a hack to ensure we don't exceed 100% for the air density lock
                if (tmpF > 100)
                {
                    tmpF = 100;
                }

                ParsedData[tmpIndex++] = tmpF;
            }
            if ((availableChannels & 0x10000000) == 0x10000000)
            {
                tmpInt = (uint)ReadFromMessage(data, ref readIndex, 4);
                Union tmpFloat = new Union();
                tmpFloat.temp = (int)tmpInt;
                VboxChannelData.TriggerEventTime = tmpFloat.data;
            }
            if ((availableChannels & 0x20000000) == 0x20000000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x40000000) == 0x40000000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
            if ((availableChannels & 0x80000000) == 0x80000000)
            {
                ParsedData[tmpIndex++] = (int)ReadFromMessage(data, ref readIndex, 2);
            }
        }

        /// <summary>
        /// Does nothing until the whole body is buffered. It then consumes the body and either
        /// decodes it or counts a checksum error. A message whose mask no longer equals
        /// ExpectedChannels, for example after EndParse cleared it, is consumed but not decoded. In
        /// every case HeaderFound returns to None, so the next byte starts a new header search.
        /// </summary>
        private void WaitForVBoxData(uint availableChannels)
        {
            if (RxCount >= LengthOfMessage)
            {
                if (VerifyCheckSum(LengthOfMessage))
                {
                    if (availableChannels == ExpectedChannels)
                    {
                        UpdateVBoxData(availableChannels, CrcString);
                    }
                }
                else
                {
                    CrcError++;
                }
                HeaderFound = Header.None;
            }
        }
    }
}
