namespace ObraLix
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Melmevo.Compression;
    using Melmevo.Core;

    /// <summary>
    /// Loads "RUF" files.
    /// </summary>
    internal static class RufFile
    {
        /// <summary>
        /// Loads a RUF file using Version 4 semantics from the specified <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source to load the data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="MessageString">A message relating to additional instructions.</param>
        /// <returns><see langword="true"/> if the file could be loaded.</returns>
        internal static bool LoadV4(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo, ref string MessageString)
        {
            // The loaders below catch every exception and return false, so a truncated or corrupt
            // file ends as a plain failure.
            bool retVal = false;

            try
            {
                GetUpgradeModelNumber(source, UpgradefileUnitInfo);

                retVal = ReadData(source, UpgradefileUnitInfo, retVal, ref MessageString);
            }
            catch
            {
            }

            return retVal;
        }
        
        /// <summary>
        /// Loads a RUF file using Version 6 semantics from the specified <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source to load the data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="MessageString">A message relating to additional instructions.</param>        
        /// <returns><see langword="true"/> if the file could be loaded.</returns>
        internal static bool LoadV6(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo, ref string MessageString)
        {
            bool retVal = false;

            try
            {
                GetUpgradeModelNumber(source, UpgradefileUnitInfo);
                // V6 adds a one-byte sub-type after the unit type. Later steps branch on it to
                // choose the flash layout and the checksum handling.
                UpgradefileUnitInfo.SubType = (char)source.ReadByte();  
                
                retVal = ReadData(source, UpgradefileUnitInfo, retVal, ref MessageString);
            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Reads the serial numbers from the source.
        /// </summary>
        /// <param name="source">The source to read data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="result">A value indicating whether the file was successfully read.</param>
        /// <param name="MessageString">A message string.</param>
        /// <returns>A value indicating whether the file was successfully read.</returns>
        private static bool ReadData(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo, bool result, ref string MessageString)
        {
            // The length is a 4-byte big-endian prefix; for example, bytes 00 00 01 2C give 300.
            int length = 0;

            for (int counter = 0; counter < 4; counter++)
            {
                length <<= 8;
                length |= (byte)source.ReadByte();
            }

            var deCompressBuffer = new byte[length];

            // The return value of Read is ignored. A short stream leaves the end of the buffer as
            // zeros, and decompression then fails or gives wrong data.
            source.Read(deCompressBuffer, 0, length);

            string deCompressedData = ZLib.DeCompress(deCompressBuffer);

            // The serial list is comma-separated text. Any character that is not a digit is
            // stripped before parsing, so " 123\r" becomes 123.
            string[] stringSnNumbers = deCompressedData.Split(new char[] { ',' });
              
            // Split always returns at least one element, so this test always passes.
            if (stringSnNumbers.Length != 0)
            {
                for (int SnNoN = 0; SnNoN < stringSnNumbers.Length; SnNoN++)
                {
                    int index = 0;
                    while (index < stringSnNumbers[SnNoN].Length)
                    {
                        if ((stringSnNumbers[SnNoN][index] >= '0') && (stringSnNumbers[SnNoN][index] <= '9'))
                        {
                            index++;
                        }
                        else
                        {
                            stringSnNumbers[SnNoN] = stringSnNumbers[SnNoN].Remove(index, 1);
                        }
                    }
                }

                foreach (string stringSn in stringSnNumbers)
                {
                    // The length variable is reused here as the parse target. An empty or
                    // overflowing entry is skipped without error.
                    if (int.TryParse(stringSn, out length))
                    {
                        UpgradefileUnitInfo.SerialList.Add(length);
                    }
                }

                // The flash block must follow the serial block directly in the stream, so the read
                // order here is fixed.
                result = LoadFlashAndEEPROM(source, UpgradefileUnitInfo, ref MessageString);
            }

            return result;
        }
        
        /// <summary>
        /// Gets the upgrade model number.
        /// </summary>
        /// <param name="source">The stream to read from.</param>
        /// <param name="UpgradefileUnitInfo">The unit information.</param>
        private static void GetUpgradeModelNumber(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo)
        {
            // Uses the first module whose UnitType matches the byte. If none matches, Module is
            // left unchanged, and later uses of Module may throw; the caller's catch then turns
            // this into a false result.
            var unitType = (byte)source.ReadByte();
            var modules = Modules.List.Where(module => module.UnitType == unitType);
            foreach (var moduleDefinition in modules)
            {
                UpgradefileUnitInfo.Module = moduleDefinition;
                break;
            }
        }

        /// <summary>
        /// Loads the flash and EEPROM from the specified <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source to read the data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="MessageString">Any message that should be loaded from the file.</param>
        /// <returns><see langword="true"/> if the method is successfully loaded, otherwise <see langword="false"/>.</returns>
        private static bool LoadFlashAndEEPROM(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo, ref string MessageString)
        {
            // The steps run in stream order: flash, EEPROM, then special instructions. Each must
            // succeed before the next one reads, and the checksum is applied last.
            bool result = false;

            if (LoadFlash(source, UpgradefileUnitInfo))
            {
                if (LoadEEPROM(source, UpgradefileUnitInfo))
                {
                    if (LoadSpecialInstructions(source, UpgradefileUnitInfo, ref MessageString))
                    {
                        ManipulateDataAndCalcChecksum(UpgradefileUnitInfo);
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Manipulates the data and calculates the checksum and places the checksum at the end of the flash data.
        /// </summary>
        /// <param name="UpgradefileUnitInfo">The data to manipulate.</param>
        private static void ManipulateDataAndCalcChecksum(UpgradeUnitInformation UpgradefileUnitInfo)
        {
            // HC11 parts and the sub-types that load STR (hex record) data skip this step. Only
            // raw flash images are patched and checksummed.
            if (!((UpgradefileUnitInfo.Module.Processor == Processor.HC11) ||
                (UpgradefileUnitInfo.Module.Processor == Processor.HC11LV) ||
                ((UpgradefileUnitInfo.Module.UnitType == 23) && (UpgradefileUnitInfo.SubType == '4')) ||
                ((UpgradefileUnitInfo.Module.UnitType == 23) && ((UpgradefileUnitInfo.SubType == '5') || (UpgradefileUnitInfo.SubType == '6') || (UpgradefileUnitInfo.SubType == '7'))) ||
                ((UpgradefileUnitInfo.Module.UnitType == 5) && (UpgradefileUnitInfo.SubType == '2')) ||
                ((UpgradefileUnitInfo.Module.UnitType == 100))))
            {
                // The checksum bytes go at flashSize+2 and flashSize+3. With 122876 they land at
                // 122878 and 122879, the last two bytes of a 122880-byte area. SH2 parts, and unit
                // 72 with sub-type '2', move this 131072 bytes higher, to 253950 and 253951.
                int flashSize = 122876;
                int counter;
                int checkSum;

                if ((UpgradefileUnitInfo.Module.Processor == Processor.SH2) || (UpgradefileUnitInfo.Module.UnitType == 72 && UpgradefileUnitInfo.SubType == '2'))
                {
                    flashSize += 131072;
                }
                else
                {
                    if ((UpgradefileUnitInfo.Module.Processor != Processor.MCF) && (UpgradefileUnitInfo.Module.UnitType != 72) && (UpgradefileUnitInfo.Module.UnitType != 74) && (UpgradefileUnitInfo.Module.UnitType != 84))
                    {
                        // Bytes 2 and 3 are moved to flashSize and flashSize+1, and the fixed
                        // values 240 and 70 are written in their place. This comes before the sum
                        // so that the checksum covers the patched image.
                        UpgradefileUnitInfo.FlashData[flashSize] = UpgradefileUnitInfo.FlashData[2];
                        UpgradefileUnitInfo.FlashData[flashSize + 1] = UpgradefileUnitInfo.FlashData[3];
                        UpgradefileUnitInfo.FlashData[2] = 240;
                        UpgradefileUnitInfo.FlashData[3] = 70;
                    }
                }

                // For unit type 59, a blank (all 0xFF) 256-byte block at 122624 through 122879 is
                // filled with 0, 1, …, 255 before summing.
                if (UpgradefileUnitInfo.Module.UnitType == 59)
                {
                    bool allFF = true;

                    for (int counter1 = 122624; counter1 <= 122879; counter1++)
                    {
                        if (UpgradefileUnitInfo.FlashData[counter1] != 0xff)
                        {
                            allFF = false;
                            break;
                        }
                    }

                    if (allFF)
                    {
                        for (int counter1 = 122624; counter1 <= 122879; counter1++)
                        {
                            UpgradefileUnitInfo.FlashData[counter1] = (byte)(counter1 - 122624);
                        }
                    }
                }

                checkSum = 0;

                // Calculates checksum over entire flash data image.
                for (counter = 0; counter <= (flashSize + 1); counter++)
                {
                    checkSum += UpgradefileUnitInfo.FlashData[counter];
                }

                // Add checksum to end of the flash data.
                UpgradefileUnitInfo.FlashData[flashSize + 2] = (byte)(checkSum / 256);
                UpgradefileUnitInfo.FlashData[flashSize + 3] = (byte)(checkSum % 256);
            }
        }

        /// <summary>
        /// Loads the flash.
        /// </summary>
        /// <param name="source">The source to read the data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <returns><see langword="true"/> if the method is successfully loaded, otherwise <see langword="false"/>.</returns>
        private static bool LoadFlash(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo)
        {
            bool result = false;
            // These sub-types hold STR data and use a 4-byte length, like HC11. The same test is
            // repeated in StrFile.ExtractHexData and must be kept in step with it.
            bool upgradeFileOldThenNew = (UpgradefileUnitInfo.Module.UnitType == 23 && (UpgradefileUnitInfo.SubType == '4' || UpgradefileUnitInfo.SubType == '5' || UpgradefileUnitInfo.SubType == '6' || UpgradefileUnitInfo.SubType == '7')) || ((UpgradefileUnitInfo.Module.UnitType == 5) && (UpgradefileUnitInfo.SubType == '2')) || (UpgradefileUnitInfo.Module.UnitType == 100);

            try
            {
                int length = 0;
                int bytesToRead = 0;

                // The length prefix is 4 bytes for STR-format flash and 2 bytes for raw images, so
                // its width depends on the module already read.
                if (UpgradefileUnitInfo.Module.Processor == Processor.HC11 || UpgradefileUnitInfo.Module.Processor == Processor.HC11LV || upgradeFileOldThenNew)
                {
                    bytesToRead = 4;
                }
                else
                {
                    bytesToRead = 2;
                }

                for (int counter = 0; counter < bytesToRead; counter++)
                {
                    length <<= 8;
                    length |= (byte)source.ReadByte();
                }

                var dataBuff = new byte[length];

                source.Read(dataBuff, 0, length);

                string decompressedData = ZLib.DeCompress(dataBuff);

                if (UpgradefileUnitInfo.Module.Processor == Processor.HC11 || UpgradefileUnitInfo.Module.Processor == Processor.HC11LV || upgradeFileOldThenNew)
                {
                    if (StrFile.GetFileSize(decompressedData, out var fileSize))
                    {
                        // The count of type 00 records sizes the StrData array before
                        // ExtractHexData fills it.
                        UpgradefileUnitInfo.StrData = new StrData[fileSize];
                        result = StrFile.ExtractHexData(UpgradefileUnitInfo, decompressedData);
                    }
                }
                else
                {
                    // The buffer is 256 KiB unless the processor is MCB, which gets 128 KiB,
                    // except that unit 72 with sub-type '2' always gets 256 KiB. Decompressed data
                    // longer than the buffer throws and is caught as a failure.
                    if (((UpgradefileUnitInfo.Module.UnitType == 72) && (UpgradefileUnitInfo.SubType == '2')) || (UpgradefileUnitInfo.Module.Processor != Processor.MCB))
                    {
                        UpgradefileUnitInfo.FlashData = new byte[0x40000];
                    }
                    else
                    {
                        UpgradefileUnitInfo.FlashData = new byte[0x20000];
                    }

                    for (int counter = 0; counter < decompressedData.Length; counter++)
                    {
                        UpgradefileUnitInfo.FlashData[counter] = (byte)decompressedData[counter];
                    }

                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Loads the EEPROM.
        /// </summary>
        /// <param name="source">The source to read the data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <returns><see langword="true"/> if the method is successfully loaded, otherwise <see langword="false"/>.</returns>
        private static bool LoadEEPROM(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo)
        {
            bool result = false;

            try
            {
                int length = 0;

                // The EEPROM block has a 2-byte big-endian length, so it is at most 65535
                // compressed bytes.
                for (int counter = 0; counter < 2; counter++)
                {
                    length <<= 8;
                    length |= (byte)source.ReadByte();
                }

                var dataBuff = new byte[length];

                source.Read(dataBuff, 0, length);

                string deCompressedData = ZLib.DeCompress(dataBuff);

                for (int counter = 0; counter < deCompressedData.Length; counter++)
                {
                    // EEPROMData must already be allocated large enough. This method does not
                    // create it.
                    UpgradefileUnitInfo.EEPROMData[counter] = (byte)deCompressedData[counter];
                }                

                result = true;
            }
            catch
            {
            }

            return result;
        }
        
        /// <summary>
        /// Loads the special instructions.
        /// </summary>
        /// <param name="source">The source to read the data from.</param>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="MessageString">Any message that should be loaded from the file.</param>
        /// <returns><see langword="true"/> if the method is successfully loaded, otherwise <see langword="false"/>.</returns>
        private static bool LoadSpecialInstructions(MemoryStream source, UpgradeUnitInformation UpgradefileUnitInfo, ref string MessageString)
        {
            bool retVal = false;

            try
            {
                var stringBuilder = new StringBuilder();
                string delimiter = '\r'.ToString() + '\n'.ToString();

                // Reads CRLF-terminated lines until the stream ends. Lines that are not recognised
                // are ignored, and an empty remainder still succeeds.
                while (source.Position < source.Length)
                {
                    var bite = (char)source.ReadByte();
                    stringBuilder.Append(bite);
                    if (stringBuilder.ToString().EndsWith(delimiter))
                    {
                        stringBuilder.Remove(stringBuilder.Length - 2, 2);
                        switch (stringBuilder.ToString())
                        {
                            case "Eeprom NOT Required":
                                UpgradefileUnitInfo.EEPROMRequired = false;
                                break;
                            case "Eeprom Required":
                                UpgradefileUnitInfo.EEPROMRequired = true;
                                break;
                            case "Bannor Required":
                                // The single byte after the "Bannor Required" line is read as an
                                // ASCII digit, so '3' gives 3. It is then followed by CRLF, which
                                // is skipped.
                                int OEMVersion = (byte)source.ReadByte() - 0x30;
                                source.ReadByte();//cr
                                source.ReadByte();//lf
                                stringBuilder = new StringBuilder();

                                // Everything left in the stream becomes the message, so this must
                                // be the last instruction in the file.
                                while (source.Position < source.Length)
                                {
                                    stringBuilder.Append((char)source.ReadByte());
                                }                                
                                
                                MessageString = stringBuilder.ToString();
                                break;
                        }

                        stringBuilder.Length = 0;
                    }
                }

                retVal = true;
            }
            catch
            {
            }

            return retVal;
        }
    }
}
