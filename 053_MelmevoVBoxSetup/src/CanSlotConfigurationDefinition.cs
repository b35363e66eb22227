namespace Melmevo.VBox.Setup
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// This mimics the CAN_HUB_SLOT_CFG_STRUCT which is used to set up the CAN ids for the module slotted in the MSP 
    /// 0 = CAN module request/response identifier
    /// Standard is 0x7DF/ Extended is 0x00970180
    /// 1 = CAN 2.0 module request/response identifier EXT 0x18F010F1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
    public struct CanSlotConfigurationDefinition
    {
        /// <summary>
        /// Four bytes, packed with no padding; together with the response identifier it fills the
        /// declared eight-byte size, matching the hardware struct.
        /// </summary>
        public uint RequestIdentifier;

        /// <summary>
        /// Follows the request identifier directly at byte offset four.
        /// </summary>
        public uint ResponseIdentifier;
    }
}
