using System.Text;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// A channel of a settings file's module as the VBOX 4 module (091) shows it when the user picks
    /// which connected module takes the file's settings.
    /// </summary>
    public partial class FileRoutines
    {
        /// <summary>
        /// The channel's name and units, "name (units)", from its settings record: [0] index, [1]
        /// status, [2..17] scale and offset, [18] name length, the name (UTF-8), the units length
        /// and the units (the layout VBoxApiChannelBase.FromRsfSettingsObject reads).
        /// </summary>
        public static string GetChannelDescriptionFromRsfChannel(RecordId moduleId, byte[] channel)
        {
            int nameLength = channel[18];
            string name = Encoding.UTF8.GetString(channel, 19, nameLength);
            string units = Encoding.UTF8.GetString(channel, 20 + nameLength, channel[19 + nameLength]);
            return name + " (" + units + ")";
        }
    }
}
