/*
 * Reads the receiver's binary log stream from a serial port on a background task and frames
 * messages by sync bytes and length fields. It checks each frame's CRC, decodes ephemeris, raw
 * subframe and ionosphere/UTC payloads, and raises an event for each. The constructor starts the
 * reader, which spins until ConfigureReceiver opens the port. Framing state (readBuffer,
 * bytesInBuffer, startIndex, headerLength, messageLength) is shared by ParseBuffer, ResetBuffer,
 * CheckCrc and the parse methods, all run from the reader task. Events fire on thread-pool tasks,
 * so handlers may overlap. Setting stopping ends the loop, which unlogs, closes the port and
 * raises StoppedProcessing.
 */
using System.IO.Ports;
using Microsoft.Extensions.Logging;
using Melmevo.Gnss;
using Melmevo.Gnss.Receiver.Common;
using Melmevo.Gnss.Receiver.Common.Data;
using Melmevo.Gnss.Receiver.Common.EventArgs;
using Melmevo.Gnss.Rinex;
using Melmevo.Geodetics;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.Ephemeris.Receivers;

internal class NovatelOem6
{
    public event EventHandler<EphemerisReceivedEventArgs>? EphemerisReceived;
    public event EventHandler<GpsIonUtcReceivedEventArgs>? GpsIonUtcReceived;
    public event EventHandler<GpsSubframeReceivedEventArgs>? GpsSubframeReceived;
    /// <summary>
    /// Raised when the read loop ends, and also after more than five consecutive CRC failures or a
    /// DataMisalignedException, in which cases the loop keeps running.
    /// </summary>
    public event EventHandler<System.EventArgs>? StoppedProcessing;

    /// <summary>
    /// Bytes needed from the sync onward before the header length (offset 3) and message length
    /// (offsets 8 and 9) are read from the buffer.
    /// </summary>
    private const ushort minimumHeader = 15;
    /// <summary>
    /// Byte pattern that marks the start of every frame; FindHeaderStartIndex searches for it.
    /// </summary>
    private static readonly byte[] headerSync = new byte[] { 0xAA, 0x44, 0x12 };
    private readonly SerialPort port;

    /// <summary>
    /// Holds received bytes; after each frame is consumed or kept, the remaining bytes are shifted
    /// down to index 0, and bytesInBuffer counts the valid ones.
    /// </summary>
    private readonly byte[] readBuffer;
    private int startIndex;
    private int messageLength;
    /// <summary>
    /// Header and message lengths of the frame at startIndex; ResetBuffer sets both to -1 until the
    /// next header is read.
    /// </summary>
    private int headerLength;
    private int bytesInBuffer;
    private readonly Task reader;
    private readonly ILogger _logger;
    /// <summary>
    /// Checked by the reader loop; set when configuration fails or the port cannot be reopened.
    /// </summary>
    internal bool stopping;
    /// <summary>
    /// Incremented by CheckCrc on each mismatch and cleared by ParseBuffer after a good frame.
    /// </summary>
    protected int consecutiveCRCFailures;

    /// <summary>
    /// Accepts a port that may still be closed; reading begins before this returns, and the loop
    /// waits until the port is open.
    /// </summary>
    public NovatelOem6(ILogger logger, SerialPort port)
    {
        _logger = logger;
        // Each port.Read is limited to the free space, readBuffer.Length - bytesInBuffer.
        readBuffer = new byte[131070];
        this.port = port;
        port.ReadBufferSize = 10240;
        port.WriteBufferSize = 2048;
        port.Parity = Parity.None;

        reader = new Task(ProcessInboundData);
        reader.Start();
    }

    internal void ConfigureReceiver()
    {
        try
        {
            if (!port.IsOpen)
            {
                port.Open();
            }

            // Clears any logs already active on the receiver, so only the three requested below
            // are produced.
            port.Write("UNLOGALL\r");
            //Wait for UNLOGALL to be processed before adding logs
            Thread.Sleep(100);
            // Requests the three binary logs the parser handles: ephemeris and ion/UTC when they
            // change, raw subframes on each new one.
            port.Write("LOG GPSEPHEMB ONCHANGED\r");
            port.Write("LOG RAWGPSSUBFRAMEB ONNEW\r");
            port.Write("LOG IONUTCB ONCHANGED\r");
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Exception configuring receiver. If on autodetect this shouldn't a problem");
            // Lets the reader task leave its wait for an open port and raise StoppedProcessing.
            stopping = true;
        }
    }

    private void ProcessInboundData()
    {
        //Wait for port to be opened
        while (!port.IsOpen && !stopping) { }
        // Each pass appends whatever the port holds, then parses at most one frame, so leftover
        // frames are handled on later passes even without new input.
        while (!stopping)
        {
            try
            {
                //Read incoming data
                var bytesInPort = port.BytesToRead;
                if (bytesInPort != 0)
                {
                    // New bytes are appended after those already buffered, keeping any partial
                    // frame intact.
                    bytesInBuffer += port.Read(readBuffer, bytesInBuffer, readBuffer.Length - bytesInBuffer);
                }

                //Process buffer
                if (bytesInBuffer > 0)
                {
                    ParseBuffer();
                }
            }
            catch (InvalidOperationException e)
            {
                _logger.LogError(e, "Invalid operation while processing receiver data");
                // Tries one reopen per exception; if that fails the loop ends.
                if (!port.IsOpen)
                {
                    try
                    {
                        port.Open();

                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception, "Error trying to reopen receiver port");
                        // Ends the read loop so processing stops and StoppedProcessing is raised.
                        stopping = true;
                    }
                }
            }
            catch (DataMisalignedException e)
            {
                _logger.LogError(e, "Error trying to reopen receiver port");
                // Only logs and notifies; stopping stays false, so the loop continues.
                StoppedProcessing?.Invoke(this, System.EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Any other error is logged and the loop carries on with the buffer unchanged.
                _logger.LogError(e, "Error processing receiver data");
            }
        }

        if (port.IsOpen)
        {
            // Stops the receiver's output before the port is closed.
            port.Write("UNLOGALL\r");
            port.Close();
        }
        StoppedProcessing?.Invoke(this, System.EventArgs.Empty);
    }


    /// <summary>
    /// Handles one frame per call: locate the sync, wait until the whole frame is buffered, verify
    /// the CRC, dispatch by message ID, then drop the frame's bytes.
    /// </summary>
    private void ParseBuffer()
    {
        //Locate start index
        startIndex = FindHeaderStartIndex();
        // No sync anywhere, so every buffered byte is discarded; a trailing partial sync counts as
        // found and is kept.
        if (startIndex == -1)
        {
            //No header found, try again
            startIndex = 0;
            bytesInBuffer = 0;
            return;
        }

        //header found, calculate whether we have enough bytes to proceed to the end
        var bytesRemaining = bytesInBuffer - startIndex;

        //Make sure there are enough bytes to define the header length and message size
        if (bytesRemaining >= minimumHeader)
        {
            headerLength = readBuffer[startIndex + 3];
            // Little-endian UInt16 on little-endian hosts, as BitConverter follows the machine's
            // byte order.
            messageLength = BitConverter.ToUInt16(readBuffer, startIndex + 8);
        }

        //Check whether the whole message has been received
        if (bytesRemaining < Math.Max(headerLength, minimumHeader) || bytesRemaining < startIndex + headerLength + messageLength + 4)
        {
            // Incomplete frame: bytes from the sync onward move to index 0 so the next read
            // appends after them. After a reset the lengths are -1, so Math.Max gives 15 and the
            // code waits for 15 bytes. With startIndex 0, headerLength 28 and messageLength 100,
            // it waits for 132 bytes.
            readBuffer.Skip(startIndex).Take(bytesRemaining).ToArray().CopyTo(readBuffer, 0);
            bytesInBuffer = bytesRemaining;
            startIndex = 0;
            return;
        }

        //Process message if signature checks out
        if (!CheckCrc())
        {
            // The counter is not cleared here, so each further failure past five raises
            // StoppedProcessing again.
            if (consecutiveCRCFailures > 5)
            {
                _logger.LogWarning($"Stopping due to {consecutiveCRCFailures} consecutive CRC errors");
                StoppedProcessing?.Invoke(this, System.EventArgs.Empty);
            }
            // The failed frame is skipped using the lengths from its unverified header.
            ResetBuffer();
            return;
        }

        consecutiveCRCFailures = 0;
        // Taken once per frame and passed to the event as the time the message was handled.
        var timeStamp = DateTime.UtcNow;
        // Message IDs without a case fall through the switch and are simply removed by
        // ResetBuffer.
        var messageType = (MessageId)BitConverter.ToUInt16(readBuffer, startIndex + 4);

        switch (messageType)
        {
            case MessageId.gpsEphem:
                // Parsing happens here rather than inside the task because ResetBuffer overwrites
                // readBuffer right after the switch.
                var ephemeris = ParseGpsEphemeris();
                Task.Run(() =>
                {
                    // The event's time comes from the ephemeris's own week and time of
                    // applicability.
                    EphemerisReceived?.Invoke(this, new EphemerisReceivedEventArgs(SignalType.GpsL1Ca, GnssTime.FromGps(((GpsEphemeris)ephemeris).WeekOfApplicability, ((GpsEphemeris)ephemeris).TimeOfApplicability), ephemeris, timeStamp));
                });
                break;
            case MessageId.rawGpsSubframe:
                // The deconstructed locals are captured by the lambda, so the ref arguments refer
                // to those captured copies.
                var (satIndex, subframeIndex, pageIndex, subframeData) = ParseRawGpsSubframe();
                Task.Run(() =>
                {
                    GpsSubframeReceived?.Invoke(this, new GpsSubframeReceivedEventArgs(ref satIndex, ref subframeIndex,
                        ref pageIndex, new TimeStamped<byte[]>(timeStamp, subframeData)));
                });
                break;
            case MessageId.gpsIonUtc:
                var (ionosphericData, utcData) = ParseIonUtc();
                Task.Run(() =>
                {
                    GpsIonUtcReceived?.Invoke(this, new GpsIonUtcReceivedEventArgs(ionosphericData, utcData, timeStamp));
                });
                break;
        }

        // Remove read bytes from buffer
        ResetBuffer();

    }

    private void ResetBuffer()
    {
        // Frame size is sync offset + header + body + 4 CRC bytes; with startIndex 5, headerLength
        // 28 and messageLength 100, 137 bytes are dropped and the rest move to index 0.
        var bytesRead = startIndex + headerLength + messageLength + 4;
        readBuffer.Skip(bytesRead).Take(bytesInBuffer - bytesRead).ToArray().CopyTo(readBuffer, 0);
        bytesInBuffer -= bytesRead;
        startIndex = 0;
        // These -1 values make the next ParseBuffer wait for at least 15 bytes before trusting new
        // lengths.
        headerLength = -1;
        messageLength = -1;
    }

    /// <summary>
    /// Scans from startIndex for the sync; Contains compares only the bytes left, so if the buffer
    /// ends with the first two sync bytes, only those two are compared and that index is returned.
    /// </summary>
    private int FindHeaderStartIndex()
    {
        bool Contains(byte[] buffer, int i)
        {
            var actual = buffer.AsSpan().Slice(i, Math.Min(headerSync.Length, bytesInBuffer - i));
            return actual.SequenceEqual(headerSync.AsSpan(0, actual.Length));
        }

        for (int i = startIndex; i < bytesInBuffer; ++i)
        {
            if (Contains(readBuffer, i))
            {
                return i;
            }
        }

        return -1;
    }

    private bool CheckCrc()
    {
        // The stored CRC follows the body as a UInt32 and covers header plus body, not itself.
        var expectedCrc = BitConverter.ToUInt32(readBuffer, startIndex + headerLength + messageLength);
        var messageType = (MessageId)BitConverter.ToUInt16(readBuffer, startIndex + 4);
        var actualCrc = CalculateBlockCrc32((uint)(headerLength + messageLength),
            readBuffer.Skip(startIndex).Take(headerLength + messageLength).ToArray());

        var passed = expectedCrc == actualCrc;

        if (!passed)
        {
            this.consecutiveCRCFailures++;
            _logger.LogWarning($"{messageType} failed CRC ({consecutiveCRCFailures} consecutive). start index: {startIndex}, expected: {expectedCrc}, actual: {actualCrc}");
        }

        return passed;
    }

    /// <summary>
    /// Computes a table-less CRC: for each byte, the low byte of the running value XOR the data
    /// byte is expanded through eight shift/XOR rounds and combined with the running value shifted
    /// right 8. It starts at 0 with no final XOR. buffer must hold at least byteCount bytes.
    /// </summary>
    private uint CalculateBlockCrc32(uint byteCount, byte[] buffer)
    {
        //CRC algorithm extracted from Appendix G of NovAtel OEMV Family Firmware Reference Manual
        const uint CRC32_POLYNOMIAL = 0xEDB88320;

        // Computes on demand the table entry for one byte value: eight rounds, each shifting right
        // and XORing the polynomial when the low bit was set.
        uint Crc32Value(int i)
        {
            uint ulCrc = (uint)i;
            for (int j = 8; j > 0; j--)
            {
                if ((ulCrc & 1) != 0)
                {
                    ulCrc = (ulCrc >> 1) ^ CRC32_POLYNOMIAL;
                }
                else
                {
                    ulCrc >>= 1;
                }
            }

            return ulCrc;
        }

        uint ulTemp1;
        uint ulTemp2;
        uint ulCrc = 0;

        for (uint i = 0; i < byteCount; i++)
        {
            ulTemp1 = (ulCrc >> 8) & 0x00FFFFFFu;
            ulTemp2 = Crc32Value(((int)ulCrc ^ buffer[i]) & 0xff);
            ulCrc = ulTemp1 ^ ulTemp2;
        }

        return (ulCrc);
    }

    /// <summary>
    /// Reads each field at a fixed offset from the body start; offsets up to 160 follow the
    /// GpsEphemLog field order.
    /// </summary>
    private GnssEphemeris ParseGpsEphemeris()
    {
        var retVal = new GpsEphemeris();

        var messageBodyIndex = startIndex + headerLength;

        ((GnssEphemeris)retVal).Id = (int)BitConverter.ToUInt32(readBuffer, messageBodyIndex);
        retVal.Health = BitConverter.ToInt32(readBuffer, messageBodyIndex + 12);
        retVal.IssueOfDataEphemeris = BitConverter.ToInt32(readBuffer, messageBodyIndex + 16);
        retVal.WeekOfApplicability = BitConverter.ToInt32(readBuffer, messageBodyIndex + 24);
        var zweek = BitConverter.ToUInt32(readBuffer, messageBodyIndex + 28);
        // The double time of ephemeris is truncated to whole seconds by the int cast.
        retVal.TimeOfApplicability = (int)BitConverter.ToDouble(readBuffer, messageBodyIndex + 32);
        retVal.SemiMajorAxis = BitConverter.ToDouble(readBuffer, messageBodyIndex + 40);
        retVal.MeanMotionCorrection = BitConverter.ToDouble(readBuffer, messageBodyIndex + 48);
        retVal.MeanAnomaly = BitConverter.ToDouble(readBuffer, messageBodyIndex + 56);
        retVal.Eccentricity = BitConverter.ToDouble(readBuffer, messageBodyIndex + 64);
        retVal.ArgumentOfPerigee = BitConverter.ToDouble(readBuffer, messageBodyIndex + 72);
        retVal.Cuc = BitConverter.ToDouble(readBuffer, messageBodyIndex + 80);
        retVal.Cus = BitConverter.ToDouble(readBuffer, messageBodyIndex + 88);
        retVal.Crc = BitConverter.ToDouble(readBuffer, messageBodyIndex + 96);
        retVal.Crs = BitConverter.ToDouble(readBuffer, messageBodyIndex + 104);
        retVal.Cic = BitConverter.ToDouble(readBuffer, messageBodyIndex + 112);
        retVal.Cis = BitConverter.ToDouble(readBuffer, messageBodyIndex + 120);
        retVal.Inclination = BitConverter.ToDouble(readBuffer, messageBodyIndex + 128);
        retVal.RateOfInclination = BitConverter.ToDouble(readBuffer, messageBodyIndex + 136);
        retVal.LongitudeOfAscendingNode = BitConverter.ToDouble(readBuffer, messageBodyIndex + 144);
        retVal.RateOfLongitudeOfAscendingNode = BitConverter.ToDouble(readBuffer, messageBodyIndex + 152);
        retVal.IssueOfDataClock = BitConverter.ToInt32(readBuffer, messageBodyIndex + 160);
        retVal.TGD = BitConverter.ToDouble(readBuffer, messageBodyIndex + 172);
        retVal.Af0 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 180);
        retVal.Af1 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 188);
        retVal.Af2 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 196);

        return retVal;
    }

    /// <summary>
    /// Returns a zero-based PRN and subframe number, a page index and the 30 data bytes expanded to
    /// one byte per bit.
    /// </summary>
    private (int satIndex, int subframeIndex, int pageIndex, byte[] subframeData) ParseRawGpsSubframe()
    {
        var messageBodyIndex = startIndex + headerLength;

        // Both values become zero-based here, so PRN 1 maps to index 0.
        var prn = (int)BitConverter.ToUInt32(readBuffer, messageBodyIndex + 4) - 1;     //1-32
        var subframe = (int)BitConverter.ToUInt32(readBuffer, messageBodyIndex + 8) - 1;    //1-5
        var utcNow = GnssTime.Now() - GnssTimeSpan.FromSeconds(15);
        // Zero-based subframes 0 to 2 always get page 0. For 3 and 4, the page comes from the host
        // clock less 15 s, advancing once per 30 s frame over 25 pages. At second of week 795, 780
        // / 30 = 26 and 26 % 25 = 1.
        int subframeId = subframe < 3 ? 0 : ((utcNow.GpsSecondOfWeek / 30) % 25);

        // 30 bytes times 8 bits gives 240 entries, one per bit, each 0 or 1.
        var dataWords = new byte[30 * 8];
        var dataWordSpan = readBuffer.AsSpan(messageBodyIndex + 12, 30);
        var bitIndex = 0;
        // Iterate over the readBuffer and extract the bits
        for (int i = 0; i < dataWordSpan.Length; i++)
        {
            byte b = dataWordSpan[i];
            // Walks the mask from 128 down to 1 so bits come out most significant first; 0xA0
            // yields 1,0,1,0,0,0,0,0.
            for (int j = 128; j > 0; j >>= 1)
            {
                var value = (b & j) != 0 ? (byte)0x01 : (byte)0x00;
                dataWords[bitIndex++] = value;
            }
        }

        return (prn, subframe, subframeId, dataWords);
    }

    /// <summary>
    /// Eight alpha/beta doubles occupy body offsets 0 to 63, and the UTC fields follow from offset
    /// 64.
    /// </summary>
    private (GpsIonosphericData, GpsUtcData) ParseIonUtc()
    {
        var messageBodyIndex = startIndex + headerLength;

        var ionAlpha0 = BitConverter.ToDouble(readBuffer, messageBodyIndex);
        var ionAlpha1 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 8);
        var ionAlpha2 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 16);
        var ionAlpha3 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 24);
        var ionBeta0 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 32);
        var ionBeta1 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 40);
        var ionBeta2 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 48);
        var ionBeta3 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 56);
        var ionosphericData = new GpsIonosphericData(new[] { ionAlpha0, ionAlpha1, ionAlpha2, ionAlpha3 },
            new[] { ionBeta0, ionBeta1, ionBeta2, ionBeta3 });

        // Both leap-second counts are read as UInt32, while WNlsf and DN below are read as Int32.
        var utcDeltaTls = BitConverter.ToUInt32(readBuffer, messageBodyIndex + 64);
        var utcDeltaTlsf = BitConverter.ToUInt32(readBuffer, messageBodyIndex + 68);
        var utcA1 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 72);
        var utcA0 = BitConverter.ToDouble(readBuffer, messageBodyIndex + 80);
        var utcTot = BitConverter.ToUInt32(readBuffer, messageBodyIndex + 88);
        var utcWNt = BitConverter.ToUInt32(readBuffer, messageBodyIndex + 92);
        var utcWNlsf = BitConverter.ToInt32(readBuffer, messageBodyIndex + 96);
        var utcDn = BitConverter.ToInt32(readBuffer, messageBodyIndex + 100);
        // The ref arguments refer to these locals, not to readBuffer.
        var utcData = new GpsUtcData(ref utcDeltaTls, ref utcDeltaTlsf, ref utcA1, ref utcA0, ref utcTot, ref utcWNt, ref utcWNlsf, ref utcDn);

        return (ionosphericData, utcData);
    }
}
