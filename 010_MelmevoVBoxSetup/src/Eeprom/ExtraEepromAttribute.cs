/*
 * Attaches a VbbFile.RecordId to whatever it decorates; the id is fixed at construction.
 */
using System;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.VBox.Setup.Eeprom
{
    class ExtraEepromAttribute : Attribute
    {
        internal VbbFile.RecordId Id { get; private set; }

        internal ExtraEepromAttribute(VbbFile.RecordId id)
        {
            Id = id;
        }
    }
}
