/*
 * Reads and writes EEPROM bytes at a given address, and asks the unit to reload its EEPROM.
 */
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    public interface IReadWriteEeprom
    {
        List<byte> DownloadEepromFromUnit(int address, int numberOfBytes);

        bool UploadEepromToUnit(int address, List<byte> data);

        bool ReloadEeprom();
    }
}
