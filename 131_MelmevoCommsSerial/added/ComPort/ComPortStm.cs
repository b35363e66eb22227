using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// Commands of the STM32 system bootloader (UART): each command byte goes with its complement,
    /// each further frame ends with its checksum, and the bootloader answers every frame with ACK
    /// (0x79) or NACK (0x1F).
    /// </summary>
    public partial class ComPort
    {
        private const Byte StmAck = 0x79;

        private bool StmSend(IEnumerable<Byte> frame, ushort timeOut = 1500)
        {
            TxData(frame.ToArray());
            var reply = new Queue<Byte>();
            return WaitChar(1, reply, timeOut) && reply.Peek() == StmAck;
        }

        private bool StmCommand(StmCommands command, UInt32 address) =>
            StmSend(Enumerable.Empty<Byte>().AddStmCommand(command))
            && StmSend(Enumerable.Empty<Byte>().Add(address).AddStmChecksum());

        /// <summary>
        /// Jumps to the code at the address.
        /// </summary>
        public bool Stm_Go(UInt32 address) => StmCommand(StmCommands.Go, address);

        /// <summary>
        /// Reads up to 256 bytes from the address; empty when the bootloader refuses or times out.
        /// </summary>
        public IEnumerable<Byte> Stm_ReadMemory(UInt32 address, int length)
        {
            var data = new Queue<Byte>();
            if (StmCommand(StmCommands.ReadMemory, address)
                && StmSend(new[] { (Byte)(length - 1) }.AddStmChecksum())
                && WaitChar((ushort)length, data))
            {
                return data.ToArray();
            }
            return Enumerable.Empty<Byte>();
        }

        /// <summary>
        /// Writes up to 256 bytes at the address.
        /// </summary>
        public bool Stm_WriteMemory(UInt32 address, Byte[] data) =>
            StmCommand(StmCommands.WriteMemory, address)
            && StmSend(new[] { (Byte)(data.Length - 1) }.Add(data).AddStmChecksum());

        /// <summary>
        /// Erases the flash pages (sectors) by number with the extended erase command, which can
        /// take seconds per sector.
        /// </summary>
        public bool Stm_Erase(List<UInt16> pages) =>
            StmSend(Enumerable.Empty<Byte>().AddStmCommand(StmCommands.ExtendedErase))
            && StmSend(Enumerable.Empty<Byte>().Add(pages).AddStmChecksum(), 30000);
    }
}
