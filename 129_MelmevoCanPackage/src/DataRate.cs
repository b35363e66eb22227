using Melmevo.Core;

namespace Melmevo.CanPackage
{
    /// <summary>
    /// VCI-specific CAN bus data rates.
    /// </summary>
    public enum DataRate
    {
        /// <summary>
        /// None
        /// </summary>
        [LocalizableDescription("None", typeof(Resources))]
        None = 0,

        /// <summary>
        /// Unknown
        /// </summary>
        [LocalizableDescription("Unknown", typeof(Resources))]
        Unknown = 1,

        /// <summary>
        /// 500 KBit data rate
        /// </summary>
        [LocalizableDescription("FiveHundredKBit", typeof(Resources))]
        Data500k = 2,

        /// <summary>
        /// 1 MBit data rate
        /// </summary>
        [LocalizableDescription("OneMBit", typeof(Resources))]
        Data1M = 3,

        /// <summary>
        /// 2 MBit data rate
        /// </summary>
        [LocalizableDescription("TwoMBit", typeof(Resources))]
        Data2M = 4,

        /// <summary>
        /// 4 MBit data rate
        /// </summary>
        [LocalizableDescription("FourMBit", typeof(Resources))]
        Data4M = 5,

        /// <summary>
        /// 5 MBit data rate
        /// </summary>
        [LocalizableDescription("FiveMBit", typeof(Resources))]
        Data5M = 6,

        /// <summary>
        /// 8 MBit data rate
        /// </summary>
        [LocalizableDescription("EightMBit", typeof(Resources))]
        Data8M = 7,

        /// <summary>
        /// 10 MBit data rate
        /// </summary>
        [LocalizableDescription("TenMBit", typeof(Resources))]
        Data10M = 8,

    }
}
