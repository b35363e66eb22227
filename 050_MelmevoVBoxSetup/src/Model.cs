/*
 * Wraps a VBox3iv3 EEPROM definition built from a raw byte image, and prints it through its own
 * ToString.
 */
namespace Melmevo.VBox.Setup
{
    internal class Model
    {
        internal Eeprom.VBox3iv3.EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            eeprom = (Eeprom.VBox3iv3.EepromDefinition)Core.StructureFunctions.Create(data, typeof(Eeprom.VBox3iv3.EepromDefinition));
        }

        public override string ToString() => $"{eeprom}";
    }
}
