using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Result of saving the settings to an RCF file.
    /// </summary>
    public class RcfFileEventArgs : EventArgs
    {
    }
}
