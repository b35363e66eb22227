namespace Melmevo.VBox.Setup
{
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
