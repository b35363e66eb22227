namespace Melmevo.VBox.Setup
{
    public class ModuleExtensionMethods
    {
        /// <summary>
        /// Checks if a device is a VBox V3
        /// </summary>
        /// <param name="unitType">Unit type byte code</param>
        /// <param name="subType">Subtype character code</param>
        public static bool IsVBox3iV3(short unitType, char subType)
        {
            // 0x3c is the same value as (byte)'<', so this matches the same unit type that the
            // ADAS check tests. Subtype letters are compared case-sensitively, so 'A' does not
            // match.
            return unitType == 0x3c && (subType == 'a' || subType == 'b' || subType == 'c');
        }

        /// <summary>
        /// Checks if the unitType = VBox3i and subtype = 3,4,d or e
        /// </summary>
        /// <param name="unitType">Unit type byte code</param>
        /// <param name="subType">Subtype character code</param>
        /// <param name="firmware">Which firmware version to check against. <see cref="Vb3iFirmware.Unspecified"/> for any firmware</param>
        public static bool IsVbox3iAdas(short unitType, char subType, Vb3iFirmware firmware)
        {
            // Unspecified passes both firmware tests. Subtypes '3' and '4' then match with any
            // firmware, as do 'd' and 'e'. PreV3 accepts only '3' or '4', and V3 accepts only 'd'
            // or 'e'.
            if (unitType == (byte)'<' && (firmware == Vb3iFirmware.Unspecified || firmware == Vb3iFirmware.PreV3) && (subType == '3' || subType == '4'))
            {
                return true;
            }
            else if (unitType == (byte)'<' && (firmware == Vb3iFirmware.Unspecified || firmware == Vb3iFirmware.V3) && (subType == 'd' || subType == 'e'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the unitType = VBox 4 and subtype = d or e
        /// </summary>
        /// <param name="unitType">Unit type byte code</param>
        /// <param name="subType">Subtype character code</param>
        public static bool IsVBox4Adas(short unitType, char subType)
        {
            // Firmware is not considered here. The subtypes 'd' and 'e' qualify for this unit type
            // regardless of firmware.
            if (unitType == (byte)'k' && (subType == 'd' || subType == 'e'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the vbox is an Adas unit
        /// </summary>
        /// <param name="unitType">Unit type byte code</param>
        /// <param name="subType">Subtype character code</param>
        /// <param name="firmware">Which firmware version to check against. <see cref="Vb3iFirmware.Unspecified"/> for any firmware</param>
        public static bool IsVBoxAdas(short unitType, char subType, Vb3iFirmware firmware)
        {
            // The firmware argument affects only the 3i branch, so a 'k' unit with subtype 'd'
            // returns true for every firmware value.
            return IsVbox3iAdas(unitType, subType, firmware) || IsVBox4Adas(unitType, subType);
        }
    }
}
