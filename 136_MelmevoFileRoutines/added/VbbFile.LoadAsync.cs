using System.Threading.Tasks;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// Loads the file with no progress report or channel list callback.
        /// </summary>
        public Task LoadAsync(string fileName) => LoadAsync(fileName, null, null);
    }
}
