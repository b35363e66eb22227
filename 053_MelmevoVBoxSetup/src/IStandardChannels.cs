using System.Collections.ObjectModel;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Used to determine if the specific VBox type supports VBO channels, This IS NOT to be confused with vbo files
    /// For example: VBoxType01 is capable of publishing X number of channels, in a specific order, the order is mapped to a specific eeprom structure, to save space
    /// Some VBox types do not support this function.
    /// </summary>
    public interface IStandardChannels
    {
        /// <summary>
        /// Publish VBO types, e.g. POS_31, SXP_31.
        /// </summary>
        StandardVBoxChannels StandardChannels { get; set; }

        /// <summary>
        /// Available Channels from which the user can choose to Publish
        /// </summary>
        ObservableCollection<AvailableChannel> AvailableChannels { get; }
    }
}
