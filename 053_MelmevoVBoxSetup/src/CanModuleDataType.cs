namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the CAN Module variable type.
    /// </summary>
    public enum CanModuleDataType
    {
        /// <summary>
        /// Single for this variable.
        /// </summary>
        [LocalizableDescription("Single", typeof(Properties.BaseModulesResources))]
        Single = 0,

        /// <summary>
        /// Unsigned 32 bit integer.
        /// </summary>
        [LocalizableDescription("UInt32", typeof(Properties.BaseModulesResources))]
        UInt32 = 1,

        /// <summary>
        /// Signed 16 bit integer.
        /// </summary>
        [LocalizableDescription("Int16", typeof(Properties.BaseModulesResources))]
        Int16 = 2,

        /// <summary>
        /// Unsigned 16 bit integer.
        /// </summary>
        [LocalizableDescription("UInt16", typeof(Properties.BaseModulesResources))]
        UInt16 = 3,

        /// <summary>
        /// Melmevo float.
        /// </summary>
        [LocalizableDescription("MelmevoFloat", typeof(Properties.BaseModulesResources))]
        MelmevoFloat = 4,

        /// <summary>
        /// Signed 32 bit integer.
        /// </summary>
        [LocalizableDescription("Int32", typeof(Properties.BaseModulesResources))]
        Int32 = 5,

        /// <summary>
        /// Motorola (big-endian) byte order (the ADC03 module's fallback for a format it does not know).
        /// </summary>
        Motorola = 6,

        /// <summary>
        /// Intel (little-endian) byte order (the ADC02 TC8 module's fallback for a format it does not know).
        /// </summary>
        Intel = 7,

        /// <summary>
        /// Data logging format (the IMU module's fallback for a format it does not know).
        /// </summary>
        DataLogging = 8,

        /// <summary>
        /// Units format (the MIM01 module's fallback for a format it does not know).
        /// </summary>
        Units = 9,

        // the FIM module's default data format (IEEE single precision)
        Normal = Single,

        // the IMU04 module's default data format
        StandardCAN = Single,
    }
}
