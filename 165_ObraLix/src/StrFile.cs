namespace ObraLix
{
    using System;
    using System.Windows;

    /// <summary>
    /// Extracts data from a STR file and a RUF file.
    /// </summary>
    internal static class StrFile
    {
        /// <summary>
        /// The extended address state is static, so these methods are not reentrant. ExtractHexData
        /// resets it on every call.
        /// </summary>
        private static uint _offset;

        private static uint _linearOffset;

        /// <summary>
        /// Gets the size of a file.
        /// </summary>
        /// <param name="decompressedData">The data to extract the size from.</param>
        /// <param name="fileSize">The extracted size.</param>
        /// <returns><see langword="true"/> if the method was successfully completed.</returns>
        internal static bool GetFileSize(string decompressedData, out long fileSize)
        {
            bool retVal = true;
            bool dataFound = false;
            int dataLength = decompressedData.Length;
            int index = 0;
            fileSize = 0;

            while ((dataLength > 0) && retVal)
            {
                string data;
                byte dLen;

                retVal = GetData(decompressedData, ref index, out data, out dLen);
                
                if (!retVal)
                {
                    break;
                }
                else
                {
                    // Index 7 and 8 hold the two hex digits of the record type in ":LLAAAATT…".
                    if (data[7] == '0')
                    {
                        if (data[8] == '0')
                        {
                            fileSize++;
                        }
                        else if (data[8] == '1')
                        {
                            dataFound = true;
                        }
                    }                    
                }

                // Each record is followed by two characters, taken to be CRLF. Records split by a
                // single LF will fall out of alignment.
                dataLength -= dLen + 2;
                index += dLen + 2;
            }

            if (!dataFound)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Extracts the hex data.
        /// </summary>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="decompressedData">The data to decompress.</param>
        /// <returns><see langword="true"/> if the method was successfully completed.</returns>
        internal static bool ExtractHexData(UpgradeUnitInformation UpgradefileUnitInfo, string decompressedData)
        {
            _offset = 0;
            _linearOffset = 0;

            bool baseAddressSet = false;
            bool retVal2 = true;
            int index = 0;
            int dataLength = decompressedData.Length;
            int fileIndex = 0;
            bool endFound = false;
            uint baseAddressOffset = 0;

            // Only HC11, HC11LV and the STR sub-types are accepted. Anything else throws, and
            // LoadFlash catches this and returns false.
            if (UpgradefileUnitInfo.Module.Processor == Processor.HC11)
            {
                baseAddressOffset = 0;
            }
            else if (UpgradefileUnitInfo.Module.Processor == Processor.HC11LV)
            {
                baseAddressOffset = 0x400000; 
            }
            else if ((UpgradefileUnitInfo.Module.UnitType == 23 && (UpgradefileUnitInfo.SubType == '4' || UpgradefileUnitInfo.SubType == '5' || UpgradefileUnitInfo.SubType == '6' || UpgradefileUnitInfo.SubType == '7')) || ((UpgradefileUnitInfo.Module.UnitType == 5) && (UpgradefileUnitInfo.SubType == '2')) || (UpgradefileUnitInfo.Module.UnitType == 100))
            {
                baseAddressOffset = 0;
            }
            else
            {                
                throw new ArgumentException("UpgradefileUnitInfo.Module.Processor - Processor not supported in STRx.Upgrade");                
            }

            while ((dataLength > 0) && retVal2)
            {
                string data;
                byte dLen;

                retVal2 = GetData(decompressedData, ref index, out data, out dLen);

                if (!retVal2)
                {
                    break;
                }

                if (DecodeData(UpgradefileUnitInfo, data, dLen, baseAddressOffset, ref fileIndex, ref endFound, ref baseAddressSet))
                {
                    dataLength -= dLen + 2;
                    index += dLen + 2;
                }
                else
                {
                    retVal2 = false;
                    break;
                }
            }

            // Without an end record, all the decoded data is rejected.
            if (!endFound)
            {
                retVal2 = false;
            }

            return retVal2;
        }

        /// <summary>
        /// Gets the data from the specified <paramref name="decompressedData"/>.
        /// </summary>
        /// <param name="decompressedData">The data to get the data from.</param>
        /// <param name="index">The position to start to get the data.</param>
        /// <param name="data">The data that was read.</param>
        /// <param name="dataLength">The length of the data.</param>
        /// <returns><see langword="true"/> if the data can be got.</returns>
        private static bool GetData(string decompressedData, ref int index, out string data, out byte dataLength)
        {
            data = string.Empty;
            dataLength = 0;
            // Reading past the end throws IndexOutOfRangeException if the data ends without a
            // trailing record.
            bool retVal = (decompressedData[index] == ':');

            if (retVal)
            {
                byte checkByte = CheckByte((byte)decompressedData[index + 1]);
                // The total record length is 1 (':') + 2 (count) + 4 (address) + 2 (type) +
                // 2×count + 2 (checksum). For a count of 0x10 that is 11 + 32 = 43 characters. The
                // sum is a byte, so counts above 122 wrap around.
                dataLength = (byte)(checkByte << 4);

                checkByte = CheckByte((byte)decompressedData[index + 2]);
                dataLength |= checkByte;

                dataLength = (byte)(dataLength * 2);

                dataLength = (byte)(dataLength + 2);

                dataLength = (byte)(dataLength + 4);

                dataLength = (byte)(dataLength + 2);

                dataLength = (byte)(dataLength + 2);

                dataLength = (byte)(dataLength + 1);

                data = decompressedData.Substring(index, dataLength);
            }

            return retVal;
        }

        /// <summary>
        /// Decodes the specified <paramref name="data"/>.
        /// </summary>
        /// <param name="UpgradefileUnitInfo">The upgrade unit information.</param>
        /// <param name="data">The data to decode.</param>
        /// <param name="dLen">The length of the <paramref name="data"/>.</param>
        /// <param name="addressOffset">The address offset.</param>
        /// <param name="dataLength">The length of the data.</param>
        /// <param name="endFound">If <see langword="true"/> the end of the data is found.</param>
        /// <param name="baseAddressSet">If <see langword="true"/> the base address has been set.</param>
        /// <returns><see langword="true"/> if the method was successfully completed.</returns>
        private static bool DecodeData(UpgradeUnitInformation UpgradefileUnitInfo, string data, byte dLen, uint addressOffset, ref int dataLength, ref bool endFound, ref bool baseAddressSet)
        {
            bool retVal = false;

            if (!endFound)
            {
                if (CheckCRC(data, dLen))
                {
                    retVal = true;
                    byte checkByte = CheckByte((byte)data[7]);
                    byte recordType = (byte)(checkByte << 4);

                    checkByte = CheckByte((byte)data[8]);
                    recordType |= checkByte;

                    switch (recordType)
                    {
                        case 0x00: // Data Record
                            dataLength = dataLength + 1;
                            UpgradefileUnitInfo.StrData[dataLength - 1].Offset = _offset;
                            // A data record clears the start linear address left by an earlier
                            // type 05 record.
                            _linearOffset = 0;

                            byte temp = CheckByte((byte)data[1]);
                            temp <<= 4;
                            temp |= CheckByte((byte)data[2]);
                            UpgradefileUnitInfo.StrData[dataLength - 1].DataLength = temp;

                            UpgradefileUnitInfo.StrData[dataLength - 1].Data = new byte[temp];
                            uint longTemp = 0;

                            for (int counter = 0; counter <= 3; counter++)
                            {
                                longTemp <<= 4;
                                checkByte = CheckByte((byte)data[3 + counter]);
                                longTemp |= checkByte;
                            }

                            UpgradefileUnitInfo.StrData[dataLength - 1].Address = longTemp;
                            
                            for (int counter = 0; counter < temp; counter++)
                            {
                                checkByte = CheckByte((byte)data[(9 + counter * 2)]);
                                checkByte = (byte)(checkByte << 4);
                                checkByte = (byte)(checkByte | CheckByte((byte)data[(10 + (counter * 2))]));
                                UpgradefileUnitInfo.StrData[dataLength - 1].Data[counter] = checkByte;                                
                            }

                            break;
                        case 0x01: // End Record
                            endFound = true;

                            break;
                        case 0x02: // Extended Segment Address Record                       
                            // Type 02 records are accepted but only shown to the user; they do not
                            // change the offset.
                            ShowMessage("Extended segment address record found.");

                            break;
                        case 0x04: // Extended Linear Address Record
                        case 0x05: // Start Linear Address Record
                            temp = CheckByte((byte)data[1]);
                            temp <<= 4;
                            temp |= CheckByte((byte)data[2]);

                            // length of the following data
                            temp = (byte)((2 * temp) - 1);

                            longTemp = 0;
                            
                            for (int counter = 9; counter <= (temp + 9); counter++)
                            {
                                longTemp <<= 4;
                                checkByte = CheckByte((byte)data[counter]);
                                longTemp |= checkByte;
                            }

                            if (recordType == 4)
                            {
                                _offset = longTemp;

                                // Extended linear values of 0x4000 and above are lowered by 0x4000
                                // before being stored.
                                if (_offset >= 0x4000)
                                {
                                    _offset -= 0x4000;
                                }
                            }
                            else
                            {
                                _linearOffset = longTemp;
                            }

                            break;
                        default:
                            retVal = false;

                            break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Shows a message box; in a method of its own, so the reading runs where WPF does not
        /// (the tests under Mono).
        /// </summary>
        private static void ShowMessage(string text)
        {
            MessageBox.Show(text);
        }

        /// <summary>
        /// Checks the CRC of the <paramref name="data"/>.
        /// </summary>
        /// <param name="data">The data to check the CRC of.</param>
        /// <param name="dLen">The length of the data.</param>
        /// <returns><see langword="true"/> if the data passes the CRC check.</returns>
        private static bool CheckCRC(string data, byte dLen)
        {
            byte checkByte;
            uint temp;
            byte crcReceived;

            temp = 0;

            checkByte = CheckByte((byte)data[dLen - 2]);

            crcReceived = (byte)(checkByte << 4);

            checkByte = CheckByte((byte)data[dLen - 1]);

            crcReceived |= checkByte;

            // Skip first character and two LRC characters.
            data = data.Substring(1, data.Length - 3);

            // First character was discarded, there is two LRC characters.
            dLen -= 3;

            // Halving turns the count of hex characters into a count of bytes, excluding ':' and
            // the checksum.
            dLen = (byte)(dLen >> 1);

            for (int counter = 0; counter < dLen; counter++)
            {
                checkByte = CheckByte((byte)data[counter * 2]);
                checkByte <<= 4;

                byte quarterByte = CheckByte((byte)data[(counter * 2) + 1]);
                checkByte |= quarterByte;
                temp += checkByte;
            }

            temp ^= 0xffffffff;
            temp += 1;
            temp &= 0xff;

            return ((byte)temp == crcReceived);
        }

        /// <summary>
        /// Checks a <paramref name="aByte"/> with respect to ASCII encoding.
        /// </summary>
        /// <param name="aByte">The byte to check.</param>
        /// <returns>The modified byte.</returns>
        private static byte CheckByte(byte aByte)
        {
            if (aByte >= (byte)'a')
            {
                aByte -= (byte)'W';
            }
            else if (aByte >= (byte)'A')
            {
                aByte -=(byte)'7';
            }
            else
            {
                aByte -=(byte)'0';
            }

            return aByte;
        }
    }
}
