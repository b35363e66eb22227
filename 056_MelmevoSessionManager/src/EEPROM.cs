/*
 * Turns a raw EEPROM byte array into a typed definition object, choosing the layout from a
 * unit-type byte and building it with the Create extension on the array.
 */
using Melmevo.Core;
using static Melmevo.VBox.Setup.Eeprom.VBox3iv3;
using static Melmevo.VBox.Setup.Eeprom.VBox4;

namespace Melmevo.SessionManager
{
    public static class EEPROM
    {
        private const string ADASModeTargetSuffix = "Target{0}";

        internal static object GetEepromDefinition(this byte[] data, byte unitType)
        {
            if (unitType == 60)
            {
                return (VBox.Setup.Eeprom.VBox3iv3.EepromDefinition)data.Create(typeof(VBox.Setup.Eeprom.VBox3iv3.EepromDefinition));
            }
            else if (unitType == 107)
            {
                return (VBox.Setup.Eeprom.VBox4.EepromDefinition)data.Create(typeof(VBox.Setup.Eeprom.VBox4.EepromDefinition));
            }
            // Any other unit type returns null, so callers must check the result.
            return null;
        }
    }

}
