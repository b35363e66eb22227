/*
 * Turns a stream of raw bytes into typed GPS messages and raises them as events. Received bytes
 * sit in the shared BytesReceivedBuffer, counted by BytesInBuffer and guarded by
 * BytesReceivedBufferLock. The polling loop in ProcessMessagesInQueue moves them into a private
 * buffer and cuts out frames made of "$T=", one ASCII type digit, a two-byte length and a payload.
 * Each payload goes to ProcessData, which picks a deserializer by type and passes the result to an
 * UpdateLocalCache overload that raises the matching event. Ionospheric and UTC messages are
 * paired using the last one of each kind, and Dispose stops the loop by setting disposedValue.
 */
using Microsoft.Extensions.Logging;
using Melmevo.Gnss.Receiver.Common;
using Melmevo.Gnss.Receiver.Common.Data;
using Melmevo.Gnss.Receiver.Common.EventArgs;
using Melmevo.Gnss.Receiver.Common.Messages;
using Melmevo.Gnss.Receiver.Common.ServerMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Melmevo.Gnss.Receiver.Client;

public abstract class MessageClientBase : IDisposable
{
    // Raw byte list received
    protected readonly byte[] BytesReceivedBuffer = new byte[17520000];
    /// <summary>
    /// Held while ProcessMessagesInQueue copies bytes out of BytesReceivedBuffer and sets
    /// BytesInBuffer back to 0, so the two change together.
    /// </summary>
    protected readonly object BytesReceivedBufferLock = new object();
    protected readonly ILogger Logger;
    protected byte[] headerToMatch;
    protected bool disposedValue;
    /// <summary>
    /// Number of valid bytes at the start of BytesReceivedBuffer that have not yet been moved into
    /// the parser's own buffer.
    /// </summary>
    protected int BytesInBuffer;
    /// <summary>
    /// The last ion and UTC messages received, kept so that whichever arrives later can be paired
    /// with the other in GpsIonUtcReceived.
    /// </summary>
    private GpsIonDataMessage lastGpsIonDataMessge;
    private GpsUtcData lastUtcData;

    public MessageClientBase(ILogger logger)
    {
        this.Logger = logger;
        Logger.LogInformation("Created {SubType}", GetType().Name);
        // Every frame must begin with these three ASCII bytes before its type digit is read.
        headerToMatch = Encoding.ASCII.GetBytes("$T=");
    }

    /// <summary>
    /// Blocks the calling thread and polls until disposedValue is set. Frame example: "$T=" at 0 to
    /// 2, a type digit at 3, length bytes at 4 and 5 holding 10, and a payload at 6 to 15, which is
    /// processed once bufferEnd reaches 16.
    /// </summary>
    protected void ProcessMessagesInQueue()
    {
        void OutputMessageIfRequired(string message)
        {
        }

        Thread.CurrentThread.Name = "ProcessMessagesInQueue";
        // Holds received bytes that have not been parsed yet. bufferPos is the next byte to
        // examine, bufferEnd is one past the last valid byte, and endOfLastMessagePos is the first
        // byte after the last complete message.
        byte[] localBuffer = new byte[17520000];
        MessageType? nextMessageType = null;

        int bufferPos = 0;
        int bufferEnd = 0;
        int endOfLastMessagePos = 0;
        nextMessageType = null;
        byte[] matchedHeader = new byte[3];
        // The match state lives outside the inner loop, so a frame split across two copies resumes
        // where it stopped.
        byte headerBytesMatched = 0;
        short msgLength = 0;

        void ResetBufferPos()
        {
            bufferPos = 0;
            bufferEnd = 0;
            endOfLastMessagePos = 0;
        }

        // Drops any partly read frame, so scanning looks for a fresh header from the next byte.
        void ResetHeaderMatchToFalse()
        {
            headerBytesMatched = 0;
            msgLength = 0;
            matchedHeader = new byte[3];
            nextMessageType = null;
        }

        // Not ideal - poll for messages
        while (!disposedValue)
        {
            if (BytesInBuffer > 0)
            {
                lock (BytesReceivedBufferLock)
                {
                    // If the new bytes would not fit after bufferEnd, every unparsed byte and any
                    // partial frame is thrown away, and the copy then starts at index 0.
                    if (bufferEnd + BytesInBuffer > localBuffer.Length)
                    {
                        OutputMessageIfRequired("Clearing buffer - not enough space for received data.");
                        ResetBufferPos();
                        ResetHeaderMatchToFalse();
                    }

                    // The shared buffer is always read from index 0. Setting BytesInBuffer to 0
                    // under the same lock marks all of it as taken.
                    BytesReceivedBuffer.ToList().CopyTo(0, localBuffer, bufferEnd, BytesInBuffer);
                    bufferEnd += BytesInBuffer;
                    OutputMessageIfRequired($"Moving {BytesInBuffer} bytes from bytesReceivedBuffer. Buffer pos:{bufferPos} new buffer end: {bufferEnd} diff:{bufferEnd - bufferPos}");
                    BytesInBuffer = 0;
                }
            }
            else
            {
                // When nothing new has arrived, the loop waits 20 ms before polling again.
                Thread.Sleep(20);
            }

            while (bufferPos < bufferEnd)
            {
                // Find a message header if we haven't got one and we have enough bytes to work with
                if (headerBytesMatched == 0 && bufferPos - endOfLastMessagePos > 10000) // No header, dump what's been received - be better if we could just dump the ones we've already checked but assuming no headers, everything would be checked
                {
                    // Because bufferEnd also goes back to 0, bytes after bufferPos that have not
                    // been scanned are discarded as well.
                    OutputMessageIfRequired("Clearing buffer - no matching data found.");
                    ResetBufferPos();
                    break;
                }

                // Matches one header byte per pass. A byte equal to the next expected header byte
                // advances the count, and any other byte restarts the match from the first header
                // byte.
                if (headerBytesMatched < headerToMatch.Length)
                {
                    if (localBuffer[bufferPos] == headerToMatch[headerBytesMatched])
                        matchedHeader[headerBytesMatched++] = localBuffer[bufferPos];
                    else
                    {
                        ResetHeaderMatchToFalse();
                    }
                }
                else if (!nextMessageType.HasValue)
                {
                    try
                    {
                        // The type is a single ASCII digit. A non-digit throws and is caught,
                        // which leaves nextMessageType null and the header still matched, so the
                        // following byte is tried as the type.
                        nextMessageType = (MessageType)Convert.ToInt16(Encoding.ASCII.GetString(localBuffer, bufferPos, 1));
                    }
                    catch // For some undiscovered reason, we sometimes match $T= but buffer[bufferpos] isn't a number and throws
                    {
                        OutputMessageIfRequired("Error reading nextMessageType");
                    }
                }
                else
                {
                    // Get message length or continue...
                    if (msgLength == 0 && bufferEnd - bufferPos >= 2)
                    {
                        // BitConverter reads the length in the machine's byte order. After the
                        // skip, bufferPos points at the first payload byte.
                        msgLength = BitConverter.ToInt16(localBuffer, bufferPos);
                        bufferPos += 2;

                        // A negative length discards the frame, and scanning for a header resumes
                        // at the byte after the length.
                        if (msgLength < 0)
                        {
                            OutputMessageIfRequired($"Invalid message length:{msgLength} at bufferPos:{bufferPos}");
                            ResetHeaderMatchToFalse();
                        }
                    }
                    else if (msgLength == 0)
                    {
                        // Fewer than two bytes are left for the length, so the loop stops with its
                        // state kept and continues once more data is copied in.
                        break;
                    }

                    // Check to see if we've got the right amount of data yet...
                    if (msgLength > 0 && bufferEnd - bufferPos >= msgLength)
                    {
                        OutputMessageIfRequired($"Process message:{nextMessageType} of length:{msgLength} at bufferPos:{bufferPos}");

                        // Only the payload is passed on; the header, type digit and length are not
                        // included.
                        IEnumerable<byte> buffer = localBuffer.Skip(bufferPos).Take(msgLength);

                        ProcessData(nextMessageType.Value, buffer.ToArray());

                        // The step is one short because the bufferPos++ at the bottom finishes it.
                        // With the example above, bufferPos goes from 6 to 15, endOfLastMessagePos
                        // becomes 16, and the increment lands on 16.
                        bufferPos += msgLength - 1;
                        endOfLastMessagePos = bufferPos + 1;

                        OutputMessageIfRequired($"Move buffer pos to {bufferPos}. {bufferEnd - bufferPos} bytes remaining");
                        ResetHeaderMatchToFalse();
                    }
                    else if (msgLength > 0)
                    {
                        OutputMessageIfRequired(
                            $"Waiting for rest of message. Message:{nextMessageType}({msgLength}) bufferPos {bufferPos} end {bufferEnd} remaining {bufferEnd - bufferPos}");
                        // Leaves the loop without advancing, so the same length check is repeated
                        // after the next copy.
                        break;
                    }
                }

                bufferPos++;
            }

            // When every received byte belongs to a complete message, the positions return to 0.
            // Otherwise bufferEnd keeps growing until the overflow check clears the buffer.
            if (endOfLastMessagePos >= bufferEnd)
            {
                ResetBufferPos();
            }
        }
    }

    /// <summary>
    /// When called from ProcessMessagesInQueue, this runs on that thread, so event handlers run
    /// synchronously there and the next frame waits for them to finish.
    /// </summary>
    protected virtual void ProcessData(MessageType messageType, byte[] messageBytes)
    {
        switch (messageType)
        {
            case MessageType.SubFrame:
                ProcessGpsSubframe(messageBytes);
                break;
            case MessageType.Ephemeris:
                ProcessGpsEphemeris(messageBytes);
                break;
            case MessageType.Ion:
                ProcessGpsIonDataMessage(messageBytes);
                break;
            case MessageType.Utc:
                ProcessGpsUtcDataMessage(messageBytes);
                break;
            case MessageType.ServerCacheInfo:
                ProcessServerCacheInfoMessage(messageBytes);
                break;
            default:
                // Any type without a case here, such as a digit no MessageType names, is logged and skipped.
                Logger.LogWarning("Message type not known: {MessageType}", messageType);
                break;
        }
    }

    private void ProcessServerCacheInfoMessage(byte[] messagebytes)
    {
        // In each Process method, a failed deserialization is logged through RLLogger and the
        // message is dropped without raising an event.
        ServerCacheInfoMessage serverCacheInfo = MessageBase.Deserialize<ServerCacheInfoMessage>(messagebytes);

        if (serverCacheInfo != null)
        {
            UpdateLocalCache(serverCacheInfo);
        }
        else
        {
            Utilities.RLLogger.GetLogger().LogMessage("Error de-serializing sever cache info");
        }
    }

    private void ProcessGpsSubframe(byte[] messagebytes)
    {
        SubFrameMessage subframe = SubFrameMessage.Deserialize(messagebytes);

        if (subframe != null)
        {
            UpdateLocalCache(subframe);
        }
        else
        {
            Utilities.RLLogger.GetLogger().LogMessage("Error de-serializing subframe");
        }
    }

    private void ProcessGpsEphemeris(byte[] messagebytes)
    {
        GpsEphemerisMessage ephemeris = MessageBase.Deserialize<GpsEphemerisMessage>(messagebytes);

        // An ephemeris also needs EventArgs, because those arguments are what
        // GpsEphemeridesReceived passes on.
        if (ephemeris != null && ephemeris.EventArgs != null)
        {
            UpdateLocalCache(ephemeris);
        }
        else
        {
            Utilities.RLLogger.GetLogger().LogMessage("Error de-serializing ephemeris message. " +
                $"Obj={(ephemeris == null ? "null" : "object")} " +
                $"event args={(ephemeris?.EventArgs != null ? $"SatIndex={ephemeris.EventArgs.SatIndex}" : "null")}");
        }
    }

    private void ProcessGpsIonDataMessage(byte[] messagebytes)
    {
        GpsIonDataMessage ionDataMessage = MessageBase.Deserialize<GpsIonDataMessage>(messagebytes);

        if (ionDataMessage != null)
        {
            UpdateLocalCache(ionDataMessage);
        }
        else
        {
            Utilities.RLLogger.GetLogger().LogMessage("Error de-serializing ION");
        }
    }

    private void ProcessGpsUtcDataMessage(byte[] messagebytes)
    {
        GpsUtcDataMessage utcDataMessage = GpsUtcDataMessage.Deserialize(messagebytes);

        if (utcDataMessage != null)
        {
            // Only the GpsUtcData inside the message is kept and cached.
            UpdateLocalCache(utcDataMessage.GpsUtcData);
        }
        else
        {
            Utilities.RLLogger.GetLogger().LogMessage("Error de-serializing UTC");
        }
    }

    protected virtual void UpdateLocalCache(ServerCacheInfoMessage serverInfo)
    {
        ServerCacheInfoReceived?.Invoke(this, new ServerCacheInfoEventArgs(serverInfo));
    }

    protected virtual void UpdateLocalCache(SubFrameMessage subframe)
    {
        // A subframe with no SubframeData raises nothing.
        if (subframe?.SubframeData is not null)
            GpsSubframeReceived?.Invoke(
                this,
                new GpsSubframeReceivedEventArgs(subframe.SatIndex, subframe.SubframeIndex, subframe.PageIndex, subframe.SubframeData, subframe.TimeStamp));
    }

    protected virtual void UpdateLocalCache(GpsEphemerisMessage gpsEphemeris)
    {
        if (gpsEphemeris.EventArgs is not null)
        {
            GpsEphemeridesReceived?.Invoke(this, gpsEphemeris.EventArgs);
        }
    }

    protected virtual void UpdateLocalCache(GpsIonDataMessage ionDataMessage)
    {
        // The event is tried with the previous UTC data before this ion message is stored, so an
        // ion message that arrives before any UTC data raises nothing.
        UpdateLocalIonAndUtcMessage(ionDataMessage, lastUtcData);
        lastGpsIonDataMessge = ionDataMessage;
    }

    protected virtual void UpdateLocalCache(GpsUtcData utcData)
    {
        // Mirrors the ion overload: pairs the new UTC data with the last ion message, then stores
        // the UTC data.
        UpdateLocalIonAndUtcMessage(lastGpsIonDataMessge, utcData);
        lastUtcData = utcData;
    }

    /// <summary>
    /// Fires only once both kinds have been received. It builds new data objects from their fields,
    /// and the timestamp always comes from the ion message, even when UTC data triggered the event.
    /// </summary>
    private void UpdateLocalIonAndUtcMessage(GpsIonDataMessage ionDataMessage, GpsUtcData utcData)
    {
        if (ionDataMessage != null && utcData != null)
        {
            GpsIonUtcReceived?.Invoke(
                this,
                new GpsIonUtcReceivedEventArgs(
                    ionData: new GpsIonosphericData(ionDataMessage.IonosphericData.Alpha, ionDataMessage.IonosphericData.Beta),
                    utcData: new GpsUtcData(utcData.UtcWn, utcData.Tot, utcData.A0, utcData.A1, utcData.WnLsf, utcData.Dn, utcData.DeltaLs, utcData.DeltaLsf),
                    timeStamp: ionDataMessage.TimeStamp));
        }
    }

    #region DO NOT MODIFY - BOILERPLATE CODE

    /// <summary>
    /// Only sets the flag. ProcessMessagesInQueue checks it at the top of each outer pass and
    /// returns, and the disposing argument is not used.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public event EventHandler<GpsSubframeReceivedEventArgs> GpsSubframeReceived;
    public event EventHandler<EphemerisReceivedEventArgs> GpsEphemeridesReceived;
    public event EventHandler<GpsIonUtcReceivedEventArgs> GpsIonUtcReceived;
    public event EventHandler<ServerCacheInfoEventArgs> ServerCacheInfoReceived;

    #endregion
}
