namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Response bytes returned by the STM.
    /// </summary>
    internal static class StmResponse
    {
        /// <summary>
        /// Single-byte replies from the STM. NoResponse is 0, so an unfilled byte reads as no
        /// response.
        /// </summary>
        internal const byte TxFail = 255;
        internal const byte NoResponse = 0;
        internal const byte Ack = 121;
        internal const byte Nack = 31;
    }
}
