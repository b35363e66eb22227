using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class LoadDataFile
    {
        /// <summary>
        /// A .vbb file is read by VbbFile (the channels are told as they are found, the progress as
        /// it goes); the details are the file's.
        /// </summary>
        private ParsedData LoadVbb()
        {
            var vbb = new VbbFile();
            vbb.LoadAsync(TheFile.FullName, VbbLoadProgress, AvailableVbbChannelsUpdated).GetAwaiter().GetResult();
            var data = new ParsedData { VbbFile = vbb, Details = vbb.Details };
            data.Details.LineCount = vbb.RecordsInOrder.Count;
            return data;
        }
    }
}
