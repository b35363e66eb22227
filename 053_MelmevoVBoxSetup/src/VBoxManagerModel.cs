/*
 * Holds the manager's five configuration bytes as a packed struct that is built from a raw byte
 * array. The field order decides which byte each setting is read from and serialized back to.
 */
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.FileRoutines;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class VBoxManagerModel.
    /// </summary>
    internal class VBoxManagerModel
    {
        internal EepromDefinition Eeprom;

        internal VBoxManagerModel(byte[] data)
        {
            this.Eeprom = (EepromDefinition)data.Create(typeof(EepromDefinition));
        }
    
        /// <summary>
        /// With Pack 1 and Size 5, the fields map one-to-one onto bytes 0 to 4 in declaration
        /// order, so reordering them changes the byte layout used on the device.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 5)]
        internal struct EepromDefinition
        {
            internal byte DisplayDirection;
            internal byte TimeBase;
            internal byte VelocityRange;
            internal byte DisplayMode;
            internal byte VelocityUnits;
        }
    }
}
