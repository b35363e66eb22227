using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    public partial class ComPort
    {
        private ApiPort api;

        /// <summary>
        /// The unit's API on this port (<see cref="ApiFrames"/>).
        /// </summary>
        public ApiPort Api => api ?? (api = new ApiPort(this));
    }

    /// <summary>
    /// Requests of the unit's API about its modules, sent on the unit's port.
    /// </summary>
    public partial class ApiPort
    {
        private const ushort DefaultTimeout = 1500;

        private readonly ComPort port;

        internal ApiPort(ComPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// Reads count bytes of the module's memory from the address; the bytes read before a
        /// block failed when one did.
        /// </summary>
        public List<byte> GetModuleEeprom(RecordId moduleId, int address, int count)
        {
            var data = new List<byte>(count);
            while (data.Count < count)
            {
                int blockSize = Math.Min(ApiFrames.MaximumEepromBlock, count - data.Count);
                int blockAddress = address + data.Count;
                var block = Send(ApiFrames.GetModuleEeprom, moduleId, new[] { (byte)(blockAddress >> 8), (byte)blockAddress, (byte)blockSize }, DefaultTimeout)
                    .EepromData()?.ToList();
                if (block == null || block.Count != blockSize)
                {
                    break;
                }
                data.AddRange(block);
            }
            return data;
        }

        /// <summary>
        /// Writes the bytes to the module's memory at the address, in blocks; false when a block
        /// was refused or not answered within the time.
        /// </summary>
        public bool SetModuleEeprom(RecordId moduleId, int address, List<byte> data, int rxTimeoutMilliseconds)
        {
            bool result = true;
            for (int offset = 0; result && offset < data.Count; offset += ApiFrames.MaximumEepromBlock)
            {
                var block = data.Skip(offset).Take(ApiFrames.MaximumEepromBlock).ToList();
                int blockAddress = address + offset;
                var arguments = new List<byte> { (byte)(blockAddress >> 8), (byte)blockAddress, (byte)block.Count };
                arguments.AddRange(block);
                result = Send(ApiFrames.SetModuleEeprom, moduleId, arguments, (ushort)Math.Min(rxTimeoutMilliseconds, ushort.MaxValue)).IsEeepromWriteOk();
            }
            return result;
        }

        /// <summary>
        /// The size of the module's memory; not successful when the unit did not say.
        /// </summary>
        public (bool success, short size) GetModuleEepromSize(RecordId moduleId) =>
            Send(ApiFrames.GetModuleInformation, moduleId, new[] { (byte)ModuleRequests.EepromSize }, DefaultTimeout).EepromSize();

        /// <summary>
        /// Sends the request and waits for its reply: ok with the reply's body (the response code
        /// first), or not ok with no data when none came, its CRC was wrong or it was a NACK.
        /// </summary>
        private (bool ok, List<byte> data) Send(byte requestType, RecordId moduleId, IEnumerable<byte> arguments, ushort timeOut)
        {
            lock (SyncRoot)
            {
                return SendAndWait(requestType, moduleId, arguments, timeOut);
            }
        }

        /// <summary>
        /// Held while a request waits for its reply: a reader of the port's other data (the
        /// online connection's stream) leaves the bytes received meanwhile to the request.
        /// </summary>
        public object SyncRoot { get; } = new object();

        private (bool ok, List<byte> data) SendAndWait(byte requestType, RecordId moduleId, IEnumerable<byte> arguments, ushort timeOut)
        {
            if (!port.IsOpen)
            {
                return (false, new List<byte>());
            }

            port.FlushRxTx();
            port.TxData(ApiFrames.Request(requestType, moduleId, arguments));
            var header = new Queue<byte>();
            if (!port.WaitChar(StrProtocol.ReplyHeaderLength, header, timeOut))
            {
                return (false, new List<byte>());
            }

            var frame = header.ToList();
            var rest = new Queue<byte>();
            if (!port.WaitChar((ushort)(StrProtocol.ReplyBodyLength(frame) + 2), rest, timeOut))
            {
                return (false, new List<byte>());
            }

            frame.AddRange(rest);
            return StandardProtocol.IsAck(frame)
                ? (true, frame.Skip(StrProtocol.ReplyHeaderLength).Take(frame.Count - StrProtocol.ReplyHeaderLength - 2).ToList())
                : (false, new List<byte>());
        }
    }
}
