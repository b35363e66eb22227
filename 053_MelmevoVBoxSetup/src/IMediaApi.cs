using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Create must be called before use and Destroy after, matching how media API events are
    /// registered.
    /// </summary>
    public interface IMediaApi
    {
        /// <summary>
        /// CreateMediaApi Creates and opens the media api and registers to media api events.
        /// </summary>
        void Create();

        /// <summary>
        /// Releases the media API that Create opened.
        /// </summary>
        void Destroy();

        bool SupportsMediaApi { get; }

        /// <summary>
        /// true means that the VBOX has some type of media (SD card or USB drive).
        /// </summary>
        bool MediaDetected { get; }

        /// <summary>
        /// Command to change the current directory
        /// </summary>
        ICommand ChangeDirectory { get; }

        /// <summary>
        /// Command to Create a directory
        /// </summary>
        ICommand CreateDirectory { get; }

        /// <summary>
        /// Command to List the current directory
        /// </summary>
        ICommand ListDirectories { get; }

        /// <summary>
        /// Nullable: null means no media entry is selected.
        /// </summary>
        MediaEntry? SelectedMedia { get; set; }

        /// <summary>
        /// Observable so that the bound view refreshes as the listing changes.
        /// </summary>
        ObservableCollection<MediaEntry> DirectoryList { get; }
    }
}
