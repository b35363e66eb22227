/*
 * Groups an upgrade data buffer with its unencrypted length, start address, extra information
 * word, checksum and file type; the constructor assigns each argument to its field without checks,
 * so Data refers to the caller's array.
 */
namespace ObraLix
{
    internal struct UpgradeFileInfo
    {
        internal byte[] Data;
        internal ulong UnEncryptedLength;
        internal uint ExtraInformation;
        internal ulong StartAddress;
        internal int Checksum;
        internal UpgradeFileInfoType FileType;

        internal UpgradeFileInfo(byte[] data, ulong unEncryptedLength, ulong startAddress, uint extraInformation, int checksum, UpgradeFileInfoType fileType)
        {
            this.Data = data;
            this.StartAddress = startAddress;
            this.ExtraInformation = extraInformation;
            this.Checksum = checksum;
            this.UnEncryptedLength = unEncryptedLength;
            this.FileType = fileType;
        }
    }
}
