/*
 * Parses an upgrade file held in a MemoryStream into an UpgradeUnitInformation. Each loader calls
 * GetModuleAndIv first, which collects single bytes from fixed offsets to build the eight-byte
 * TdesIV, the sub type, the serial-number flag and the module. Each loader then seeks to 0x400 and
 * needs an item count of 1 and an item length of 8. It reads and decrypts the serial list with
 * that IV, then reads component entries one after another. Each entry starts where the previous
 * one ended, so the order of ReadUpgradeFileInfo calls must match the file layout. The loaders
 * differ only in which components they read.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.DataSource;
using ObraLix.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObraLix
{
    internal static class UpgradeFile
    {

        internal static bool LoadCanGatewayV1_0(MemoryStream source, UpgradeUnitInformation upgradefileUnitInfo, ref string message)
        {
            // success holds the result of the module lookup; later checks can only turn it to
            // false, and the header is parsed even when no module matched.
            bool success = GetModuleAndIv(source, upgradefileUnitInfo);
            // ICP-LX-BASE implementation.

            source.Position = 0x0400;
            // Both fields are read most significant byte first; any other count or length returns
            // false without reading the serial list or components.
            if (ReadEncryptedDataFourBytes(source) == 0x01)  // Num Encrypted Items
            {
                ulong dLen = ReadEncryptedDataEightBytes(source);  // Item0Length
                if (dLen == 8) /* Byte8 = 64bits. */
                {
                    ReadSerialList(source, upgradefileUnitInfo, dLen);

                    upgradefileUnitInfo.MainFirmware = ReadUpgradeFileInfo(source, 1, UpgradeFileInfoType.MainFirmware);
                    
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        internal static bool LoadVipsV2_0(MemoryStream source, UpgradeUnitInformation upgradefileUnitInfo, ref string message)
        {
            bool success = GetModuleAndIv(source, upgradefileUnitInfo);
            // ICP-LX-BASE implementation.

            source.Position = 0x0400;
            if (ReadEncryptedDataFourBytes(source) == 0x01)  // Num Encrypted Items
            {
                ulong dLen = ReadEncryptedDataEightBytes(source);  // Item0Length
                if (dLen == 8)
                {
                    ReadSerialList(source, upgradefileUnitInfo, dLen);

                    upgradefileUnitInfo.MainFirmware = ReadUpgradeFileInfo(source, 1, UpgradeFileInfoType.MainFirmware);
                    upgradefileUnitInfo.VipsPositionEngineFirmware = ReadUpgradeFileInfo(source, 1, UpgradeFileInfoType.VipsPositionEngine);
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }
            return success;
        }


        internal static bool LoadV2_01(MemoryStream source, UpgradeUnitInformation upgradefileUnitInfo, ref string message)
        {
            bool success = GetModuleAndIv(source, upgradefileUnitInfo);
            // Hardware details are read by absolute position, so this must run before the seek to
            // 0x400 that the following reads depend on.
            ReadHardwareDetails(source, upgradefileUnitInfo);
            source.Position = 0x0400;
            if (ReadEncryptedDataFourBytes(source) == 0x01)  // Num Encrypted Items
            {
                ulong dLen = ReadEncryptedDataEightBytes(source);  // Item0Length
                if (dLen == 8)
                {
                    ReadSerialList(source, upgradefileUnitInfo, dLen);

                    // The entries must be read in this order: Bootloader, MainFirmware,
                    // FrontPanel, Xylinx.
                    upgradefileUnitInfo.Bootloader = ReadUpgradeFileInfo(source, 2, UpgradeFileInfoType.Bootloader);
                    upgradefileUnitInfo.MainFirmware = ReadUpgradeFileInfo(source, 2, UpgradeFileInfoType.MainFirmware);
                    upgradefileUnitInfo.FrontPanel = ReadUpgradeFileInfo(source, 1, UpgradeFileInfoType.FrontPanel);
                    upgradefileUnitInfo.Xylinx = ReadUpgradeFileInfo(source, 1, UpgradeFileInfoType.Xylinx);
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Reads the encrypted hardware details that may be present in the ICP file.
        /// </summary>
        private static Union ReadHardwareDetails(MemoryStream source, UpgradeUnitInformation upgradefileUnitInfo)
        {
            // Only when the byte at 0x320 is 0x55 does it mark the revision as present and gather
            // four bytes from scattered offsets into the Union fields. With any other flag it
            // returns a new, unfilled Union and leaves the unit information unchanged.
            Union hardwareRevLittleEndian = new Union();
            source.Position = 0x320; // Position of siginficant byte.
            byte flag = (byte)source.ReadByte();
            if (flag == 0x55)
            {
                upgradefileUnitInfo.SetHardwareRevision = true;
                source.Position = 0x60;
                hardwareRevLittleEndian.b0_LSB = (byte)source.ReadByte();
                source.Position = 0x6F;
                hardwareRevLittleEndian.b3_MSB = (byte)source.ReadByte();
                source.Position = 0x107;
                hardwareRevLittleEndian.b2 = (byte)source.ReadByte();
                source.Position = 0x14D;
                hardwareRevLittleEndian.b1 = (byte)source.ReadByte();
                upgradefileUnitInfo.HardwareRevision = hardwareRevLittleEndian.temp;
            }
            return hardwareRevLittleEndian;
        }

        /// <summary>
        /// Reads the encrypted serial list from the ICP file.
        /// </summary>
        private static void ReadSerialList(MemoryStream source, UpgradeUnitInformation upgradefileUnitInfo, ulong dLen)
        {
            // Reads dLen bytes from the current position, which is 8 in every caller, and decrypts
            // them with the IV collected earlier. Decryption must yield at least four bytes. The
            // first decrypted byte fills b3_MSB and the fourth fills b0_LSB. SerialList always
            // ends up with a single entry.
            Union serialLittleEndian = new Union();

            byte[] serialRaw = new byte[dLen];
            for (int i =0; i<serialRaw.Length; i++)
            {
                serialRaw[i] = (byte)source.ReadByte();
            }

            // Decrypt it.
            serialRaw = DecryptData(serialRaw, upgradefileUnitInfo.TdesIV);
            // Convert bytestream to int.
            serialLittleEndian.b3_MSB = serialRaw[0];
            serialLittleEndian.b2 = serialRaw[1];
            serialLittleEndian.b1 = serialRaw[2];
            serialLittleEndian.b0_LSB = serialRaw[3];

            upgradefileUnitInfo.SerialList = new List<int> { serialLittleEndian.temp };
        }


        /// <summary>
        /// Reads some required encrypted parameters from the ICP file.
        /// </summary>
        private static bool GetModuleAndIv(MemoryStream source, UpgradeUnitInformation upgradefileUnitInfo)
        {
            // TdesIV must already have at least eight elements, because indices 0 to 7 are written
            // directly. A read past the end returns -1, which the byte cast turns into 0xFF.
            bool success = false;
            source.Position = 100;
            upgradefileUnitInfo.TdesIV[0] = (byte)source.ReadByte();
            source.Position = 123;
            upgradefileUnitInfo.TdesIV[5] = (byte)source.ReadByte();

            source.Position = 294;
            // SetSerialNumber is true only when the byte at 294 is exactly 0xAA.
            upgradefileUnitInfo.SetSerialNumber = source.ReadByte() == 0xAA;
            source.Position = 312;
            upgradefileUnitInfo.TdesIV[1] = (byte)source.ReadByte();
            source.Position = 321;
            upgradefileUnitInfo.TdesIV[6] = (byte)source.ReadByte();

            source.Position = 453;
            upgradefileUnitInfo.TdesIV[2] = (byte)source.ReadByte();
            source.Position = 502;
            upgradefileUnitInfo.TdesIV[7] = (byte)source.ReadByte();

            source.Position = 666;
            upgradefileUnitInfo.TdesIV[3] = (byte)source.ReadByte();
            source.Position = 850;
            upgradefileUnitInfo.SubType = (char)source.ReadByte();
            source.Position = 912;
            byte unitType = (byte)source.ReadByte();
            source.Position = 934;
            upgradefileUnitInfo.TdesIV[4] = (byte)source.ReadByte();
            // The module is matched by the unit-type byte at offset 912; with no match, Module is
            // left untouched and the method returns false.
            ModuleDefinition module = Modules.List.FirstOrDefault(m => m.UnitType == unitType);
            if (module != null)
            {
                upgradefileUnitInfo.Module = module;
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Reads a file entry from the ICP file and constructs an UpgradeFileInfo object from it.
        /// </summary>
        private static UpgradeFileInfo? ReadUpgradeFileInfo(MemoryStream source, int scaleFactor, UpgradeFileInfoType fileType)
        {
            UpgradeFileInfo? upgradeFileInfo = null;

            // The four header fields take 24 bytes and are always consumed, even for an empty
            // entry, so the next entry starts right after them.
            ulong oofh = ReadEncryptedDataEightBytes(source); // Original File Size.
            ulong ofs = ReadEncryptedDataEightBytes(source); // Offset For Encrypted Data.

            uint dss = ReadEncryptedDataFourBytes(source); // Encryption Method (0x01 == TDES)...
            int Clen = (int)ReadEncryptedDataFourBytes(source); // Byte Length Of Upgrade File...?
            
            // A zero original size marks an absent component: no length is read and null is
            // returned.
            if (oofh != 0)
            {
                // We have a file.
                ulong dLen = ReadEncryptedDataEightBytes(source);

                // The declared length must fit within the data remaining in the file.
                ulong remaining = (ulong)Math.Max(0L, source.Length - source.Position);
                // A length larger than the bytes left after the current position returns null
                // before any buffer is allocated.
                if (dLen > remaining)
                {
                    return upgradeFileInfo;
                }

                byte[] fileData = new byte[dLen];

                int bytesRead = 0;
                int chunkSize = 0;
                bool oop = false;

                while (dLen > 0 && !oop)
                {
                    // Reads in chunks of at most Int32.MaxValue bytes; for example, a length of
                    // 1000 is read in one chunk. Any short read stops the loop and the method
                    // returns null.
                    chunkSize = (dLen > Int32.MaxValue) ? Int32.MaxValue : (int)dLen;
                    if (source.Read(fileData, bytesRead, chunkSize) == chunkSize)
                    {
                        dLen -= (ulong)chunkSize;
                        bytesRead += chunkSize;
                    }
                    else
                    {
                        // Something gone wrong.
                        oop = true;
                        break;
                    }
                }
                if (!oop)
                {
                    upgradeFileInfo = new UpgradeFileInfo(fileData, oofh, ofs, dss, Clen, fileType);
                }
            }
            return upgradeFileInfo;
        }

        /// <summary>
        /// Decrypts the specified data.
        /// </summary>
        internal static byte[] DecryptData(byte[] data, byte[] iv)
        {
            // Wraps the bytes in a new MemoryStream and passes it with the IV to
            // TripleDESEncryption.Decrypt.
            TripleDESEncryption tdes = new TripleDESEncryption();
            return tdes.Decrypt(new MemoryStream(data), iv);
        }


        /// <summary>
        /// Reads eight bytes from the source and combine into a ulong (UInt64)
        /// </summary>
        private static ulong ReadEncryptedDataEightBytes(MemoryStream source)
        {
            // The first byte read goes to b7_MSB and the eighth to b0_LSB. Reading past the end
            // gives -1, which the cast turns into 0xFF.
            doubleUnion u64 = new doubleUnion
            {
                b7_MSB = (byte)source.ReadByte(),
                b6 = (byte)source.ReadByte(),
                b5 = (byte)source.ReadByte(),
                b4 = (byte)source.ReadByte(),
                b3 = (byte)source.ReadByte(),
                b2 = (byte)source.ReadByte(),
                b1 = (byte)source.ReadByte(),
                b0_LSB = (byte)source.ReadByte(),
            };
            return u64.utemp;
        }

        /// <summary>
        /// Reads four bytes from the source and combine into a uint (UInt32)
        /// </summary>
        private static uint ReadEncryptedDataFourBytes(MemoryStream source)
        {
            // The first byte read goes to b3_MSB and the fourth to b0_LSB.
            Union u32 = new Union
            {
                b3_MSB = (byte)source.ReadByte(),
                b2 = (byte)source.ReadByte(),
                b1 = (byte)source.ReadByte(),
                b0_LSB = (byte)source.ReadByte(),
            };
            return u32.utemp;
        }
    }
}
