namespace Melmevo.VBox.Setup
{
    internal static partial class Helper
    {
        /// <summary>Smallest serial number a CAN module can have (chosen: 5 decimal digits).</summary>
        internal const uint FirstModuleSerialNumber = 10000;

        /// <summary>Largest serial number a CAN module can have (chosen: 6 decimal digits, as a unit reports it).</summary>
        internal const uint LastModuleSerialNumber = 999999;

        /// <summary>
        /// True when the serial number is in the range a CAN module's can be; digits is the
        /// number of its decimal digits.
        /// </summary>
        internal static bool IsSerialNumberValid(uint serialNumber, out int digits)
        {
            digits = serialNumber.ToString(System.Globalization.CultureInfo.InvariantCulture).Length;
            return serialNumber >= FirstModuleSerialNumber && serialNumber <= LastModuleSerialNumber;
        }
    }
}
