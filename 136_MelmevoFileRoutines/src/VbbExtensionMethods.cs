/*
 * Reads one binary data block from a memory-mapped VbbFile: it copies DataLength bytes from the
 * block's StartOfData offset through a view accessor that is disposed afterwards. It pairs them
 * with a block type found by the block's name in KnownBlocks, or 0 if the name is absent.
 */
using System.IO.MemoryMappedFiles;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.FileRoutines
{
    public static class VbbExtensionMethods
    {
        public static (VbbFile.BinaryDataBlock.BinaryDataBlockType blocktype, byte[] blockdata) GetBinaryBlockData(this VbbFile @this, VbbFile.BinaryDataBlock binaryDataBlock)
        {
            byte[] data = new byte[binaryDataBlock.DataLength];
            using(MemoryMappedViewAccessor accessor = @this.GetAccessorFromStartOfFiletoStartOfData())
            {
                accessor.ReadArray(binaryDataBlock.StartOfData, data, 0, binaryDataBlock.DataLength);
            }
            return ((VbbFile.BinaryDataBlock.BinaryDataBlockType)(VbbFile.BinaryDataBlock.KnownBlocks.ContainsKey(binaryDataBlock.Name) ? VbbFile.BinaryDataBlock.KnownBlocks[binaryDataBlock.Name] : 0), data);
        }
    }
}
