using System.Collections.Generic;
using Melmevo.Core;

namespace ObraLix
{
    /// <summary>
    /// What an upgrade file holds for a unit: the module it is for, the serials it may go into,
    /// and the images read by the RUF, STR and ".UPGRADE" loaders.
    /// </summary>
    internal class UpgradeUnitInformation
    {
        internal FileRoutines.UpgradeFileVersions FileVersion;
        internal string FileName = string.Empty;
        internal ModuleDefinition Module;
        internal char SubType;
        internal List<int> SerialList = new List<int>();
        internal bool SetSerialNumber;
        internal bool SetHardwareRevision;
        internal int HardwareRevision;

        // RUF images. The EEPROM loader fills this buffer in place; its 2-byte length field
        // bounds the block.
        internal byte[] FlashData;
        internal byte[] EEPROMData = new byte[0x10000];
        internal bool EEPROMRequired;
        internal StrData[] StrData;

        // ".UPGRADE" images and the 8-byte TDES IV that the loaders fill byte by byte.
        internal byte[] TdesIV = new byte[8];
        internal UpgradeFileInfo? MainFirmware;
        internal UpgradeFileInfo? Bootloader;
        internal UpgradeFileInfo? FrontPanel;
        internal UpgradeFileInfo? Xylinx;
        internal UpgradeFileInfo? VipsPositionEngineFirmware;

        /// <summary>
        /// A copy whose images and serial list can be replaced without touching this one.
        /// </summary>
        internal UpgradeUnitInformation Clone()
        {
            var clone = (UpgradeUnitInformation)MemberwiseClone();
            clone.SerialList = new List<int>(SerialList);
            clone.TdesIV = (byte[])TdesIV.Clone();
            clone.FlashData = (byte[])FlashData?.Clone();
            clone.EEPROMData = (byte[])EEPROMData?.Clone();
            clone.StrData = (StrData[])StrData?.Clone();
            return clone;
        }
    }
}
