namespace Melmevo.DataSource
{
    public partial class CanSignal
    {
        /// <summary>The largest standard (11-bit) CAN identifier.</summary>
        public const uint MaximumStandardIdentifier = 0x7FF;

        /// <summary>The largest extended (29-bit) CAN identifier.</summary>
        public const uint MaximumExtendedIdentifier = 0x1FFFFFFF;

        /// <summary>
        /// The identifier kept for a frame of the given kind: an identifier past the largest of
        /// its kind is cut to that largest one.
        /// </summary>
        public static uint CheckIdentifierIsValid(uint identifier, bool isExtended)
        {
            uint maximum = isExtended ? MaximumExtendedIdentifier : MaximumStandardIdentifier;
            return identifier > maximum ? maximum : identifier;
        }
    }
}
