namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Whether the file saved holds only the ADAS settings (the VBOX 4 module, 091, then leaves it
    /// out of the recent settings files).
    /// </summary>
    public partial class RcfFileEventArgs
    {
        public bool SaveAdasSettingsOnly { get; set; }
    }

    /// <summary>
    /// A settings file just saved or loaded moves to the top of the recent files, its last access
    /// time renewed (the VBOX 4 module's form, 091).
    /// </summary>
    public partial struct UpdateRecentFileListMessage
    {
        public UpdateRecentFileListMessage(string filename)
            : this(filename, true)
        {
        }
    }
}
