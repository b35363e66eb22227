namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Command codes of the STM32 system bootloader over a UART (each sent followed by its complement).
    /// </summary>
    internal enum StmCommands : byte
    {
        Get = 0x00,
        GetVersion = 0x01,
        GetId = 0x02,
        ReadMemory = 0x11,
        Go = 0x21,
        WriteMemory = 0x31,
        Erase = 0x43,
        ExtendedErase = 0x44,
    }
}
