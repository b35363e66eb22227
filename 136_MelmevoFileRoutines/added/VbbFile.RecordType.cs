namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// The type byte that starts each record of a .vbb file.
        /// </summary>
        public enum RecordType : byte
        {
            ChannelInformation = RecordId.ChannelInformation,
            ChannelGroup = RecordId.ChannelGroup,
            GroupInformation = RecordId.GroupInformation,
            DictionaryItem = RecordId.Dictionary,
            BinaryDataBlock = RecordId.BinaryDataBlock,
            SampleGroup = RecordId.Sample,
        }
    }
}
