using System;
using System.IO;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The file a module's logging session around a settings exchange is written to (the VBOX 4
    /// module's, 091): one per unit and operation, in the set-up program's log folder.
    /// </summary>
    public abstract partial class MelmevoModule
    {
        public static string UpdateSettingsFilename(ushort unitType, int serialNumber, string operation) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "VBOX Setup", "Logs",
                string.Format("{0}_{1}_{2}.log", unitType, serialNumber, operation));
    }
}
