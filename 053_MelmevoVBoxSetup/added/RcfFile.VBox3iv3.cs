namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The settings file calls of the VBOX 3i v3 module (050): the ADAS and robot sections loaded
    /// for the robot set-up, and a backup of the settings written to a file it names.
    /// </summary>
    public partial class RcfFile
    {
        /// <summary>
        /// Shows a file picker and applies only the ADAS and robot sections of the chosen file;
        /// fromRobotSetup as <see cref="LoadRobotSettings"/>.
        /// </summary>
        public FileRoutines.RcfFile.RcfLoaded LoadAdasSettings(MelmevoModule module, bool fromRobotSetup) => _LoadAdasSettings(module, fromRobotSetup);

        /// <summary>Writes the module's settings to the file without asking.</summary>
        public RcfFileEventArgs SaveRcfFile(MelmevoModule module, string fileName) => Save(module, fileName, false);
    }
}
