using System;

namespace Melmevo.DataSource.CanFd
{
    public static class IdFormatTypeExtensions
    {
        /// <summary>
        /// Reads a DBC VFrameFormat name ("StandardCAN", "ExtendedCAN", "StandardCAN_FD", "ExtendedCAN_FD");
        /// any other text is standard CAN.
        /// </summary>
        public static IdFormatType ToIdFormat(this string frameFormat)
        {
            var text = (frameFormat ?? string.Empty).Trim().Trim('"');
            var isFd = text.EndsWith("_FD", StringComparison.OrdinalIgnoreCase);
            var isExtended = text.StartsWith("Extended", StringComparison.OrdinalIgnoreCase);
            return isFd
                ? (isExtended ? IdFormatType.ExtendedCanFd : IdFormatType.StandardCanFd)
                : (isExtended ? IdFormatType.ExtendedCan : IdFormatType.StandardCan);
        }
    }
}
