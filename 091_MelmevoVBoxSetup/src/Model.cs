/*
 * Holds a device EEPROM image as a typed EepromDefinition structure, built from raw bytes by
 * StructureFunctions.Create, and prints it through that structure's ToString.
 */
namespace Melmevo.VBox.Setup
{
    using static Eeprom.VBox4;
    using Melmevo.Core;

    internal partial class Model
    {
        internal EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        public override string ToString()
        {
            return this.eeprom.ToString();
        }
    }
}
